using System.Collections.Generic;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.LiveRoom;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// The live room's rules that need neither WPF nor the native core: the streaming state the
  /// room polls each frame, and the labels its screenshare lists show. The room, sidebar and
  /// screenshare contexts call the native core as they are built, and the converters need WPF,
  /// so neither runs here.
  /// </summary>
  public class LiveRoomTests
  {
    [Theory]
    [InlineData(false, false, false)]
    [InlineData(true, false, true)]
    [InlineData(false, true, true)]
    [InlineData(true, true, true)]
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

    [Fact]
    public void ScreenshareOptionsShowTheirLabelsInLists()
    {
      Assert.Equal("2K", new VideoResolution(LiveRoomInterface.ScreenshareResolution._1440p, "2K").ToString());
      Assert.Equal("60", new FrameRateOption(60, "60").ToString());
    }
  }
}
