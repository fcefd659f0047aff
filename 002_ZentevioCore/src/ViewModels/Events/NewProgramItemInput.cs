using System;
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Events;

/// <summary>form data for creating a new program item.</summary>
public sealed record NewProgramItemInput(
    string Title,
    string? Notes,
    DateTimeOffset StartDateTime,
    DateTimeOffset? EndDateTime,
    string? Location,
    EventProgramItemType? Type);
