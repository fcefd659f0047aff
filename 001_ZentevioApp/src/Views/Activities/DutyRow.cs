using Zentevio.Core.Models;
using Microsoft.UI.Xaml;

namespace Zentevio.App.Views.Activities;

/// <summary>
/// One row of the activity detail page's volunteer duties list: the
/// <see cref="ActivityDuty"/> plus whether the current user is signed up and may manage it.
/// </summary>
public sealed record DutyRow(ActivityDuty Duty, bool IsSignedUp, bool CanManage)
{
    /// <summary>
    /// Danish label for the row's toggle button: "Afmeld" while signed up, "Tilmeld" otherwise.
    /// </summary>
    public string SignupButtonText => IsSignedUp ? "Afmeld" : "Tilmeld";
    /// <summary>
    /// Collapsed rather than hidden, so non-managers get no reserved space.
    /// </summary>
    public Visibility ManageButtonVisibility => CanManage ? Visibility.Visible : Visibility.Collapsed;
}
