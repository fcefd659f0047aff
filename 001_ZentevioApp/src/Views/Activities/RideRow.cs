using Zentevio.Core.Models;
using Microsoft.UI.Xaml;

namespace Zentevio.App.Views.Activities;

/// <summary>
/// One row of the activity detail page's rides list: the <see cref="RideOffer"/>
/// plus whether the current user has joined it and may manage it.
/// </summary>
public sealed record RideRow(RideOffer Ride, bool IsJoined, bool CanManage)
{
    /// <summary>
    /// Danish label for the toggle: "Forlad" once joined, "Deltag" otherwise.
    /// </summary>
    public string JoinButtonText => IsJoined ? "Forlad" : "Deltag";
    /// <summary>
    /// Collapsed so the row takes no space for the manage button.
    /// </summary>
    public Visibility ManageButtonVisibility => CanManage ? Visibility.Visible : Visibility.Collapsed;
}
