using Fennodex.WPF.Recordings;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// The recordings screen's state rules, on the data context alone (its design-time constructor
  /// starts no native query). The lobby's and device settings' contexts call the native core as
  /// they are built, and the converters need WPF, so neither runs here.
  /// </summary>
  public class LobbyTests
  {
    [Fact]
    public void ChatsAndRecordingListAreNeverOpenTogether()
    {
      var context = new RecordingsDataContext();

      context.ChatsOpened = true;
      Assert.False(context.RecordingsListOpened);

      context.RecordingsListOpened = true;
      Assert.False(context.ChatsOpened);
    }
  }
}
