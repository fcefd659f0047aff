/*
 * Test doubles for navigation, localization and Google sign-in. Navigation records each route
 * instead of showing a page. Localization returns each lookup's default text and only stores the
 * chosen language tag. The Google broker builds an unsigned token from claims a test can set.
 */
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Text.Json;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Navigation;

namespace Zentevio.Tests.Support;

/// <summary>Records each navigation instead of showing a page.</summary>
public sealed class RecordingNavigation : INavigationService
{
    public ConcurrentQueue<(string Route, object? Parameter)> Visits { get; } = new();

    /// <summary>
    /// Reads the most recent visit and throws if nothing has been navigated to yet.
    /// </summary>
    public (string Route, object? Parameter) Last => Visits.Last();

    public bool CanGoBack => false;

    public void NavigateTo(string route, object? parameter = null) => Visits.Enqueue((route, parameter));

    public void GoBack()
    {
    }
}

/// <summary>Every lookup answers its default (Danish) text.</summary>
public sealed class DefaultTextLocalization : ILocalizationService
{
    public string LanguageTag { get; private set; } = "da-DK";

    public IReadOnlyList<string> SupportedLanguageTags { get; } = ["da-DK", "en-US"];

    /// <summary>
    /// The user id is ignored and only the tag is kept, so the change shows through LanguageTag at
    /// once.
    /// </summary>
    public Task SetLanguageTagAsync(string tag, string? userId)
    {
        LanguageTag = tag;
        return Task.CompletedTask;
    }

    public string GetString(string key, string defaultValue) => defaultValue;
}

/// <summary>Hands back an unsigned Google ID token for the user set here, as the browser flow would.</summary>
public sealed class FakeGoogleBroker : IGoogleAuthBroker
{
    public string Sub { get; set; } = "google-sub-1";

    public string Email { get; set; } = "bo@gmail.example";

    public string Name { get; set; } = "Bo Jensen";

    public Task<string?> GetGoogleIdTokenAsync()
    {
        // The token has the form header.payload. with an empty signature part; alg none marks it
        // as unsigned, and each part is base64url without padding.
        var header = Base64Url.EncodeToString("""{"alg":"none","typ":"JWT"}"""u8);
        var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { sub = Sub, email = Email, name = Name }));
        return Task.FromResult<string?>($"{header}.{payload}.");
    }
}
