using System.Windows.Controls;


namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Wrapper around ColorSpacePrimitives C struct.
    /// </summary>
    public struct ColorSpacePrimitives
    {
        /// <summary>
        /// Describes the YUV to RGB matrix
        /// </summary>
        public ColorSpaceMatrix Matrix { get; set; }

        /// <summary>
        /// Only Primaries and Transfer have name mappings in ColorSpaceHelper; Range and Matrix are
        /// carried along without a display label.
        /// </summary>
        public ColorSpaceRange Range { get; set; }

        /// <summary>
        /// Describes the CIE 1931 color primaries used
        /// </summary>
        public ColorSpacePrimaries Primaries { get; set; }

        /// <summary>
        /// Describes the OETF transfer characteristic and EOTF gamma characteristics
        /// </summary>
        public ColorSpaceTransfer Transfer { get; set; }
    }
}
