/*
 * Groups a video's four color code points (primaries, transfer, matrix and range) in one struct,
 * and maps transfer characteristics to display labels.
 */
using System;

namespace Fennodex.UI.NativeMethods
{
    public struct VideoColorCodePoints
    {
        public ColorSpacePrimaries Primaries { get; set; }

        public TransferCharacteristics Transfer { get; set; }

        public ColorSpaceMatrix Matrix { get; set; }

        public ColorSpaceRange Range { get; set; }
    }

    public static partial class ColorSpaceHelper
    {
        /// <summary>
        /// IEC 61966-2-4, both BT.2020 variants and any unlisted value break out of the switch and
        /// share the Unknown label. BT709 is labeled by its BT.1886 display curve.
        /// </summary>
        public static string GetColorSpaceTransferName(TransferCharacteristics transfer)
        {
            switch (transfer)
            {
                case TransferCharacteristics.BT709: return "BT. 1886 (Gamma 2.4)";
                case TransferCharacteristics.GAMMA22: return "Gamma 2.2";
                case TransferCharacteristics.IEC61966_2_1: return "sRGB (Gamma 2.2)";
                case TransferCharacteristics.IEC61966_2_4: break;
                case TransferCharacteristics.SMPTEST2084: return "ST.2084 (PQ)*";
                case TransferCharacteristics.ARIB_STD_B67: return "HLG*";
                case TransferCharacteristics.GAMMA26: return "Gamma 2.6";
                case TransferCharacteristics.BT2020_10: break;
                case TransferCharacteristics.BT2020_12: break;
            }

            return "Unknown";
        }
    }
}
