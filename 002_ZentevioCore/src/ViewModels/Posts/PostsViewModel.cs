using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Posts;

/// <summary>
/// The group feed and an event's journal, both read from the session's posts. Comments are read once
/// per post when it is expanded and again after each change, since this view model holds no listeners.
/// </summary>
public partial class PostsViewModel : ObservableObject
{
    public sealed record NewCommentInput(Post Post, string Text);

    public sealed record DeleteCommentInput(string PostId, Comment Comment);

    public sealed record NewJournalPostInput(string ActivityId, string Text);

    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;
    private readonly GroupSessionStore _session;
    private readonly HashSet<string> _expanded = [];
    private readonly Dictionary<string, IReadOnlyList<Comment>> _comments = [];

    public PostsViewModel(IFirestoreService firestore, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _authService = authService;
        _session = session;
        // The page rebuilds its rows only on SortedPosts; the delete rights in them follow the members.
        _session.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(GroupSessionStore.Posts) or nameof(GroupSessionStore.Members))
            {
                OnPropertyChanged(nameof(SortedPosts));
            }
        };
    }

    private GroupPermissions Permissions => GroupPermissions.For(_session.Members, _authService.CurrentUser?.Uid);

    /// <summary>Raised after the comments of any post change; the rows are rebuilt on it.</summary>
    [ObservableProperty]
    private int _commentsVersion;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>Feed posts (a post without a surface counts as one), newest first.</summary>
    public IReadOnlyList<Post> SortedPosts =>
        _session.Posts
            .Where(p => p.Visibility is null or PostVisibilitySurface.GROUP_FEED or PostVisibilitySurface.BOTH)
            .OrderByDescending(p => p.CreatedAt)
            .ToList();

    /// <summary>The activity's journal, newest first, read from the session on every call.</summary>
    public IReadOnlyList<Post> PostsForActivity(string activityId) =>
        _session.Posts
            .Where(p => p.ActivityId == activityId && p.Visibility is PostVisibilitySurface.EVENT_JOURNAL or PostVisibilitySurface.BOTH)
            .OrderByDescending(p => p.CreatedAt)
            .ToList();

    /// <summary>Oldest first; empty until the post has been expanded.</summary>
    public IReadOnlyList<Comment> CommentsFor(string postId) => _comments.GetValueOrDefault(postId) ?? [];

    public bool IsExpanded(string postId) => _expanded.Contains(postId);

    /// <summary>The author or a moderator.</summary>
    public bool CanDelete(Post post) => IsAuthorOrModerator(post.AuthorId);

    public bool CanDeleteComment(Comment comment) => IsAuthorOrModerator(comment.AuthorId);

    private bool IsAuthorOrModerator(string authorId) =>
        (_authService.CurrentUser?.Uid is { } uid && authorId == uid) || Permissions.IsModerator;

    [RelayCommand]
    private Task CreatePostAsync(string text) => AddPostAsync(text, null, PostVisibilitySurface.GROUP_FEED);

    [RelayCommand]
    private Task CreateJournalPostAsync(NewJournalPostInput input) =>
        AddPostAsync(input.Text, input.ActivityId, PostVisibilitySurface.EVENT_JOURNAL);

    [RelayCommand]
    private Task DeletePostAsync(Post post)
    {
        var group = _session.Group;
        if (group is null || !CanDelete(post))
        {
            return Task.CompletedTask;
        }
        return MutateAsync(() => _firestore.DeleteDocumentAsync($"groups/{group.Id}/posts/{post.Id}"));
    }

    [RelayCommand]
    private Task ToggleReactionAsync((Post Post, string Emoji) input)
    {
        var group = _session.Group;
        if (group is null || _authService.CurrentUser?.Uid is not { } uid)
        {
            return Task.CompletedTask;
        }
        // The same emoji again takes the reaction back; another replaces it, one per user.
        object value = input.Post.Reactions?.GetValueOrDefault(uid) == input.Emoji ? FieldValue.Delete : input.Emoji;
        return MutateAsync(() => _firestore.UpdateAsync($"groups/{group.Id}/posts/{input.Post.Id}",
            new Dictionary<string, object?> { [$"reactions.{uid}"] = value }));
    }

    [RelayCommand]
    private Task ToggleCommentsAsync(Post post)
    {
        var group = _session.Group;
        if (group is null)
        {
            return Task.CompletedTask;
        }
        if (_expanded.Remove(post.Id))
        {
            CommentsVersion++;
            return Task.CompletedTask;
        }
        _expanded.Add(post.Id);
        return MutateAsync(() => ReloadCommentsAsync(group.Id, post.Id, countChanged: false));
    }

    [RelayCommand]
    private Task AddCommentAsync(NewCommentInput input)
    {
        var group = _session.Group;
        if (group is null || _authService.CurrentUser?.Uid is not { } uid || string.IsNullOrWhiteSpace(input.Text))
        {
            return Task.CompletedTask;
        }
        var comment = new Comment
        {
            PostId = input.Post.Id,
            AuthorId = uid,
            AuthorName = Permissions.CurrentMember?.Name ?? string.Empty,
            Text = input.Text.Trim(),
            CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
        };
        return MutateAsync(async () =>
        {
            await _firestore.AddDocumentAsync($"groups/{group.Id}/posts/{input.Post.Id}/comments", comment);
            await ReloadCommentsAsync(group.Id, input.Post.Id, countChanged: true);
        });
    }

    [RelayCommand]
    private Task DeleteCommentAsync(DeleteCommentInput input)
    {
        var group = _session.Group;
        if (group is null || !CanDeleteComment(input.Comment))
        {
            return Task.CompletedTask;
        }
        return MutateAsync(async () =>
        {
            await _firestore.DeleteDocumentAsync($"groups/{group.Id}/posts/{input.PostId}/comments/{input.Comment.Id}");
            await ReloadCommentsAsync(group.Id, input.PostId, countChanged: true);
        });
    }

    private Task AddPostAsync(string text, string? activityId, PostVisibilitySurface visibility)
    {
        var group = _session.Group;
        if (group is null || _authService.CurrentUser?.Uid is not { } uid || string.IsNullOrWhiteSpace(text))
        {
            return Task.CompletedTask;
        }
        var post = new Post
        {
            GroupId = group.Id,
            AuthorId = uid,
            AuthorName = Permissions.CurrentMember?.Name ?? string.Empty,
            Text = text.Trim(),
            CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
            ActivityId = activityId,
            Visibility = visibility,
        };
        return MutateAsync(() => _firestore.AddDocumentAsync($"groups/{group.Id}/posts", post));
    }

    /// <summary>
    /// Reads the post's comments again. After a comment is added or deleted the post's count is set
    /// from that read, so it matches the comments whoever else commented in between.
    /// </summary>
    private async Task ReloadCommentsAsync(string groupId, string postId, bool countChanged)
    {
        var comments = await _firestore.GetCollectionAsync<Comment>($"groups/{groupId}/posts/{postId}/comments");
        _comments[postId] = comments.OrderBy(c => c.CreatedAt).ToList();
        CommentsVersion++;
        if (countChanged)
        {
            await _firestore.UpdateAsync($"groups/{groupId}/posts/{postId}",
                new Dictionary<string, object?> { ["commentCount"] = comments.Count });
        }
    }

    /// <summary>Clears the previous error first; any exception becomes ErrorMessage and is never rethrown.</summary>
    private async Task MutateAsync(Func<Task> action)
    {
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }
}
