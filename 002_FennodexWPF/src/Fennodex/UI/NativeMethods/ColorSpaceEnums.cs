namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Colour primaries. The values are the ColourPrimaries code points of ITU-T H.273 and cross
    /// to native code as integers, so a member must not be renumbered.
    /// </summary>
    public enum ColorSpacePrimaries
    {
        BT709 = 1,
        UNSPECIFIED = 2,
        BT2020 = 9,
        SMPTEST428 = 10,
        SMPTEST431 = 11,
        SMPTEST432 = 12
    }

    /// <summary>
    /// Transfer characteristics, as ITU-T H.273 TransferCharacteristics code points. H.273 has no
    /// plain gamma 2.6 entry; GAMMA26 takes 17, the SMPTE ST 428-1 curve, which is a 2.6 power
    /// law.
    /// </summary>
    public enum ColorSpaceTransfer
    {
        BT709 = 1,
        UNSPECIFIED = 2,
        GAMMA22 = 4,
        IEC61966_2_1 = 13,
        SMPTEST2084 = 16,
        GAMMA26 = 17,
        ARIB_STD_B67 = 18
    }

    /// <summary>
    /// The transfer field of VideoColorCodePoints. Same code points as ColorSpaceTransfer, with
    /// three more H.273 entries.
    /// </summary>
    public enum TransferCharacteristics
    {
        BT709 = 1,
        GAMMA22 = 4,
        IEC61966_2_4 = 11,
        IEC61966_2_1 = 13,
        BT2020_10 = 14,
        BT2020_12 = 15,
        SMPTEST2084 = 16,
        GAMMA26 = 17,
        ARIB_STD_B67 = 18
    }

    /// <summary>
    /// YUV to RGB matrix, as ITU-T H.273 MatrixCoefficients code points.
    /// </summary>
    public enum ColorSpaceMatrix
    {
        RGB = 0,
        BT709 = 1,
        UNSPECIFIED = 2,
        FCC = 4,
        BT470BG = 5,
        SMPTE170M = 6,
        SMPTE240M = 7,
        YCOCG = 8,
        BT2020_NCL = 9,
        BT2020_CL = 10,
        CDNCLS = 12,
        CDCLS = 13,
        BT2100_ICTCP = 14
    }

    /// <summary>
    /// Sample range, valued as the H.273 VideoFullRangeFlag: 0 limited, 1 full.
    /// </summary>
    public enum ColorSpaceRange
    {
        LIMITED = 0,
        FULL = 1
    }

    /// <summary>
    /// Presets for LiveRoom_ColorSpaceGetFromPredefinedColorSpace. Every member needs its own
    /// value: the selector contexts key a dictionary on each value Enum.GetValues returns.
    /// </summary>
    public enum PredefinedColorSpace
    {
        Rec709_Gamma2_4,
        DCI_P3_Gamma2_6,
        D65_P3_Gamma2_6,
        Rec2020_Gamma2_4,
        Rec2020_HLG,
        D65_P3_ST2084,
        Rec2020_ST2084,
        Custom
    }

    /// <summary>
    /// Colour space of the file capture calls (LiveRoom_StartNativeStreamFileCapture,
    /// LiveRoom_NativeStreamFileGetMetadata).
    /// </summary>
    public enum LegacyColorSpace
    {
        BT709,
        BT2020
    }
}
