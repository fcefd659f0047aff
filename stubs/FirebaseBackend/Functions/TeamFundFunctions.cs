// Stands in for the project's Cloud Functions: a team's fine box (Fælleskassen).
using System.Text.Json;
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

/// <summary>
/// groups/{g}/teams/{t}/fineBox/config holds the totals, fineBoxFines the fines, fineBoxEntries every posting
/// that moves the balance (opening balance, expenses, corrections, paid fines), so the balance is their sum.
/// Configuring takes a team moderator or finance manager, fines a team moderator, money a team finance
/// manager, as the TeamFund screen offers them.
/// </summary>
public static class TeamFundFunctions
{
    public static void Map(FunctionTable table)
    {
        table.Add("setupTeamFineBox", SetupAsync);
        table.Add("updateTeamFineBoxSettings", UpdateSettingsAsync);
        table.Add("createTeamFine", CreateFineAsync);
        table.Add("recordTeamFineBoxEntry", RecordEntryAsync);
        table.Add("claimTeamFinePaid", ClaimPaidAsync);
        table.Add("confirmTeamFinePaid", ConfirmPaidAsync);
        table.Add("cancelTeamFine", CancelAsync);
    }

    private sealed record FineBox(CallContext Context, string GroupId, string TeamId)
    {
        public string Path => $"groups/{GroupId}/teams/{TeamId}";

        public DocumentReference ConfigDocument => Context.Db.Document($"{Path}/fineBox/config");

        public Task<TeamFundConfig> RequireConfigAsync() =>
            Context.RequireAsync<TeamFundConfig>($"{Path}/fineBox/config", "Fælleskassen er ikke sat op for dette hold.");

        public Task<TeamFine> RequireFineAsync(string fineId) =>
            Context.RequireAsync<TeamFine>($"{Path}/fineBoxFines/{fineId}", "Bøden findes ikke.");

        public Task AddEntryAsync(string type, string note, long amountMinor) =>
            Context.Db.Collection($"{Path}/fineBoxEntries").AddAsync(new Dictionary<string, object?>
            {
                ["type"] = type,
                ["note"] = note,
                ["amountMinor"] = amountMinor,
                ["createdAt"] = CallContext.Now,
                ["createdBy"] = Context.Uid,
            });

        public Task UpdateConfigAsync(Dictionary<string, object?> fields) => ConfigDocument.UpdateAsync(fields);

        public Task SetFineStatusAsync(string fineId, string status) =>
            Context.Db.Document($"{Path}/fineBoxFines/{fineId}").UpdateAsync("status", status);
    }

    private static FineBox FineBoxOf(CallContext context, JsonElement data) => new(context, data.String("groupId"), data.String("teamId"));

    private static async Task RequireConfiguratorAsync(FineBox box)
    {
        var member = await box.Context.RequireMemberAsync(box.GroupId);
        if (!member.IsModeratorOnTeam(box.TeamId) && !member.IsFinanceManagerOnTeam(box.TeamId))
        {
            throw CallableException.Denied("sætte Fælleskassen op for dette hold");
        }
    }

