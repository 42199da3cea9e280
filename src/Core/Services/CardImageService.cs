using System;
using System.IO;
using System.Linq;

namespace ZalriTix.Core.Services;

/// <summary>
/// Keeps one card image per entry under &lt;root&gt;/CardImages, named by the entry's Id and the
/// image's extension; entries hold the path relative to root.
/// </summary>
public sealed class CardImageService
{
    private const string FolderName = "CardImages";
    private static readonly string[] SupportedExtensions = [".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp"];

    private readonly string _rootDirectory;

    public CardImageService(string rootDirectory)
    {
        _rootDirectory = rootDirectory;
    }

    /// <summary>
    /// Copies the image into the store and returns its relative path; the current image goes when
    /// it is another file.
    /// </summary>
    public string ImportImage(Guid softwareId, string sourcePath, string? currentRelativePath)
    {
        if (!File.Exists(sourcePath))
        {
            throw new LocalizedFaultException("Error.ImageNotFound", sourcePath);
        }

        var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
        if (!SupportedExtensions.Contains(extension))
        {
            throw new LocalizedFaultException("Error.ImageFormatUnsupported");
        }

        var relativePath = Path.Combine(FolderName, softwareId + extension);
        var fullPath = ResolveFullPath(relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        File.Copy(sourcePath, fullPath, overwrite: true);
        if (!string.IsNullOrWhiteSpace(currentRelativePath) && ResolveFullPath(currentRelativePath) != fullPath)
        {
            DeleteImage(currentRelativePath);
        }

        return relativePath;
    }

    public string ResolveFullPath(string? relativePath)
    {
        return Path.GetFullPath(Path.Combine(_rootDirectory, relativePath ?? string.Empty));
    }

    public bool ImageExists(string? relativePath)
    {
        return !string.IsNullOrWhiteSpace(relativePath) && File.Exists(ResolveFullPath(relativePath));
    }

    /// <summary>Removes every stored image of the entry, whatever its extension.</summary>
    public void DeleteAllImagesForSoftware(Guid softwareId)
    {
        var folder = ResolveFullPath(FolderName);
        if (!Directory.Exists(folder))
        {
            return;
        }

        foreach (var file in Directory.GetFiles(folder, softwareId + ".*"))
        {
            File.Delete(file);
        }
    }

    public void DeleteImage(string? relativePath)
    {
        if (ImageExists(relativePath))
        {
            File.Delete(ResolveFullPath(relativePath));
        }
    }
}
