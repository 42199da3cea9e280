using ZalriTix.Core;
using ZalriTix.Core.Models;
using ZalriTix.Core.Services;

namespace ZalriTix.Tests;

public class CatalogTests
{
    private readonly SoftwareCatalogService _catalog = new();

    private static SoftwareConfig Entry(string name, string group = "", int sortOrder = 0, bool pinned = false) =>
        new() { Name = name, Group = group, SortOrder = sortOrder, IsPinned = pinned };

    /// <summary>
    /// "Tools" and "Empty" are always declared, and no entry uses "Empty", so it shows up only when
    /// empty groups are included.
    /// </summary>
    private static AppSettings Settings(params SoftwareConfig[] items) =>
        new() { Groups = ["Tools", "Empty"], SoftwareItems = [.. items] };

    private static string Names(IEnumerable<SoftwareConfig> items) => string.Join(",", items.Select(s => s.Name));

    [Fact]
    public void GetGroups_NamedGroupsInOrder_ThenGroupsOnlyEntriesUse()
    {
        // "tools" matches "Tools" case-insensitively and " Games " is trimmed. The default group
        // "" is never listed as a named group.
        var settings = Settings(Entry("a", "Games"), Entry("b", "tools"), Entry("c"), Entry("d", " Games "));

        // The second argument includes declared groups that have no entries.
        Assert.Equal(["Tools", "Empty", "Games"], _catalog.GetGroups(settings, true));
        Assert.Equal(["Tools", "Games"], _catalog.GetGroups(settings, false));
    }

    [Fact]
    public void QueryGrouped_FiltersBySearchAndGroup_DefaultGroupLast_PinnedThenSortOrderThenName()
    {
        var settings = Settings(
            Entry("Zeta", "Tools", 1), Entry("Alpha", "Tools", 2), Entry("Beta", "Tools", 2),
            Entry("Pinned", "Tools", 9, pinned: true), Entry("Loose"),
            new SoftwareConfig { Name = "Router", Group = "Net", LaunchType = SoftwareLaunchType.WebConfig, ConfigWebUrl = "http://gateway.lan:8080", IsEnabled = false },
            new SoftwareConfig { Name = "Shell", ExecutablePath = "C:\\bin\\term.exe" });

        // "__ALL__" turns off the group filter.
        var all = _catalog.QueryGrouped(settings, "", "__ALL__", false);
        // Groups used only by entries ("Net") follow the declared ones, and the default group ""
        // comes last.
        Assert.Equal(["Tools", "Net", ""], all.Select(s => s.Name));
        // Pinned sorts first despite SortOrder 9. Then lower SortOrder comes first, and the
        // Alpha/Beta tie is broken by name.
        Assert.Equal("Pinned,Zeta,Alpha,Beta", Names(all[0].Items));
        // A disabled entry is still listed.
        Assert.Equal("Router", Names(all[1].Items));
        Assert.Equal("Loose,Shell", Names(all[2].Items));

        Assert.Equal(["Tools", "Empty", "Net", ""], _catalog.QueryGrouped(settings, "", "__ALL__", true).Select(s => s.Name));
        Assert.Equal("Tools", _catalog.QueryGrouped(settings, "", "tools", false).Single().Name);
        // Search is case-insensitive and also matches the executable path, the web URL and the
        // group name.
        Assert.Equal("Shell", Names(_catalog.QueryGrouped(settings, "TERM", "__ALL__", false).Single().Items));
        Assert.Equal("Router", Names(_catalog.QueryGrouped(settings, "GATEWAY", "__ALL__", false).Single().Items));
        Assert.Equal("Router", Names(_catalog.QueryGrouped(settings, "net", "__ALL__", false).Single().Items));
        Assert.Equal("Alpha", Names(_catalog.QueryGrouped(settings, "alp", "Tools", false).Single().Items));
        // Search and group filters combine, and a group with no matches is dropped.
        Assert.Empty(_catalog.QueryGrouped(settings, "alp", "Net", false));
    }

