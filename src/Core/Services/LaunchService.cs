/*
 * Launches an entry after checks, throwing LocalizedFaultException for each case it refuses: a
 * disabled entry, a bad web address, a missing program or working directory, and a declined or
 * required elevation. Web entries go through BrowserService; programs start through the shell,
 * with the runas verb when elevation is asked. The entry's launch count and time change only after
 * the start succeeds, and their PropertyChanged events fire then.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ZalriTix.Core.Models;

namespace ZalriTix.Core.Services;

/// <summary>Starts an entry: its program, or its web configuration page in the browser.</summary>
public sealed class LaunchService
{
    /// <summary>
    /// Win32 codes reported by Process.Start: the user declined the elevation prompt, or the
    /// program needs elevation but was started without it.
    /// </summary>
    private const int ErrorCancelled = 1223;
    private const int ErrorElevationRequired = 740;

    private readonly BrowserService _browserService;

    public LaunchService(BrowserService browserService)
    {
        _browserService = browserService;
    }

    /// <summary>An absolute http or https URL; surrounding spaces are allowed.</summary>
    public static bool IsValidHttpUrl(string? url)
    {
        // Example: an https address with surrounding spaces passes; a relative address, an ftp
        // address or null fails.
        return Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Starts the entry, then counts the launch. Elevation is asked when the entry runs as
    /// administrator or forceRunAsAdmin is set.
    /// </summary>
    public async Task LaunchAsync(SoftwareConfig software, bool forceRunAsAdmin = false)
    {
        if (!software.IsEnabled)
        {
            throw new LocalizedFaultException("Error.SoftwareDisabled");
        }

        if (software.LaunchType == SoftwareLaunchType.WebConfig)
        {
            if (!IsValidHttpUrl(software.ConfigWebUrl))
            {
                throw new LocalizedFaultException("Error.WebConfigNotConfigured");
            }

            await _browserService.OpenUrlAsync(software.ConfigWebUrl);
        }
        else
        {
            StartExecutable(software, software.RunAsAdmin || forceRunAsAdmin);
        }

        // Reached only when nothing threw, so failed launches are not counted; these changes are
        // in memory only.
        software.LaunchCount++;
        // Local time.
        software.LastLaunchTime = DateTime.Now;
    }

    private static void StartExecutable(SoftwareConfig software, bool runAsAdmin)
    {
        if (string.IsNullOrWhiteSpace(software.ExecutablePath))
        {
            throw new LocalizedFaultException("Error.ExecutableNotConfigured");
        }

        // The trimmed path serves for both the existence check and the start.
        var path = software.ExecutablePath.Trim();
        if (!File.Exists(path))
        {
            throw new LocalizedFaultException("Error.ExecutableNotFound", path);
        }

        // A blank working directory is the executable's own folder.
        var workingDirectory = software.WorkingDirectory.Trim();
        if (workingDirectory.Length == 0)
        {
            // Example: a program in C:\Tools runs with C:\Tools as its working directory; a
            // relative path is first made absolute against the current directory.
            workingDirectory = Path.GetDirectoryName(Path.GetFullPath(path)) ?? string.Empty;
        }
        else if (!Directory.Exists(workingDirectory))
        {
            throw new LocalizedFaultException("Error.WorkingDirectoryNotFound", workingDirectory);
        }

        // Arguments are passed untrimmed as one string; the shell start is needed for the runas
        // verb.
        var startInfo = new ProcessStartInfo(path, software.Arguments)
        {
            WorkingDirectory = workingDirectory,
            UseShellExecute = true,
            Verb = runAsAdmin ? "runas" : string.Empty
        };

        try
        {
            // Win32 errors with any other code propagate unchanged.
            Process.Start(startInfo)?.Dispose();
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            throw new LocalizedFaultException("Error.LaunchCanceledByUser");
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorElevationRequired)
        {
            throw new LocalizedFaultException("Error.LaunchRequiresElevation");
        }
    }
}
