/*
 * Chooses whether an entry starts a program or opens a web page.
 */
namespace ZalriTix.Core.Models;

public enum SoftwareLaunchType
{
    Executable,
    WebConfig
}