    private static async Task<object?> SetupAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await RequireConfiguratorAsync(box);
        if ((await box.ConfigDocument.GetSnapshotAsync()).Exists)
        {
            throw new CallableException("ALREADY_EXISTS", "Fælleskassen er allerede sat op for dette hold.");
        }
        var opening = data.Long("openingBalanceMinor");
        await box.ConfigDocument.SetAsync(new TeamFundConfig
        {
            Enabled = data.Bool("enabled"),
            BalanceMinor = opening,
            MobilePayBoxId = data.OptionalString("boxId"),
            KeeperName = data.OptionalString("keeper"),
        });
        if (opening != 0)
        {
            await box.AddEntryAsync("opening", "Startsaldo", opening);
        }
        return null;
    }

    private static async Task<object?> UpdateSettingsAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await RequireConfiguratorAsync(box);
        await box.RequireConfigAsync();
        await box.UpdateConfigAsync(new()
        {
            ["enabled"] = data.Bool("enabled"),
            ["mobilePayBoxId"] = data.OptionalString("boxId"),
            ["keeperName"] = data.OptionalString("keeper"),
        });
        return null;
    }

    /// <summary>A new unpaid fine on a member of the team (memberId is the member document's id); it adds to outstanding.</summary>
    private static async Task<object?> CreateFineAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await context.RequireModeratorAsync(box.GroupId, box.TeamId, "give bøder på dette hold");
        var config = await box.RequireConfigAsync();
        var reason = data.OptionalString("reason") ?? throw CallableException.Invalid("Skriv en årsag til bøden.");
        var amount = data.Long("amountMinor");
        if (amount < 0)
        {
            throw CallableException.Invalid("Beløbet kan ikke være negativt.");
        }
        var member = await context.RequireAsync<Member>($"groups/{box.GroupId}/members/{data.String("memberId")}", "Medlemmet findes ikke.");
        if (!member.AllTeamIds.Contains(box.TeamId))
        {
            throw CallableException.Precondition($"{member.Name} er ikke på dette hold.");
        }

        var fine = await context.Db.Collection($"{box.Path}/fineBoxFines").AddAsync(new Dictionary<string, object?>
        {
            ["memberId"] = member.Uid,
            ["memberName"] = member.Name,
            ["reason"] = reason,
            ["amountMinor"] = amount,
            ["status"] = "unpaid",
            ["createdAt"] = CallContext.Now,
            ["createdBy"] = context.Uid,
        });
        await box.UpdateConfigAsync(new() { ["outstandingMinor"] = config.OutstandingMinor + amount });
        return new { fineId = fine.Id };
    }

    /// <summary>An expense ("withdrawal") takes the amount out of the balance whatever its sign; a correction ("adjustment") adds it as given.</summary>
    private static async Task<object?> RecordEntryAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await context.RequireFinanceManagerAsync(box.GroupId, box.TeamId, "bogføre i Fælleskassen for dette hold");
        var config = await box.RequireConfigAsync();
        var type = data.String("type");
        var note = data.OptionalString("note") ?? throw CallableException.Invalid("Skriv en tekst til posteringen.");
        var amount = type switch
        {
            "withdrawal" => -Math.Abs(data.Long("amountMinor")),
            "adjustment" => data.Long("amountMinor"),
            _ => throw CallableException.Invalid($"Ukendt posteringstype '{type}'."),
        };
        await box.AddEntryAsync(type, note, amount);
        await box.UpdateConfigAsync(new() { ["balanceMinor"] = config.BalanceMinor + amount });
        return null;
    }

    /// <summary>The fined member (or their guardian) says an unpaid fine is paid; a finance manager then confirms it.</summary>
    private static async Task<object?> ClaimPaidAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        var fine = await box.RequireFineAsync(data.String("fineId"));
        var member = await context.GetAsync<Member>($"groups/{box.GroupId}/members/{fine.MemberId}");
        if (member is null || !context.ActsFor(member))
        {
            throw CallableException.Denied("melde denne bøde betalt");
        }
        if (fine.Status != "unpaid")
        {
            throw CallableException.Precondition("Bøden er ikke længere ubetalt.");
        }
        await box.SetFineStatusAsync(fine.Id, "paymentClaimed");
        return null;
    }

    /// <summary>The money has come in: the fine is paid, its amount moves from outstanding to paid and into the balance.</summary>
    private static async Task<object?> ConfirmPaidAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await context.RequireFinanceManagerAsync(box.GroupId, box.TeamId, "bekræfte betalinger i Fælleskassen for dette hold");
        var config = await box.RequireConfigAsync();
        var fine = await box.RequireFineAsync(data.String("fineId"));
        if (fine.Status is not ("unpaid" or "paymentClaimed"))
        {
            throw CallableException.Precondition("Bøden er allerede betalt eller annulleret.");
        }
        await box.SetFineStatusAsync(fine.Id, "paid");
        await box.AddEntryAsync("finePaid", $"Bøde betalt: {fine.MemberName} ({fine.Reason})", fine.AmountMinor);
        await box.UpdateConfigAsync(new()
        {
            ["outstandingMinor"] = config.OutstandingMinor - fine.AmountMinor,
            ["totalPaidMinor"] = config.TotalPaidMinor + fine.AmountMinor,
            ["balanceMinor"] = config.BalanceMinor + fine.AmountMinor,
        });
        return null;
    }

    private static async Task<object?> CancelAsync(CallContext context, JsonElement data)
    {
        var box = FineBoxOf(context, data);
        await context.RequireModeratorAsync(box.GroupId, box.TeamId, "annullere bøder på dette hold");
        var config = await box.RequireConfigAsync();
        var fine = await box.RequireFineAsync(data.String("fineId"));
        if (fine.Status is not ("unpaid" or "paymentClaimed"))
        {
            throw CallableException.Precondition("Bøden er allerede betalt eller annulleret.");
        }
        await box.SetFineStatusAsync(fine.Id, "cancelled");
        await box.UpdateConfigAsync(new() { ["outstandingMinor"] = config.OutstandingMinor - fine.AmountMinor });
        return null;
    }
}
