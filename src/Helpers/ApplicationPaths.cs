using System;

namespace ZalriTix.Helpers;

public static class ApplicationPaths
{
    /// <summary>The program's own folder: settings.json, featureflags.json and CardImages/.</summary>
    public static string Root => AppContext.BaseDirectory;
}
