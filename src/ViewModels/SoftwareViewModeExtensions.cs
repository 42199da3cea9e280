/*
 * Converts SoftwareViewMode to and from text codes: only "list", in any casing, maps to List, and
 * any other input, null included, gives Card.
 */
using System;

namespace ZalriTix.ViewModels;

public static class SoftwareViewModeExtensions
{
    public static string ToCode(this SoftwareViewMode mode) =>
        mode == SoftwareViewMode.List ? "list" : "card";

    public static SoftwareViewMode FromCode(string code) =>
        string.Equals(code, "list", StringComparison.OrdinalIgnoreCase)
            ? SoftwareViewMode.List
            : SoftwareViewMode.Card;
}
