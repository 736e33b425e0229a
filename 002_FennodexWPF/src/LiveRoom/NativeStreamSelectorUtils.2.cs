/*
 * Static helpers for the stream settings: bit-rate bounds, a recommended bit rate derived from
 * frame height and scaled by pixel format, and display labels for pixel formats and colour spaces.
 * Each label lookup throws ArgumentOutOfRangeException for a value it does not list.
 */
using System;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    public class NativeStreamSelectorUtils
    {


        /// <summary>
        /// Bounds are in the thousands-scaled units used by DeviceBitRate. 36000 equals the largest
        /// value the format-aware overload returns: 9000 × 4.
        /// </summary>
        public static int MaxBitRate => 36_000;
        public static int MinBitRate => 1_000;



        /// <summary>
        /// Gets the recommended bit rate for the given height.
        /// </summary>
        public static int GetBitRateForQuality(int height)
        {
            // Tiers use strict comparisons: up to 480 gives 1000, 481–720 gives 3000, 721–1080
            // gives 5000, and anything larger gives 9000. So exactly 1080 yields 5000, not 9000.
            if (height > 480)
            {
                if (height > 720)
                {
                    if (height > 1080)
                    {
                        return 9000;
                    }

                    return 5000;
                }

                return 3000;
            }

            return 1000;
        }

        public static int GetBitRateForQuality(int height, StreamPixelFormat format)
        {
            // The height tier is scaled by a per-format factor. For example, height 720 with
            // YUV422P8 gives 3000 × 1.5 = 4500, and with YUV444P10 gives 12000. The cast truncates
            // any fraction. Unlisted formats keep the base rate.
            var baseBitRate = GetBitRateForQuality(height);
            switch (format)
            {
                case StreamPixelFormat.YUV422P8:
                    return (int)(baseBitRate * 1.5);
                case StreamPixelFormat.YUV444P8:
                case StreamPixelFormat.YUV420P10:
                    return baseBitRate * 2;
                case StreamPixelFormat.YUV422P10:
                    return baseBitRate * 3;
                case StreamPixelFormat.YUV444P10:
                    return baseBitRate * 4;
                case StreamPixelFormat.YUV420P8:
                default:
                    return baseBitRate;
            }
        }

        public static string GetPixelFormatName(StreamPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case StreamPixelFormat.YUV420P8:
                    return "8-bit 4:2:0";
                case StreamPixelFormat.YUV422P8:
                    return "8-bit 4:2:2";
                case StreamPixelFormat.YUV444P8:
                    return "8-bit 4:4:4";
                case StreamPixelFormat.YUV420P10:
                    return "10-bit 4:2:0";
                case StreamPixelFormat.YUV422P10:
                    return "10-bit 4:2:2";
                case StreamPixelFormat.YUV444P10:
                    return "10-bit 4:4:4";
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null);
            }
        }

        public static string GetColorSpaceName(LegacyColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case LegacyColorSpace.BT709:
                    return "BT. 709";
                case LegacyColorSpace.BT2020:
                    return "BT. 2020";
                default:
                    throw new ArgumentOutOfRangeException(nameof(colorSpace), colorSpace, null);
            }
        }
        public static string GetColorSpaceName(ColorMatrixCoefficients videoMatrix)
        {
            switch (videoMatrix)
            {
                // Both BT2020 variants below share the label "BT. 2020", so labels do not uniquely
                // identify a coefficient set.
                case ColorMatrixCoefficients.RGB:
                    return "RGB";
                case ColorMatrixCoefficients.BT709:
                    return "BT. 709";
                case ColorMatrixCoefficients.UNSPECIFIED:
                    return "UNSPECIFIED";
                case ColorMatrixCoefficients.FCC:
                    return "FCC";
                case ColorMatrixCoefficients.BT470BG:
                    return "BT. 470BG";
                case ColorMatrixCoefficients.SMPTE170M:
                    return "SMPTE170M";
                case ColorMatrixCoefficients.SMPTE240M:
                    return "SMPTE240M";
                case ColorMatrixCoefficients.YCOCG:
                    return "YCOCG";
                case ColorMatrixCoefficients.BT2020_NCL:
                    return "BT. 2020";
                case ColorMatrixCoefficients.BT2020_CL:
                    return "BT. 2020";
                case ColorMatrixCoefficients.CDNCLS:
                    return "CDNCLS";
                case ColorMatrixCoefficients.CDCLS:
                    return "CDCLS";
                case ColorMatrixCoefficients.BT2100_ICTCP:
                    return "BT. 2100 ICTCP";
                default:
                    throw new ArgumentOutOfRangeException(nameof(videoMatrix), videoMatrix, null);
            }
        }
    }
}
