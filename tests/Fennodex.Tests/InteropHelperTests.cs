/*
 * Checks that color space enum values map to display names, with "Unknown" for unspecified values.
 * Also checks that text survives conversion to a native UTF-8 buffer and back.
 */
using System;
using System.Runtime.InteropServices;
using Fennodex.UI.NativeMethods;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// The managed helpers of the interop layer, on memory the tests allocate.
  /// </summary>
  public class InteropHelperTests
  {
    [Fact]
    public void ColorSpaceNamesFallBackToUnknown()
    {
      Assert.Equal("P3-D65", ColorSpaceHelper.GetColorSpacePrimeriesName(ColorSpacePrimaries.SMPTEST432));
      Assert.Equal("Unknown", ColorSpaceHelper.GetColorSpacePrimeriesName(ColorSpacePrimaries.UNSPECIFIED));
      Assert.Equal("ST.2084 (PQ)*", ColorSpaceHelper.GetColorSpaceTransferName(ColorSpaceTransfer.SMPTEST2084));
      Assert.Equal("Unknown", ColorSpaceHelper.GetColorSpaceTransferName(ColorSpaceTransfer.UNSPECIFIED));
    }

    [Theory]
    [InlineData("Salle é 会议", "Salle é 会议")]
    [InlineData(null, "")]
    public void Utf8StringSurvivesTheRoundTripAndNullBecomesEmpty(string text, string expected)
    {
      IntPtr native = MarshallingHelper.NativeUtf8FromString(text);
      try
      {
        // "é" and the CJK characters take more than one byte each in UTF-8, so an equal result
        // shows the multi-byte sequences were read back whole.
        Assert.Equal(expected, MarshallingHelper.StringFromNativeUtf8(native));
      }
      finally
      {
        // Freed in finally so the native buffer is released even when the assertion fails.
        Marshal.FreeHGlobal(native);
      }
    }
  }
}
