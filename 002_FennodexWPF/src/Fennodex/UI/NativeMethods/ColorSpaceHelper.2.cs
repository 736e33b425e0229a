using System;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Groups the four colour code points of a video stream. As a struct, assigning or passing it
    /// copies all four values.
    /// </summary>
    public struct VideoColorCodePoints
    {
        public ColorSpacePrimaries Primaries { get; set; }

        public TransferCharacteristics Transfer { get; set; }

        public ColorMatrixCoefficients Matrix { get; set; }

        public VideoRange Range { get; set; }
    }

    public static class ColorSpaceHelper
    {
        /// <summary>
        /// Maps primaries to a display name. Any value without a case here, including values added
        /// to the enum later, yields "Unknown".
        /// </summary>
        public static string GetColorSpacePrimeriesName(ColorSpacePrimaries primaries)
        {
            switch (primaries)
            {
                case ColorSpacePrimaries.BT2020: return "Rec. 2020";
                case ColorSpacePrimaries.BT709: return "Rec. 709";
                case ColorSpacePrimaries.SMPTEST431: return "DCI-P3";
                case ColorSpacePrimaries.SMPTEST432: return "P3-D65";
                case ColorSpacePrimaries.SMPTEST428: return "CIE XYZ";
            }

            return "Unknown";
        }

        public static string GetColorSpaceTransferName(TransferCharacteristics transfer)
        {
            switch (transfer)
            {
                case TransferCharacteristics.BT709: return "BT. 1886 (Gamma 2.4)";
                case TransferCharacteristics.GAMMA22: return "Gamma 2.2";
                case TransferCharacteristics.IEC61966_2_1: return "sRGB (Gamma 2.2)";
                // These three cases break out of the switch, so they also return "Unknown". Give
                // one a return to show a name for it.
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
