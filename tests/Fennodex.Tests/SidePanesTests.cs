using Fennodex.WPF.Chat;
using Xunit;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.Tests
{
  /// <summary>
  /// The rules the chat pane's message wrapper applies, on messages built in memory.
  /// </summary>
  public class SidePanesTests
  {
    private static ChatMessage Message(string profileId, string createdAt, string updatedAt)
    {
      return new ChatMessage(null, "m1", "Hello", createdAt, updatedAt, null, profileId, "Ann", null, 0);
    }

    [Theory]
    [InlineData("Profile-1", "profile-1", true)]
    [InlineData("profile-1", "profile-2", false)]
    [InlineData(null, null, true)]
    public void OnlyTheAuthorCanEditIgnoringCase(string viewerId, string authorId, bool canEdit)
    {
      var wrapper = new MessageWrapper(Message(authorId, "2024-05-01T10:00:00", null), viewerId);

      Assert.Equal(canEdit, wrapper.CanEdit);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("2024-05-01T10:00:00", false)]
    [InlineData("2024-05-01T10:05:00", true)]
    public void EditedOnlyWhenUpdatedAfterCreation(string updatedAt, bool edited)
    {
      var wrapper = new MessageWrapper(Message("profile-1", "2024-05-01T10:00:00", updatedAt), "profile-1");

      Assert.Equal(edited, wrapper.MessageWasEdited);
    }
  }
}
