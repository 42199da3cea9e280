namespace ZalriTix.Tests;

/// <summary>A fresh temporary folder, removed after the test; and the project's own files.</summary>
internal sealed class TestFiles : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("zalritix-tests-").FullName;

    public string PathOf(string name) => Path.Combine(Root, name);

    public string Write(string name, string content)
    {
        var path = PathOf(name);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);

    /// <summary>A file of the checkout, found from the test's output folder upwards.</summary>
    public static string RepoPath(params string[] parts)
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(folder.FullName, "tests", "ZalriTix.Tests")))
        {
            folder = folder.Parent ?? throw new DirectoryNotFoundException("checkout root");
        }

        return Path.Combine([folder.FullName, .. parts]);
    }
}
