/*
 * Keeps a live stream's color space in three linked combo-box models: a preset list, plus
 * primaries and transfer-function lists that describe a custom choice. The constructor builds the
 * three fields from static option lists and routes each field's change event into the single
 * SelectedChanged event. SetSelected maps incoming code points onto a preset that has the same
 * primaries and transfer, or else onto Custom plus the two detail fields. GetSelection turns the
 * UI state back into code points. HasSelection reports whether GetSelection would give a real
 * choice instead of its unspecified fallback.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    public class ColorSpaceSelectorContext : BaseDataContext
    {
        // These are the possible predefined color space options you can pick in the UI.
        private static readonly List<NativeStreamProperty<PredefinedColorSpace>> predefinedColorSpacesInput = new List<NativeStreamProperty<PredefinedColorSpace>>() {
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec709_BT1886, "Rec. 709 / BT.1886 (Gamma 2.4)"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.DCI_P3_Gamma2_6, "DCI-P3 / Gamma 2.6"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.P3_D65_Gamma2_6, "P3-D65 / Gamma 2.6"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.P3_D65_ST2084, "P3-D65 / ST.2084 (PQ)*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_BT1886, "Rec. 2020 / BT.1886 (Gamma 2.4)"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_ST2084, "Rec. 2020 / ST.2084 (PQ)*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_HLG, "Rec. 2020 / HLG*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Custom, "Custom")
        };
        /// <summary>
        /// Options for the custom primaries picker; its first entry, Rec. 709, becomes the default
        /// in the constructor.
        /// </summary>
        private static readonly List<NativeStreamProperty<ColorSpacePrimaries>> predefinedPrimaries = new List<NativeStreamProperty<ColorSpacePrimaries>>() {
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.BT709, "Rec. 709"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST431, "DCI-P3"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST432, "P3-D65"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.BT2020, "Rec. 2020"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST428, "CIE XYZ")
        };
        /// <summary>
        /// Transfer-function options for the custom picker; the first, Gamma 2.2, is the
        /// constructor's default. All three option lists are static, so every instance shares them.
        /// </summary>
        private static readonly List<NativeStreamProperty<TransferCharacteristics>> predefinedTransferFunctions = new List<NativeStreamProperty<TransferCharacteristics>>() {
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.GAMMA22, "Gamma 2.2"),
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.IEC61966_2_1, "sRGB (Gamma 2.2)"),
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.BT709, "BT. 1886 (Gamma 2.4)"),
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.GAMMA26, "Gamma 2.6"),
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.SMPTEST2084, "ST.2084 (PQ)*"),
            new NativeStreamProperty<TransferCharacteristics>(TransferCharacteristics.ARIB_STD_B67, "HLG*")
        };
        /// <summary>
        /// Called when user changes their color selection
        /// </summary>
        public event EventHandler SelectedChanged;
        /// <summary>
        /// Shared handler for the three fields' change events. It drops the field-specific argument
        /// and raises SelectedChanged with the original sender and null event data, so listeners
        /// have to read the current state through GetSelection rather than from the event.
        /// </summary>
        private void OnPrimitiveChange<T>(Object sender, T e)
        {
            SelectedChanged?.Invoke(sender, null);
        }

        public NativeStreamComboField<PredefinedColorSpace> PredefinedColorSpaceField { get; set; }
        public NativeStreamComboField<ColorSpacePrimaries> PrimariesField { get; set; }
        public NativeStreamComboField<TransferCharacteristics> TransferFunctionField { get; set; }

        public ColorSpaceSelectorContext(PredefinedColorSpace initialSelection = PredefinedColorSpace.Rec709_BT1886)
        {
            PredefinedColorSpaceField = new NativeStreamComboField<PredefinedColorSpace>(predefinedColorSpacesInput);
            // The handler is attached before the initial selection, but no outside code can have
            // subscribed to SelectedChanged yet, so this first selection notifies nobody.
            PredefinedColorSpaceField.SelectedChanged += OnPrimitiveChange;
            PredefinedColorSpaceField.SetSelected(initialSelection);
            PrimariesField = new NativeStreamComboField<ColorSpacePrimaries>(predefinedPrimaries);
            PrimariesField.SelectedChanged += OnPrimitiveChange;
            // Primaries and transfer start at the first option of each list, so switching to
            // Custom has a complete pair even before SetSelected supplies one.
            PrimariesField.Selected = PrimariesField.Options[0];
            TransferFunctionField = new NativeStreamComboField<TransferCharacteristics>(predefinedTransferFunctions);
            TransferFunctionField.SelectedChanged += OnPrimitiveChange;
            TransferFunctionField.Selected = TransferFunctionField.Options[0];

        }
        /// <summary>
        /// Per-instance cache, filled on first use by GetPrimitivesForPredefinedColorSpace; it
        /// stays null until SetSelected first needs it.
        /// </summary>
        private Dictionary<PredefinedColorSpace, VideoColorCodePoints> cachedPredefinedPrimitives = null;
        private Dictionary<PredefinedColorSpace, VideoColorCodePoints> GetPrimitivesForPredefinedColorSpace()
        {
            if (cachedPredefinedPrimitives == null)
            {
                // Walks every PredefinedColorSpace value, Custom included, and asks the native
                // layer once per value for its code points. Later calls return the same dictionary
                // without calling native code again.
                var values = Enum.GetValues(typeof(PredefinedColorSpace));
                cachedPredefinedPrimitives = new Dictionary<PredefinedColorSpace, VideoColorCodePoints>();
                foreach (PredefinedColorSpace value in values)
                {
                    var primitive = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(value);
                    cachedPredefinedPrimitives.Add(value, primitive);
                }
            }
            return cachedPredefinedPrimitives;
        }
        /// <summary>
        /// Update our UI selection based on LiveStream format
        /// </summary>
        /// <param name="colorSpace"></param>
        public void SetSelected(VideoColorCodePoints colorSpace)
        {
            var predefinedColorSpaces = GetPrimitivesForPredefinedColorSpace();
            // Find the matching colorspace (if any)
            PredefinedColorSpace? selected = null;
            // Only primaries and transfer are compared, so code points that differ only in range
            // or matrix still map to a preset. The loop stops at the first matching entry.
            foreach (var kvp in predefinedColorSpaces)
            {
                if (kvp.Value.Primaries == colorSpace.Primaries && kvp.Value.Transfer == colorSpace.Transfer)
                {
                    selected = kvp.Key;
                    break;
                }
            }
            if (selected != null)
            {
                PredefinedColorSpaceField.SetSelected(selected.Value);
            } else
            {
                // No preset matched, so Custom is shown and the incoming primaries and transfer
                // are copied into the detail fields to reflect the stream. When a preset does
                // match, the detail fields keep their previous values.
                PredefinedColorSpaceField.SetSelected(PredefinedColorSpace.Custom);
                PrimariesField.SetSelected(colorSpace.Primaries);
                TransferFunctionField.SetSelected(colorSpace.Transfer);
            }
        }
        /// <summary>
        /// Return the current color space primitives, based on our UI selection
        /// </summary>
        /// <returns></returns>
        public VideoColorCodePoints GetSelection()
        {
            if (PredefinedColorSpaceField.Selected != null)
            {
                if (PredefinedColorSpaceField.Selected.Value != PredefinedColorSpace.Custom)
                {
                    // On the preset path the code points come straight from the native layer, not
                    // from the cache, so range and matrix are whatever the native mapping returns.
                    return LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpaceField.Selected.Value);
                } else if (PrimariesField.Selected != null && TransferFunctionField.Selected != null)
                {
                    // On the custom path, range is fixed to FULL and the matrix is derived from
                    // the chosen primaries. For example, Rec. 2020 primaries with ST.2084 transfer
                    // give Primaries BT2020, Transfer SMPTEST2084, Range FULL, and the matrix that
                    // the native call reports for BT2020.
                    return new VideoColorCodePoints()
                    {
                        Primaries = PrimariesField.Selected.Value,
                        Range = VideoRange.FULL,
                        Transfer = TransferFunctionField.Selected.Value,
                        Matrix = LiveRoomInterface.LiveRoom_ColorSpaceGetYUVMatrixForPrimaries(PrimariesField.Selected.Value)
                    };
                }
            }
            // Fallback when no preset is chosen, or when Custom is chosen without both detail
            // fields set. Every member is UNSPECIFIED except Range, which stays FULL.
            return new VideoColorCodePoints()
            {
                Primaries = ColorSpacePrimaries.UNSPECIFIED,
                Range = VideoRange.FULL,
                Transfer = TransferCharacteristics.UNSPECIFIED,
                Matrix = ColorMatrixCoefficients.UNSPECIFIED
            };
        }

        public bool HasSelection()
        {
            // Mirrors the branches of GetSelection: this is true exactly when GetSelection would
            // return a preset's or custom code points rather than the unspecified fallback.
            return PredefinedColorSpaceField.Selected != null &&
                (PredefinedColorSpaceField.Selected.Value != PredefinedColorSpace.Custom ||
                (PredefinedColorSpaceField.Selected.Value == PredefinedColorSpace.Custom &&PrimariesField.Selected != null && TransferFunctionField.Selected != null));
        }

    }
}
