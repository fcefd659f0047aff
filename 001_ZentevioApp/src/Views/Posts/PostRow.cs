using Zentevio.Core.Models;

namespace Zentevio.App.Views.Posts;

/// <summary>
/// View-model for en enkelt post i <see cref="PostsView"/>. Bærer kommentar-state
/// ved siden af selve posten, så kommentarsektionen kan tegnes som en del af samme
/// visuelle kort uden yderligere binding på ItemsControl-niveau.
/// </summary>
public sealed record PostRow(
    Post Post,
    bool IsExpanded,
    IReadOnlyList<CommentRow> Comments)
{
    /// <summary>
    /// Zero always reads "Kommentér" even when expanded; 1 and above switch to a hide label when
    /// expanded, otherwise showing the count, e.g. 3 gives "3 kommentarer".
    /// </summary>
    public string ToggleCommentsText => Post.CommentCount switch
    {
        0 => "Kommentér",
        1 when IsExpanded => "Skjul kommentar",
        1 => "1 kommentar",
        _ when IsExpanded => "Skjul kommentarer",
        _ => $"{Post.CommentCount} kommentarer",
    };
};

/// <summary>
/// CanDelete is fixed per row when the record is built.
/// </summary>
public sealed record CommentRow(Comment Comment, bool CanDelete);
