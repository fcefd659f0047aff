/*
 * Checks the posts view model for a group: the feed, reactions, deletion, comments and event
 * journals. Each test seeds posts directly, opens g1 through the shared group helper and waits
 * with Until for the sorted lists to catch up with writes. Permission rules are checked with a
 * second app whose user has a leader title and acts as a moderator.
 */
using Google.Cloud.Firestore;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Posts;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

public class PostsTests
{
    [Fact]
    public async Task The_feed_is_newest_first_and_a_post_is_written_reacted_to_and_deleted()
    {
        using var app = new TestApp();
        // The seeded post is a day old and by another author, so the new post sorts first and is
        // the only one the caller may delete.
        await app.Db.Document("groups/g1/posts/old").SetAsync(new Post { AuthorId = "x", Text = "Gammel", CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow.AddDays(-1)) });
        await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna" });
        var posts = app.Get<PostsViewModel>();

        // The text is trimmed before it is stored.
        await posts.CreatePostCommand.ExecuteAsync("  Hej alle ");
        await Until(() => posts.SortedPosts.Count == 2);
        var mine = posts.SortedPosts[0];
        Assert.Equal(("Hej alle", "Anna", "Gammel"), (mine.Text, mine.AuthorName, posts.SortedPosts[1].Text));
        Assert.Equal([true, false], posts.SortedPosts.Select(posts.CanDelete));

        // Toggling the same emoji twice adds the caller's reaction and then removes it; the
        // summary shows the emoji with its count and is empty once none remain.
        await posts.ToggleReactionCommand.ExecuteAsync((mine, "👍"));
        await Until(() => posts.SortedPosts[0].ReactionSummaryDisplay == "👍 1");
        // The second toggle uses the refreshed post from the list, not the copy taken before the
        // reaction.
        await posts.ToggleReactionCommand.ExecuteAsync((posts.SortedPosts[0], "👍"));
        await Until(() => posts.SortedPosts[0].ReactionSummaryDisplay == "");

        // Not the author nor a moderator: the other post stays.
        await posts.DeletePostCommand.ExecuteAsync(posts.SortedPosts[1]);
        // Deleting the caller's own post succeeds, while the attempt on the other post leaves it
        // in place.
        await posts.DeletePostCommand.ExecuteAsync(mine);
        await Until(() => posts.SortedPosts.Count == 1);
        Assert.Equal("old", posts.SortedPosts.Single().Id);
        Assert.Null(posts.ErrorMessage);
    }

    [Fact]
    public async Task Comments_are_shown_written_and_deleted_by_their_author_or_a_moderator_and_counted()
    {
        using var app = new TestApp();
        await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna" });
        var posts = app.Get<PostsViewModel>();
        await posts.CreatePostCommand.ExecuteAsync("Kamp lørdag");
        await Until(() => posts.SortedPosts.Count == 1);
        var post = posts.SortedPosts[0];
        // Expanding a post loads its comments; adding one raises the stored comment count, which
        // the second user waits on.
        await posts.ToggleCommentsCommand.ExecuteAsync(post);
        Assert.True(posts.IsExpanded(post.Id));
        await posts.AddCommentCommand.ExecuteAsync(new(post, "Jeg kommer"));

        using var leader = new TestApp(app);
        await FunctionsJobTests.OpenGroupAsync(leader, "lea@example.dk", new Member { Name = "Lea", Title = "leader" });
        var moderated = leader.Get<PostsViewModel>();
        await Until(() => moderated.SortedPosts.SingleOrDefault()?.CommentCount == 1);
        await moderated.ToggleCommentsCommand.ExecuteAsync(moderated.SortedPosts[0]);
        await moderated.AddCommentCommand.ExecuteAsync(new(moderated.SortedPosts[0], "Husk vand"));
        // The comments come back in the order they were written.
        Assert.Equal(["Anna", "Lea"], moderated.CommentsFor(post.Id).Select(c => c.AuthorName));

        // Anna may not delete Lea's comment; Lea, a moderator, deletes Anna's.
        await posts.ToggleCommentsCommand.ExecuteAsync(post);
        // Collapsing and expanding again reloads the comments, so the first user now sees the
        // leader's comment as the second entry.
        await posts.ToggleCommentsCommand.ExecuteAsync(post);
        var leas = posts.CommentsFor(post.Id)[1];
        Assert.False(posts.CanDeleteComment(leas));
        // The caller is not the author of this comment, so the delete leaves it in place.
        await posts.DeleteCommentCommand.ExecuteAsync(new(post.Id, leas));
        await moderated.DeleteCommentCommand.ExecuteAsync(new(post.Id, moderated.CommentsFor(post.Id)[0]));
        Assert.Equal(["Husk vand"], moderated.CommentsFor(post.Id).Select(c => c.Text));
        // The stored CommentCount drops from two to one after the moderator's delete.
        Assert.Equal(1, (await app.Db.Document($"groups/g1/posts/{post.Id}").GetSnapshotAsync()).ConvertTo<Post>().CommentCount);
    }

    [Fact]
    public async Task An_events_journal_shows_its_posts_and_takes_a_new_entry()
    {
        using var app = new TestApp();
        // The first post belongs to a1 and shows in both feed and journal; the second is
        // journal-only for a2, so it appears in neither list below.
        await app.Db.Document("groups/g1/posts/both").SetAsync(new Post { Text = "Også i feedet", ActivityId = "a1", Visibility = PostVisibilitySurface.BOTH });
        await app.Db.Document("groups/g1/posts/other").SetAsync(new Post { Text = "Andet stævne", ActivityId = "a2", Visibility = PostVisibilitySurface.EVENT_JOURNAL });
        await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna" });
        var journal = app.Get<PostsViewModel>();

        // The new entry for a1 lists ahead of the seeded post in the journal.
        await journal.CreateJournalPostCommand.ExecuteAsync(new("a1", "Første dag gik godt"));
        await Until(() => journal.PostsForActivity("a1").Count == 2);
        Assert.Equal(["Første dag gik godt", "Også i feedet"], journal.PostsForActivity("a1").Select(p => p.Text));
        // A journal entry stays out of the feed.
        Assert.Equal(["both"], journal.SortedPosts.Select(p => p.Id));
    }
}
