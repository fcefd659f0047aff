/*
 * Code-behind for a posts page that resolves its view model from the app's service container and
 * turns its posts and comments into row objects for a list view. Button and key events are
 * forwarded to view model commands. Each handler reads the target post or comment row from the
 * sender's Tag, and text inputs are cleared after their command runs. Property change
 * notifications are queued onto the UI dispatcher. There, a change to the sorted posts or the
 * comments version rebuilds the whole list, and an error message change updates the error text.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Posts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.ComponentModel;
using System.Linq;

namespace Zentevio.App.Views.Posts;

public sealed partial class PostsPage : Page
{
    public PostsViewModel ViewModel { get; }

    public PostsPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<PostsViewModel>();
        InitializeComponent();

        // Subscribing after InitializeComponent means the handler only touches ErrorText and
        // PostsListView once they exist; the explicit RefreshList fills the list without waiting
        // for a change notification.
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        RefreshList();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The work is queued onto the page's dispatcher so control updates run on the UI thread;
        // the TryEnqueue result is ignored, so a refused enqueue drops that update.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(PostsViewModel.SortedPosts):
                case nameof(PostsViewModel.CommentsVersion):
                    RefreshList();
                    break;
                case nameof(PostsViewModel.ErrorMessage):
                    ErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    ErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage) ? Visibility.Collapsed : Visibility.Visible;
                    break;
            }
        });
    }

    private void RefreshList()
    {
        // Every row is rebuilt on each refresh, so expansion state and comment delete permissions
        // are re-read from the view model, and a new list instance is assigned each time.
        PostsListView.ItemsSource = ViewModel.SortedPosts
            .Select(post =>
            {
                var comments = ViewModel.CommentsFor(post.Id)
                    .Select(c => new CommentRow(c, ViewModel.CanDeleteComment(c)))
                    .ToList();

                return new PostRow(
                    post,
                    IsExpanded: ViewModel.IsExpanded(post.Id),
                    Comments: comments);
            })
            .ToList();
    }

    private void PostButton_Click(object sender, RoutedEventArgs e)
    {
        var text = NewPostBox.Text;
        // Blank or whitespace-only text sends nothing and is left in the box.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        ViewModel.CreatePostCommand.Execute(text);
        NewPostBox.Text = string.Empty;
    }

    private void DeletePost_Click(object sender, RoutedEventArgs e)
    {
        // CanDelete is checked here before the command runs, so clicking delete on a post the user
        // cannot delete does nothing.
        if (sender is FrameworkElement element && element.Tag is Post post && ViewModel.CanDelete(post))
        {
            ViewModel.DeletePostCommand.Execute(post);
        }
    }

    /// <summary>
    /// Reaction emoji buttons: the emoji is the button's content and the post is its Tag.
    /// </summary>
    private void ReactionEmoji_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Content is string emoji && button.Tag is Post post)
        {
            ViewModel.ToggleReactionCommand.Execute((post, emoji));
        }
    }

    private void ToggleComments_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element && element.Tag is Post post)
        {
            ViewModel.ToggleCommentsCommand.Execute(post);
        }
    }

    private void SendComment_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement trigger || trigger.Tag is not Post post)
        {
            return;
        }

        SendComment(post, trigger);
    }

    private void CommentBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Keys other than Enter are ignored, and the event is not marked handled.
        if (e.Key != Windows.System.VirtualKey.Enter)
        {
            return;
        }

        // Enter in the comment box also submits — common chat UX.
        if (sender is not TextBox box || box.Tag is not Post post)
        {
            return;
        }

        SendComment(post, box);
    }

    private void SendComment(Post post, FrameworkElement trigger)
    {
        // The comment box is found as the first TextBox among the trigger's siblings, so the send
        // button and its box must share one Panel parent or nothing is sent.
        if (trigger.Parent is not Panel grid)
        {
            return;
        }

        var box = grid.Children.OfType<TextBox>().FirstOrDefault();
        if (box is null || string.IsNullOrWhiteSpace(box.Text))
        {
            return;
        }

        ViewModel.AddCommentCommand.Execute(new PostsViewModel.NewCommentInput(post, box.Text));
        box.Text = string.Empty;
    }

    private void DeleteComment_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.Tag is not CommentRow row)
        {
            return;
        }

        // The post id is taken from the comment itself, since this button's Tag holds a CommentRow
        // rather than a Post.
        ViewModel.DeleteCommentCommand.Execute(
            new PostsViewModel.DeleteCommentInput(row.Comment.PostId, row.Comment));
    }
}
