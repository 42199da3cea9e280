using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalriTix.Helpers;

public static class RaptorLogoHelper
{
    /// <summary>The program's logo, a blank placeholder PNG built in as a resource.</summary>
    private static readonly Uri LogoUri = new("pack://application:,,,/Assets/logo.png", UriKind.Absolute);

    public static void ApplyWindowIcon(Window window)
    {
        window.Icon = new BitmapImage(LogoUri);
    }
}
