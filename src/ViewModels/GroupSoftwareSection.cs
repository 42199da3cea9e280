/*
 * Holds a group name and an observable list of the software entries that belong to it.
 */
using System.Collections.ObjectModel;
using ZalriTix.Core.Models;

namespace ZalriTix.ViewModels;

public sealed class GroupSoftwareSection
{
    public required string GroupName { get; init; }
    public ObservableCollection<SoftwareConfig> Items { get; } = [];
}
