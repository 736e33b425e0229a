/*
 * Checks the managed helpers behind the native-stream pickers. These cover the bit rate chosen
 * from height and pixel format, pixel format names, combo field selection and source defaults,
 * Shift.io file name and login link checks, and the NDI context's resolution snapping, vanished
 * sources and frame rate fallback.
 */
using System;
using System.Collections.Generic;
using Fennodex.WPF.LiveRoom;
using Xunit;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.Tests
{
  /// <summary>
  /// The native-stream screens' managed rules: bitrate defaults, option lists, link parsing and
  /// the NDI and Shift.io contexts' own state.
  /// </summary>
  public class NativeStreamTests
  {
    /// <summary>
    /// 480 and 481 sit on either side of a tier edge: for the same 8-bit 4:2:0 format, 480 gives
    /// 1000 and 481 already gives 3000.
    /// </summary>
    [Theory]
    [InlineData(480, NativeStreamPixelFormat.YUV420P8, 1000)]
    [InlineData(481, NativeStreamPixelFormat.YUV420P8, 3000)]
    [InlineData(1080, NativeStreamPixelFormat.YUV422P8, 7500)]
    [InlineData(2160, NativeStreamPixelFormat.YUV444P10, 36000)]
    public void BitRateIsTheHeightTierScaledByPixelFormat(int height, NativeStreamPixelFormat format, int expected)
    {
      Assert.Equal(expected, NativeStreamSelectorUtils.GetBitRateForQuality(height, format));
    }

    [Fact]
    public void UnlistedPixelFormatHasNoName()
    {
      Assert.Equal("10-bit 4:2:2", NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P10));
      Assert.Throws<ArgumentOutOfRangeException>(() => NativeStreamSelectorUtils.GetPixelFormatName((NativeStreamPixelFormat)99));
    }

    [Fact]
    public void SelectingAMissingValueKeepsTheSelection()
    {
      var field = new NativeStreamComboField<int>(new List<NativeStreamProperty<int>>
      {
        new NativeStreamProperty<int>(480, "480p"),
        new NativeStreamProperty<int>(720, "720p"),
      });

      field.SetSelected(720);
      // 1080 is not among the options, so the call is ignored and 720 stays selected.
      field.SetSelected(1080);

      Assert.Equal("720p", field.Selected.Message);
    }

    [Fact]
    public void SourceDefaultReplacesTheFirstEntryAndKeepsItsSelection()
    {
      var field = new NativeStreamComboField<int>(NativeStreamFileSelectorContext.QualityValues);

      // The default takes the place of the first option, leaving five entries with 720 first and
      // selected.
      field.SetDefaultValue(720, "Default for source (720p)", false);

      Assert.Equal(5, field.Options.Count);
      Assert.Equal(720, field.Options[0].Value);
      Assert.Same(field.Options[0], field.Selected);

      field.SetSelected(1080);
      // With false, the user's 1080 choice survives a new default; passing true below moves the
      // selection to the default.
      field.SetDefaultValue(480, "Default for source (480p)", false);
      Assert.Equal(1080, field.Selected.Value);

      field.SetDefaultValue(480, "Default for source (480p)", true);
      Assert.Equal("Default for source (480p)", field.Selected.Message);
    }

    /// <summary>
    /// The first URL decodes to a content disposition of attachment; filename="clip one.mp4", whose
    /// quoted name is returned. The second has two quoted filenames, so no single name is found and
    /// the URL comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData("https://x.cloudfront.net/a?response-content-disposition=attachment%3B%20filename%3D%22clip%20one.mp4%22", "clip one.mp4")]
    [InlineData("https://x.cloudfront.net/a?filename=%22a.mp4%22&filename=%22b.mp4%22", "https://x.cloudfront.net/a?filename=%22a.mp4%22&filename=%22b.mp4%22")]
    public void ShiftIoFileNameIsTheOnlyQuotedFilename(string url, string expected)
    {
      Assert.Equal(expected, NativeStreamFileSelectorContext.ParseShiftIOFileName(url));
    }

    /// <summary>
    /// Only an https link on the api host enables login; plain http or another subdomain does not.
    /// </summary>
    [Theory]
    [InlineData("https://api.shift.io/login/abc", true)]
    [InlineData("http://api.shift.io/login/abc", false)]
    [InlineData("https://app.shift.io/login/abc", false)]
    public void ShiftIoLoginNeedsAnHttpsApiLink(string link, bool enabled)
    {
      var context = new ShiftioStreamControlContext(new StreamingContext()) { LoginLink = link };

      Assert.Equal(enabled, context.LoginEnabled);
    }

    [Fact]
    public void NdiResolutionSnapsToTheNearestPresetAndSetsTheBitRate()
    {
      var context = new NativeStreamNDISelectorContext();

      // 900 snaps to the 720 preset, and the bit rate follows the new resolution.
      context.SetClosestResolution(900);
      Assert.Equal(720, context.GetResolution());
      Assert.Equal(4500, context.BitRate);

      // Once the user has overridden the bit rate, a later snap from 1440 to 1080 changes the
      // resolution but leaves 4500 in place.
      context.bitRateOverridenByUser = true;
      context.SetClosestResolution(1440);
      Assert.Equal(1080, context.GetResolution());
      Assert.Equal(4500, context.BitRate);
    }

    [Fact]
    public void VanishedNdiSourceStaysSelectedAsInvalid()
    {
      var context = new NativeStreamNDISelectorContext();
      context.UpdateSources(new List<string> { "CAM 1", "CAM 2" });
      Assert.Equal("CAM 1", context.GetSourceName());

      // CAM 1 has disappeared. It stays selected, is marked invalid and is kept as an option
      // beside CAM 2, hence two entries.
      context.UpdateSources(new List<string> { "CAM 2" });

      Assert.True(context.SelectedSourceIsInvalid);
      Assert.Equal("CAM 1", context.SourcesField.Selected.Message);
      Assert.Equal(2, context.SourcesField.Options.Count);
    }

    [Theory]
    [InlineData("30", 30.0)]
    [InlineData("-5", 25.0)]
    public void NdiFrameRateFallsBackToTheSourceRate(string typed, double expected)
    {
      var context = new NativeStreamNDISelectorContext { DefaultFramerate = 25.0 };

      context.Framerate = typed;

      // The setter stores the rate with two decimals, and a negative entry falls back to
      // DefaultFramerate, so "-5" reads back as 25.00.
      Assert.Equal(expected.ToString("F2"), context.Framerate);
    }
  }
}
