/*
 * Immutable value holding a new room's name and its participant id list.
 */
namespace Zentevio.Core.ViewModels.Communication;

public sealed record NewRoomInput(string Name, List<string> ParticipantIds);
