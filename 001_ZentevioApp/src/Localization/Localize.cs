/*
 * Looks up a localized string through the registered localization service and returns the default
 * if resolving the service or the lookup throws.
 */
using Zentevio.Core.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Zentevio.App.Localization;

internal static class Localize
{
    public static string Get(string key, string defaultValue)
    {
        try
        {
            return App.Current.Host.Services.GetRequiredService<ILocalizationService>().GetString(key, defaultValue);
        }
        catch
        {
            return defaultValue;
        }
    }
}
