using ZalriTix.Core;
using ZalriTix.Localization;

namespace ZalriTix.Tests;

public class LocalizationTests
{
    [Fact]
    public void SetLanguage_GivesThatLanguagesTexts_AndFaultsAreShownInIt()
    {
        // This is a shared instance, so each step sets its language first.
        var service = LocalizationService.Instance;

        service.SetLanguage(AppLanguage.En);
        Assert.Equal("Launched Tool (3 times total)", L.Format("Status.Launched", "Tool", 3));
        // An unknown key falls back to the key itself.
        Assert.Equal("Main.Foo", L.Get("Main.Foo"));
        Assert.Equal("Executable not found: C:\\x.exe",
            L.Error(new LocalizedFaultException("Error.ExecutableNotFound", "C:\\x.exe")));
        // An exception that is not localized shows its own message.
        Assert.Equal("plain", L.Error(new InvalidOperationException("plain")));

        service.SetLanguage(AppLanguage.Zh);
        Assert.Equal("已启动 Tool（累计 3 次）", L.Format("Status.Launched", "Tool", 3));

        service.SetLanguage(AppLanguage.Es);
        Assert.Equal("Se inició Tool (3 veces en total)", L.Format("Status.Launched", "Tool", 3));
    }

    [Theory]
    [InlineData("en-US", AppLanguage.En)]
    [InlineData(" ZH-cn ", AppLanguage.Zh)]
    [InlineData("zh", AppLanguage.Zh)]
    [InlineData("fr", AppLanguage.Es)]
    [InlineData("english", AppLanguage.Es)]
    [InlineData("", AppLanguage.Es)]
    public void FromCode_NormalizesTheCode(string code, AppLanguage expected)
    {
        Assert.Equal(expected, AppLanguageExtensions.FromCode(code));
    }
}
