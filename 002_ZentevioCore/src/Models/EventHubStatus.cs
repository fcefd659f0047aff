namespace Zentevio.Core.Models;

/// <summary>The three-phase status of an event.</summary>
public enum EventHubStatus
{
    Upcoming,
    Live,
    Past,
}
