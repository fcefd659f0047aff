/*
 * Keeps two onboarding values in memory and mirrors every change to a JSON file in local
 * application data: whether the welcome was seen, and a pending invite code. The constructor reads
 * the file once. Each mutator builds a new State copy with `with` and passes it to Save, which
 * replaces the cached copy and rewrites the whole file.
 */
using System.Text.Json;
using Zentevio.Core.Abstractions;

namespace Zentevio.Data.Firebase.Local;

/// <summary>
/// File-backed state in <c>%LOCALAPPDATA%\Zentevio\onboarding.json</c> that survives app relaunches.
/// </summary>
public sealed class OnboardingLocalState : IOnboardingLocalState
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Zentevio",
        "onboarding.json");

    private State _state;

    public OnboardingLocalState()
    {
        _state = Load();
    }

    public bool HasSeenWelcome => _state.HasSeenWelcome;

    public string? PendingInviteCode => _state.PendingInviteCode;

    public void MarkWelcomeSeen() => Save(_state with { HasSeenWelcome = true });

    /// <summary>
    /// The code is trimmed and upper-cased before it is stored, so " ab12 " is saved as "AB12".
    /// </summary>
    public void CapturePendingInvite(string code) => Save(_state with { PendingInviteCode = code.Trim().ToUpperInvariant() });

    public void ClearPendingInvite() => Save(_state with { PendingInviteCode = null });

    private void Save(State state)
    {
        // The in-memory state is replaced before the write, so it keeps the new value even if the
        // file write throws.
        _state = state;
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(state));
    }

    private static State Load()
    {
        if (!File.Exists(SettingsPath))
        {
            return new State(false, null);
        }

        try
        {
            // A file holding the JSON literal null deserializes to null, and then falls back to
            // the default, just as a missing or unreadable file does.
            return JsonSerializer.Deserialize<State>(File.ReadAllText(SettingsPath)) ?? new State(false, null);
        }
        catch
        {
            return new State(false, null);
        }
    }

    private sealed record State(bool HasSeenWelcome, string? PendingInviteCode);
}
