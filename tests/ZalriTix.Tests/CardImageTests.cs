using ZalriTix.Core;
using ZalriTix.Core.Services;

namespace ZalriTix.Tests;

/// <summary>
/// Stored image paths stay relative to the app folder, and a new import for the same entry replaces
/// the old file.
/// </summary>
public class CardImageTests
{
    [Fact]
    public void ImportImage_StoresOneImagePerEntry_ReplacingAnEarlierFormat()
    {
        using var files = new TestFiles();
        var service = new CardImageService(files.PathOf("app"));
        var id = Guid.NewGuid();

        // "logo.PNG" is stored as "{id}.png", so the extension comes out lower case.
        var pngPath = service.ImportImage(id, files.Write("logo.PNG", "png v1"), null);
        Assert.False(Path.IsPathRooted(pngPath));
        Assert.Equal(files.PathOf(Path.Combine("app", "CardImages", id + ".png")), service.ResolveFullPath(pngPath));
        Assert.True(service.ImageExists(pngPath));
        // Importing the same format again keeps the path and overwrites the contents.
        Assert.Equal(pngPath, service.ImportImage(id, files.Write("other.png", "png v2"), pngPath));
        Assert.Equal("png v2", File.ReadAllText(service.ResolveFullPath(pngPath)));

        // A different format gives a new path and deletes the earlier file, leaving one file per
        // entry.
        var jpgPath = service.ImportImage(id, files.Write("photo.jpg", "jpg"), pngPath);

        Assert.False(service.ImageExists(pngPath));
        Assert.True(service.ImageExists(jpgPath));
        Assert.False(service.ImageExists(" "));
        Assert.Single(Directory.GetFiles(files.PathOf(Path.Combine("app", "CardImages"))));
    }

    [Fact]
    public void Deletes_RemoveEveryImageOfTheEntry_OrOneFile()
    {
        using var files = new TestFiles();
        var service = new CardImageService(files.Root);
        var id = Guid.NewGuid();
        var otherPath = service.ImportImage(Guid.NewGuid(), files.Write("b.gif", "gif"), null);
        var png = service.ImportImage(id, files.Write("a.png", "png"), null);
        // A second extension for the same id means delete-all has to remove every format, not only
        // the recorded path.
        File.Copy(service.ResolveFullPath(png), Path.ChangeExtension(service.ResolveFullPath(png), ".webp"));

        service.DeleteAllImagesForSoftware(id);
        Assert.Equal([service.ResolveFullPath(otherPath)], Directory.GetFiles(files.PathOf("CardImages")));

        // A blank path is ignored and does not throw.
        service.DeleteImage("");
        service.DeleteImage(otherPath);
        Assert.Empty(Directory.GetFiles(files.PathOf("CardImages")));
    }

    [Fact]
    public void ImportImage_RefusesAMissingFileAndAnUnsupportedFormat()
    {
        using var files = new TestFiles();
        var service = new CardImageService(files.Root);
        var missing = files.PathOf("none.png");

        var notFound = Assert.Throws<LocalizedFaultException>(() => service.ImportImage(Guid.NewGuid(), missing, null));
        Assert.Equal("Error.ImageNotFound", notFound.Key);
        Assert.Equal([missing], notFound.Args);
        var format = Assert.Throws<LocalizedFaultException>(() => service.ImportImage(Guid.NewGuid(), files.Write("a.svg", "<svg/>"), null));
        Assert.Equal("Error.ImageFormatUnsupported", format.Key);
        // Neither refused import leaves an image folder behind.
        Assert.False(Directory.Exists(files.PathOf("CardImages")));
    }
}
