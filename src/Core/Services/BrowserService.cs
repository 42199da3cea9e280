/*
 * Checks an address with LaunchService.IsValidHttpUrl and hands it, trimmed, to the shell's
 * default handler. The work is synchronous, and an already completed task is returned.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ZalriTix.Core.Services;

/// <summary>Opens web configuration pages with the system's default handler.</summary>
public sealed class BrowserService
{
    public Task OpenUrlAsync(string url)
    {
        if (!LaunchService.IsValidHttpUrl(url))
        {
            throw new LocalizedFaultException("Error.InvalidUrl");
        }

        Process.Start(new ProcessStartInfo(url.Trim()) { UseShellExecute = true })?.Dispose();
        return Task.CompletedTask;
    }
}
