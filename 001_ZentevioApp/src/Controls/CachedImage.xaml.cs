/*
 * A user control that shows an image from a URI, with a placeholder visible until a bitmap is
 * ready. Setting SourceUri resets the view, then looks up the image cache by absolute URI. On a
 * cache miss it downloads the bytes through an IHttpClientFactory client and stores them. Both
 * paths decode through SetImageFromBytesAsync, which applies the bitmap only if SourceUri still
 * matches. FallbackText is copied into its own text block.
 */
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using Zentevio.Core.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace Zentevio.App.Controls;

public sealed partial class CachedImage : UserControl
{
    public static readonly DependencyProperty SourceUriProperty =
        DependencyProperty.Register(
            nameof(SourceUri),
            typeof(Uri),
            typeof(CachedImage),
            new PropertyMetadata(null, OnSourceUriChanged));

    public static readonly DependencyProperty FallbackTextProperty =
        DependencyProperty.Register(
            nameof(FallbackText),
            typeof(string),
            typeof(CachedImage),
            new PropertyMetadata(null, OnFallbackTextChanged));

    public Uri? SourceUri
    {
        get => (Uri?)GetValue(SourceUriProperty);
        set => SetValue(SourceUriProperty, value);
    }

    public string? FallbackText
    {
        get => (string?)GetValue(FallbackTextProperty);
        set => SetValue(FallbackTextProperty, value);
    }

    public CachedImage()
    {
        InitializeComponent();
    }

    private static void OnFallbackTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CachedImage)d;
        // A null value is shown as an empty string.
        control.FallbackTextBlock.Text = e.NewValue as string ?? string.Empty;
    }

    private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CachedImage)d;
        control.LoadImage(e.NewValue as Uri);
    }

    private void LoadImage(Uri? uri)
    {
        // Clearing first keeps the previous picture from showing while the new one loads. A null
        // URI leaves only the placeholder.
        ImageElement.Source = null;
        PlaceholderBorder.Visibility = Visibility.Visible;

        if (uri is null)
        {
            return;
        }

        var cache = App.Current.Host.Services.GetRequiredService<IImageCache>();
        // The absolute URI is the cache key, so every control showing the same address shares one
        // entry.
        var key = uri.AbsoluteUri;
        var cached = cache.GetBytes(key);
        if (cached is not null)
        {
            // Not awaited, because the property callback is synchronous. The URI check inside
            // handles any late completion.
            _ = SetImageFromBytesAsync(cached, uri);
            return;
        }

        _ = LoadFromNetworkAsync(cache, uri, key);
    }

    private async Task LoadFromNetworkAsync(IImageCache cache, Uri uri, string key)
    {
        var factory = App.Current.Host.Services.GetRequiredService<IHttpClientFactory>();
        byte[] bytes;
        try
        {
            // Any download failure is swallowed. The placeholder stays visible and nothing is
            // cached.
            bytes = await factory.CreateClient().GetByteArrayAsync(uri);
        }
        catch
        {
            return;
        }

        cache.Store(key, bytes);
        await SetImageFromBytesAsync(bytes, uri);
    }

    private async Task SetImageFromBytesAsync(byte[] data, Uri uri)
    {
        using var stream = new InMemoryRandomAccessStream();
        await stream.WriteAsync(data.AsBuffer());
        // Writing leaves the position at the end, so it is rewound before the bitmap reads from
        // the stream.
        stream.Seek(0);
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(stream);
        // A load that finishes after SourceUri moved on (a recycled list item) leaves the newer
        // picture in place.
        if (!Equals(SourceUri, uri))
        {
            return;
        }

        ImageElement.Source = bitmap;
        PlaceholderBorder.Visibility = Visibility.Collapsed;
    }
}
