using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using ZalriTix.Core.Services;
using ZalriTix.Helpers;
using ZalriTix.Localization;

namespace ZalriTix.Views;

/// <summary>Shows a group name as LocalizationService.GetGroupDisplayName gives it.</summary>
public sealed class GroupDisplayNameConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        LocalizationService.Instance.GetGroupDisplayName(value as string ?? string.Empty);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Formats the value with the text whose key is the converter parameter.</summary>
public sealed class LocalizedFormatConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        L.Format((string)parameter!, value);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Loads an entry's card image through CardImageService; none while there is no file.</summary>
public sealed class CardImageConverter : IValueConverter
{
    private readonly CardImageService _cardImageService = new(ApplicationPaths.Root);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var relativePath = value as string;
        if (!_cardImageService.ImageExists(relativePath))
        {
            return null;
        }

        // OnLoad releases the file, so the editor can replace or delete it; IgnoreImageCache reads
        // a replaced file again.
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
        bitmap.UriSource = new Uri(_cardImageService.ResolveFullPath(relativePath));
        bitmap.EndInit();
        return bitmap;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
