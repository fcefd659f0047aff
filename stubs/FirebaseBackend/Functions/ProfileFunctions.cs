// Stands in for the project's Cloud Functions: the profile.
using System.Text.Json;
using Google.Cloud.Firestore;

namespace FirebaseBackend.Functions;

public static class ProfileFunctions
{
    public static void Map(FunctionTable table) => table.Add("updateProfile", UpdateProfileAsync);

    /// <summary>
    /// Writes the caller's users/{uid}: name, nickname, phone, address, contact e-mail and the sharing flag; a null
    /// clears a field. A new account has no document yet, so the first save creates it with e-mail, createdAt and
    /// no push tokens, as later updates (push, language) expect it to exist.
    /// </summary>
    private static async Task<object?> UpdateProfileAsync(CallContext context, JsonElement data)
    {
        var name = data.OptionalString("name") ?? throw CallableException.Invalid("Skriv dit navn.");
        var fields = new Dictionary<string, object?>
        {
            ["name"] = name,
            ["nickname"] = data.OptionalString("nickname"),
            ["phoneNumber"] = data.OptionalString("phoneNumber"),
            ["address"] = data.OptionalString("address"),
            ["contactEmail"] = data.OptionalString("contactEmail"),
            ["shareContactInfoWithMembers"] = data.Field("shareContactInfoWithMembers") is not null && data.Bool("shareContactInfoWithMembers"),
        };
        var user = context.Db.Document($"users/{context.Uid}");
        if (!(await user.GetSnapshotAsync()).Exists)
        {
            fields["email"] = context.Email ?? string.Empty;
            fields["createdAt"] = CallContext.Now;
            fields["pushTokens"] = new List<string>();
        }
        await user.SetAsync(fields, SetOptions.MergeAll);
        return null;
    }
}
