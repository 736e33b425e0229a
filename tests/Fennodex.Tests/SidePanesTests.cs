using Fennodex.WPF.Chat;
using Fennodex.WPF.Notes;
using Xunit;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.Tests
{
  /// <summary>
  /// The rules the chat and notes panes' wrappers apply, on messages and notes built in memory.
  /// The chat and notes contexts read the room's features and the drawing tools their state
  /// from the native core, and the converters need WPF, so none of them runs here.
  /// </summary>
  public class SidePanesTests
  {
    private static ChatMessage Message(string profileId, string createdAt, string updatedAt)
    {
      return new ChatMessage(null, "m1", "Hello", createdAt, updatedAt, null, profileId, "Ann", null, 0);
    }

    private static NoteEntry Note(string profileId, string createdAt, string updatedAt)
    {
      return new NoteEntry(null, "n1", "Hello", createdAt, updatedAt, null, profileId, "Ann", null, 0);
    }

    [Theory]
    [InlineData("Profile-1", "profile-1", true)]
    [InlineData("profile-1", "profile-2", false)]
    public void OnlyTheAuthorCanEditIgnoringCase(string viewerId, string authorId, bool canEdit)
    {
      Assert.Equal(canEdit, new MessageWrapper(Message(authorId, "2024-05-01T10:00:00", null), viewerId).CanEdit);
      Assert.Equal(canEdit, new NotesWrapper(Note(authorId, "2024-05-01T10:00:00", null), viewerId).CanEdit);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("2024-05-01T10:00:00", false)]
    [InlineData("2024-05-01T10:05:00", true)]
    public void EditedOnlyWhenUpdatedAfterCreation(string updatedAt, bool edited)
    {
      Assert.Equal(edited, new MessageWrapper(Message("profile-1", "2024-05-01T10:00:00", updatedAt), "profile-1").MessageWasEdited);
      Assert.Equal(edited, new NotesWrapper(Note("profile-1", "2024-05-01T10:00:00", updatedAt), "profile-1").NoteWasEdited);
    }
  }
}