    [Fact]
    public void ApplyVisibleReorder_MovesAndRenumbers_OnlyWithBlankSearchAndIndexesInRange()
    {
        // Whitespace counts as a blank search, so reordering is allowed.
        Assert.True(_catalog.CanReorder("  "));
        Assert.False(_catalog.CanReorder("a"));

        var settings = Settings(Entry("a", "Tools", 5), Entry("b", "Tools", 7), Entry("c", "Tools", 9));
        var visible = _catalog.QueryGrouped(settings, "", "Tools", false).Single().Items;

        // Moving index 0 to 2 gives b,c,a. The order is renumbered 1..n, so in settings order a=3,
        // b=1, c=2.
        _catalog.ApplyVisibleReorder(settings, visible, 0, 2, "Tools");
        Assert.Equal("b,c,a", Names(_catalog.QueryGrouped(settings, "", "Tools", false).Single().Items));
        Assert.Equal([3, 1, 2], settings.SoftwareItems.Select(s => s.SortOrder));

        // Index 3 is past the end of a three-item list and -1 is below zero. Both are ignored
        // without any change.
        _catalog.ApplyVisibleReorder(settings, visible, 0, 3, "Tools");
        _catalog.ApplyVisibleReorder(settings, visible, -1, 0, "Tools");
        Assert.Equal([3, 1, 2], settings.SoftwareItems.Select(s => s.SortOrder));
    }

    [Fact]
    public void EnsureKnownGroup_AddsANewNonBlankGroupOnce()
    {
        var settings = Settings();
        _catalog.EnsureKnownGroup(settings, "Games");
        // The case variant is not added again, and a blank name is ignored.
        _catalog.EnsureKnownGroup(settings, "GAMES");
        _catalog.EnsureKnownGroup(settings, " ");

        Assert.Equal(["Tools", "Empty", "Games"], settings.Groups);
    }

    [Fact]
    public void MergeImported_ReplacesBySameIdInPlace_AppendsTheRestAfterTheCurrentEntries()
    {
        var first = Entry("first", "Tools", 1);
        var settings = Settings(first, Entry("second", "Tools", 2));
        var replacement = new SoftwareConfig { Id = first.Id, Name = "first v2", Group = "Tools", SortOrder = 1 };

        // The entry with the same Id replaces the old one at its index. The rest are appended in
        // import order.
        _catalog.MergeImported(settings, [Entry("new", "Games"), replacement, Entry("kept order", "", 8)]);

        Assert.Equal("first v2,second,new,kept order", Names(settings.SoftwareItems));
        Assert.Same(replacement, settings.SoftwareItems[0]);
        // "new" had SortOrder 0 and receives 3, while "kept order" keeps its 8.
        Assert.Equal([1, 2, 3, 8], settings.SoftwareItems.Select(s => s.SortOrder));
        Assert.Equal(["Tools", "Empty", "Games"], settings.Groups);
    }

    [Fact]
    public void GroupManager_AddsRenamesAndDeletesGroups_RefusingBlankTakenAndDefaultNames()
    {
        var settings = Settings(Entry("a", "Tools"), Entry("b", "tools"), Entry("c", "Games"));

        // The name is stored trimmed.
        _catalog.AddGroup(settings, "  New ");
        // Entries in "tools" are renamed too, because group matching ignores case.
        _catalog.RenameGroup(settings, "Tools", "Utilities");
        Assert.Equal(["Utilities", "Empty", "New"], settings.Groups);
        Assert.Equal(["Utilities", "Utilities", "Games"], settings.SoftwareItems.Select(s => s.Group));

        // A rename that differs only in case is not refused as taken.
        _catalog.RenameGroup(settings, "Utilities", "UTILITIES");
        // Entries of a deleted group move to the default group "".
        _catalog.DeleteGroup(settings, "utilities");
        Assert.Equal(["Empty", "New"], settings.Groups);
        Assert.Equal(["", "", "Games"], settings.SoftwareItems.Select(s => s.Group));

        Assert.Equal("Error.GroupNameEmpty", Assert.Throws<LocalizedFaultException>(() => _catalog.AddGroup(settings, " ")).Key);
        Assert.Equal("Error.GroupNameEmpty", Assert.Throws<LocalizedFaultException>(() => _catalog.RenameGroup(settings, "New", "")).Key);
        // "Games" is used only by an entry, yet it still counts as taken. Args carry the name as
        // typed.
        var taken = Assert.Throws<LocalizedFaultException>(() => _catalog.AddGroup(settings, "games"));
        Assert.Equal(("Error.GroupExists", "games"), (taken.Key, taken.Args.Single()));
        Assert.Equal("Error.GroupExists", Assert.Throws<LocalizedFaultException>(() => _catalog.RenameGroup(settings, "New", "Empty")).Key);
        Assert.Equal("Error.CannotDeleteDefaultGroup", Assert.Throws<LocalizedFaultException>(() => _catalog.DeleteGroup(settings, "")).Key);
        // Refusals leave the group list unchanged.
        Assert.Equal(["Empty", "New"], settings.Groups);
    }
}
