using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTix.Core.Models;
using ZalriTix.Localization;

namespace ZalriTix.Core.Services;

/// <summary>One visible group of the card matrix; Name "" is the default group.</summary>
public sealed record SoftwareSection(string Name, IReadOnlyList<SoftwareConfig> Items);

/// <summary>
/// The rules of the card matrix: groups, search, order, drag reorder, import merge and the group
/// manager's changes. Group names compare ignoring case; a blank name is the default group.
/// </summary>
public sealed class SoftwareCatalogService
{
    public bool CanReorder(string searchText) => string.IsNullOrWhiteSpace(searchText);

    /// <summary>
    /// The named groups: settings.Groups in its order, then those that only entries use.
    /// </summary>
    public IReadOnlyList<string> GetGroups(AppSettings settings, bool includeEmpty)
    {
        var groups = new List<string>();
        foreach (var group in settings.Groups.Concat(settings.SoftwareItems.Select(s => s.Group)))
        {
            var name = group.Trim();
            if (name.Length > 0
                && !groups.Contains(name, StringComparer.OrdinalIgnoreCase)
                && (includeEmpty || settings.SoftwareItems.Any(s => SameGroup(s.Group, name))))
            {
                groups.Add(name);
            }
        }

        return groups;
    }

    /// <summary>
    /// The sections that the group filter and the search leave, the default group's last; pinned
    /// entries first, then by SortOrder and Name. Disabled entries are shown too.
    /// </summary>
    public IReadOnlyList<SoftwareSection> QueryGrouped(AppSettings settings, string searchText, string selectedGroup, bool includeEmpty)
    {
        var search = searchText.Trim();
        var showAll = LocalizationService.IsAllGroupsFilter(selectedGroup);
        var sections = new List<SoftwareSection>();
        foreach (var name in GetGroups(settings, true).Append(string.Empty))
        {
            if (!showAll && !SameGroup(name, selectedGroup))
            {
                continue;
            }

            var items = settings.SoftwareItems
                .Where(s => SameGroup(s.Group, name) && Matches(s, search))
                .OrderByDescending(s => s.IsPinned)
                .ThenBy(s => s.SortOrder)
                .ThenBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            if (items.Count > 0 || includeEmpty)
            {
                sections.Add(new SoftwareSection(name, items));
            }
        }

        return sections;
    }

    /// <summary>
    /// Moves the entry at sourceIndex of the visible order to targetIndex and numbers that order
    /// 1..n; an index out of range changes nothing.
    /// </summary>
    public void ApplyVisibleReorder(AppSettings settings, IReadOnlyList<SoftwareConfig> groupItems, int sourceIndex, int targetIndex, string groupName)
    {
        if (sourceIndex < 0 || sourceIndex >= groupItems.Count || targetIndex < 0 || targetIndex >= groupItems.Count)
        {
            return;
        }

        var ordered = groupItems.ToList();
        var moved = ordered[sourceIndex];
        ordered.RemoveAt(sourceIndex);
        ordered.Insert(targetIndex, moved);
        for (var i = 0; i < ordered.Count; i++)
        {
            ordered[i].SortOrder = i + 1;
        }
    }

    public void EnsureKnownGroup(AppSettings settings, string group)
    {
        var name = group.Trim();
        if (name.Length > 0 && !settings.Groups.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            settings.Groups.Add(name);
        }
    }

    /// <summary>
    /// An imported entry with an existing Id replaces that entry in its place; the others are
    /// appended, a SortOrder of 0 placed after the current entries.
    /// </summary>
    public void MergeImported(AppSettings settings, IEnumerable<SoftwareConfig> items)
    {
        foreach (var item in items)
        {
            var index = settings.SoftwareItems.FindIndex(s => s.Id == item.Id);
            if (index >= 0)
            {
                settings.SoftwareItems[index] = item;
            }
            else
            {
                if (item.SortOrder == 0)
                {
                    item.SortOrder = settings.SoftwareItems.Count + 1;
                }

                settings.SoftwareItems.Add(item);
            }

            EnsureKnownGroup(settings, item.Group);
        }
    }

    public void AddGroup(AppSettings settings, string name)
    {
        settings.Groups.Add(CheckNewName(settings, name, string.Empty));
    }

    /// <summary>Renames the group in settings.Groups and in every entry that has it.</summary>
    public void RenameGroup(AppSettings settings, string oldName, string newName)
    {
        var name = CheckNewName(settings, newName, oldName);
        var index = settings.Groups.FindIndex(g => SameGroup(g, oldName));
        if (index >= 0)
        {
            settings.Groups[index] = name;
        }
        else
        {
            settings.Groups.Add(name);
        }

        foreach (var software in settings.SoftwareItems.Where(s => SameGroup(s.Group, oldName)))
        {
            software.Group = name;
        }
    }

    /// <summary>Moves the group's entries to the default group and removes the name.</summary>
    public void DeleteGroup(AppSettings settings, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new LocalizedFaultException("Error.CannotDeleteDefaultGroup");
        }

        settings.Groups.RemoveAll(g => SameGroup(g, name));
        foreach (var software in settings.SoftwareItems.Where(s => SameGroup(s.Group, name)))
        {
            software.Group = string.Empty;
        }
    }

    /// <summary>The trimmed name, unless it is blank or another group than currentName has it.</summary>
    private string CheckNewName(AppSettings settings, string name, string currentName)
    {
        var trimmed = name.Trim();
        if (trimmed.Length == 0)
        {
            throw new LocalizedFaultException("Error.GroupNameEmpty");
        }

        if (!SameGroup(trimmed, currentName) && GetGroups(settings, true).Any(g => SameGroup(g, trimmed)))
        {
            throw new LocalizedFaultException("Error.GroupExists", trimmed);
        }

        return trimmed;
    }

    private static bool SameGroup(string? a, string? b) =>
        string.Equals(a?.Trim() ?? string.Empty, b?.Trim() ?? string.Empty, StringComparison.OrdinalIgnoreCase);

    private static bool Matches(SoftwareConfig software, string search) =>
        search.Length == 0
        || software.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
        || software.ExecutablePath.Contains(search, StringComparison.OrdinalIgnoreCase)
        || software.ConfigWebUrl.Contains(search, StringComparison.OrdinalIgnoreCase)
        || software.Group.Contains(search, StringComparison.OrdinalIgnoreCase);
}
