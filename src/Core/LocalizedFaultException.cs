using System;

namespace ZalriTix.Core;

/// <summary>
/// A service error told by a localization key and its format arguments; the interface shows it
/// through LocalizationService.FromException.
/// </summary>
public sealed class LocalizedFaultException : Exception
{
    public LocalizedFaultException(string key, params object?[] args)
        : base(key)
    {
        Key = key;
        Args = args;
    }

    public string Key { get; }
    public object?[] Args { get; }
}
