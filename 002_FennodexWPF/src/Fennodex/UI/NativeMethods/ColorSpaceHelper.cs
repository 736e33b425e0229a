/*
 * Turns color-space enum values into display labels with switch statements. Any value not listed,
 * including an undefined value cast to the enum, returns "Unknown".
 */
namespace Fennodex.UI.NativeMethods
{
    /*
     * Helper functions to do enum --> string.
     */
    public static partial class ColorSpaceHelper
    {
        public static string GetColorSpacePrimeriesName(ColorSpacePrimaries primaries)
        {
            switch (primaries)
            {
                // Primaries use common short labels; for example, SMPTEST432 becomes P3-D65.
                case ColorSpacePrimaries.BT709:
                    return "Rec.709";
                case ColorSpacePrimaries.BT2020:
                    return "Rec.2020";
                case ColorSpacePrimaries.SMPTEST428:
                    return "CIE-XYZ";
                case ColorSpacePrimaries.SMPTEST431:
                    return "P3-DCI";
                case ColorSpacePrimaries.SMPTEST432:
                    return "P3-D65";
            }

            return "Unknown";
        }

        public static string GetColorSpaceTransferName(ColorSpaceTransfer transfer)
        {
            switch (transfer)
            {
                // The BT709 transfer is labelled as the BT.1886 gamma 2.4 curve rather than by its
                // enum name.
                case ColorSpaceTransfer.BT709:
                    return "Gamma 2.4 (BT. 1886)";
                case ColorSpaceTransfer.GAMMA22:
                    return "Gamma 2.2";
                case ColorSpaceTransfer.GAMMA26:
                    return "Gamma 2.6";
                case ColorSpaceTransfer.IEC61966_2_1:
                    return "sRGB";
                case ColorSpaceTransfer.SMPTEST2084:
                    // The trailing asterisk on the ST.2084 and HLG labels is part of the returned
                    // text.
                    return "ST.2084 (PQ)*";
                case ColorSpaceTransfer.ARIB_STD_B67:
                    return "HLG*";
            }

            return "Unknown";
        }
    }
}
