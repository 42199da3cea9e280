namespace ZalriTix.ViewModels;

/// <summary>How the entries are shown: as cards or as a list.</summary>
public enum SoftwareViewMode
{
    Card,
    List
}
