/*
 * Keeps the chosen UI language in a text file under local application data and applies it as the
 * primary language override. The constructor applies the stored tag at startup.
 * SetLanguageTagAsync also copies the tag to the user's Firestore document when a user id is
 * given. GetString reads resources.pri and falls back to the caller's default.
 */
using Zentevio.Core.Abstractions;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.Globalization;

namespace Zentevio.App.Localization;

public sealed class LocalizationService : ILocalizationService
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Zentevio",
        "language.txt");

    private readonly IFirestoreService _firestore;
    private readonly ResourceManager _resourceManager = new("resources.pri");

    public IReadOnlyList<string> SupportedLanguageTags { get; } = ["da", "en", "es"];

    public LocalizationService(IFirestoreService firestore)
    {
        _firestore = firestore;
        try
        {
            // Failures are swallowed so that construction never throws because of the override.
            ApplicationLanguages.PrimaryLanguageOverride = LanguageTag;
        }
        catch
        {
        }
    }

    public string LanguageTag
    {
        get
        {
            var stored = ReadStoredTag();
            // A missing or unsupported tag, such as "fr", yields an empty string, which means no
            // override.
            return SupportedLanguageTags.Contains(stored) ? stored : string.Empty;
        }
    }

    public async Task SetLanguageTagAsync(string tag, string? userId)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        // The raw tag is saved, and readers filter it against SupportedLanguageTags.
        File.WriteAllText(SettingsPath, tag);

        try
        {
            ApplicationLanguages.PrimaryLanguageOverride = SupportedLanguageTags.Contains(tag) ? tag : string.Empty;
        }
        catch
        {
        }

        if (userId is null)
        {
            return;
        }

        try
        {
            // A Firestore failure is ignored, because the local file and override are already
            // updated.
            await _firestore.UpdateAsync($"users/{userId}", new Dictionary<string, object?>
            {
                ["preferredLanguage"] = tag
            });
        }
        catch
        {
        }
    }

    public string GetString(string key, string defaultValue)
    {
        try
        {
            var value = _resourceManager.MainResourceMap
                .GetValue($"Resources/{key}")
                ?.ValueAsString;
            // A missing resource or an empty value both return defaultValue.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Trim drops whitespace such as a trailing newline from a hand-edited file.
    /// </summary>
    private static string ReadStoredTag() => File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath).Trim() : string.Empty;
}
