using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Zentevio.App.Converters;

/// <summary>
/// Collapses an element while its bound value is null or an empty string, e.g. an unset error
/// message or a group not yet looked up. Bindings using it are one-way only.
/// </summary>
public sealed partial class NullToCollapsedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is null or "" ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
