/*
 * Contract for the active language tag, the supported tags, switching them, and keyed string
 * lookup with a fallback.
 */
namespace Zentevio.Core.Abstractions;

using System.Collections.Generic;
using System.Threading.Tasks;

public interface ILocalizationService
{
    string LanguageTag { get; }
    IReadOnlyList<string> SupportedLanguageTags { get; }
    Task SetLanguageTagAsync(string tag, string? userId);
    string GetString(string key, string defaultValue);
}
