using System.Collections.Generic;
using Fennodex.WPF.LiveRoom;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// The live room's rules that need neither WPF nor the native core: the streaming state the
  /// room polls each frame. The room, sidebar and screenshare contexts call the native core as
  /// they are built, and the converters need WPF, so neither runs here.
  /// </summary>
  public class LiveRoomTests
  {
    [Theory]
    [InlineData(false, false, false)]
    [InlineData(true, false, true)]
    [InlineData(false, true, true)]
    public void AnyStreamRunsWhenEitherSourceRunsAndIsAnnouncedWithIt(bool nativeStream, bool screenshare, bool expected)
    {
      var context = new StreamingContext();
      var names = new List<string>();
      context.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

      context.IsNativeStreamRunning = nativeStream;
      context.IsScreenshareRunning = screenshare;

      Assert.Equal(expected, context.IsAnyStreamRunning);
      Assert.Equal(new[]
      {
        nameof(StreamingContext.IsNativeStreamRunning), nameof(StreamingContext.IsAnyStreamRunning),
        nameof(StreamingContext.IsScreenshareRunning), nameof(StreamingContext.IsAnyStreamRunning)
      }, names);
    }
  }
}
