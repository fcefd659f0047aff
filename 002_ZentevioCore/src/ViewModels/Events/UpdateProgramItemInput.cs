/*
 * Positional record grouping one program item's values; the end time, type and both scores are
 * nullable, unlike the other fields.
 */
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Events;

public sealed record UpdateProgramItemInput(
    string ItemId,
    string Title,
    string Notes,
    DateTimeOffset StartDateTime,
    DateTimeOffset? EndDateTime,
    string Location,
    EventProgramItemType? Type,
    int? HomeScore,
    int? AwayScore);
