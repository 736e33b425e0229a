/*
 * Holds generic dropdown models for stream settings and static helpers that turn stream parameters
 * into bitrates and display labels. NativeStreamProperty pairs a value with the label shown for it
 * and an optional payload; its ToString returns the label, so bound lists display it.
 * NativeStreamComboField keeps an observable list of these properties and the current selection.
 * It raises PropertyChanged for binding, and raises SelectedChanged with the raw value when the
 * selection moves to a different non-null entry. Its insert helpers add an entry only when it is
 * absent, and SetDefaultValue treats index 0 as a slot that is replaced with the source's own
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Fennodex.UI.NativeMethods;
using NativeStreamPixelFormat = Fennodex.UI.NativeMethods.LiveRoomInterface.NativeStreamPixelFormat;

namespace Fennodex.WPF.LiveRoom
{
    public class NativeStreamProperty<T>
    {
        public T Value;
        public string Message;
        /// <summary>
        /// Untyped payload that GetExtraParams reads back; it is null when the constructor gets no
        /// third argument.
        /// </summary>
        public object Params;

        public NativeStreamProperty(T value, string message, object extraParams = null)
        {
            Value = value;
            Message = message;
            Params = extraParams;
        }

        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// Returns Params only when it is a TP. A null Params or a payload of another type gives
        /// default(TP), which is null for reference types and zero or false for value types, rather
        /// than an exception.
        /// </summary>
        public TP GetExtraParams<TP>()
        {
            return Params is TP o ? o : default(TP);
        }
    }

    public class NativeStreamComboField<T> : INotifyPropertyChanged
    {
        private ObservableCollection<NativeStreamProperty<T>> options;
        private NativeStreamProperty<T> selected;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<T> SelectedChanged;

        public NativeStreamComboField()
        {
            Options = new ObservableCollection<NativeStreamProperty<T>>();
            Selected = null;
        }

        /// <summary>
        /// The first item becomes the selection, so an empty sequence makes First throw
        /// InvalidOperationException. No handler can be attached during construction, so this
        /// initial SelectedChanged reaches no listener.
        /// </summary>
        public NativeStreamComboField(IEnumerable<NativeStreamProperty<T>> options)
        {
            Options = new ObservableCollection<NativeStreamProperty<T>>(options);
            Selected = options.First();
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public ObservableCollection<NativeStreamProperty<T>> Options
        {
            set
            {
                options = value;
                OnPropertyChanged("Options");
            }
            get => options;
        }

        /// <summary>
        ///     The selected item.
        /// </summary>
        public NativeStreamProperty<T> Selected
        {
            set
            {
                // Uses reference comparison, because NativeStreamProperty does not override
                // equality. Assigning the same entry again still raises PropertyChanged but not
                // SelectedChanged. Clearing the selection to null raises only PropertyChanged.
                var changed = selected != value;
                selected = value;
                OnPropertyChanged("Selected");
                if (changed && selected != null)
                {
                    SelectedChanged?.Invoke(this, selected.Value);
                }
            }
            get => selected;
        }

        /// <summary>
        ///     Gets the dropdown message based on the value.
        /// </summary>
        /// <param name="value">The property value.</param>
        /// <returns>The message for the value.</returns>
        public string GetValueMessage(T value)
        {
            // LastOrDefault means that when several entries share a value, the label of the last
            // one wins. When nothing matches, the result is null.
            return Options.LastOrDefault(opt => opt.Value.Equals(value))?.Message;
        }

        public bool ValueExists(T value)
        {
            // Matches with T.Equals, so a reference type that does not override Equals is matched
            // by identity.
            return options.Any(opt => opt.Value.Equals(value));
        }

        public bool ValueWithMessageExists(string message)
        {
            // string.Equals here is an exact, case-sensitive ordinal comparison.
            return options.Any(opt => opt.Message.Equals(message));
        }

        /// <summary>
        ///     Sets the value as the new selection.
        /// </summary>
        /// <param name="value">The field value to set.</param>
        public void SetSelected(T value)
        {
            // Unlike GetValueMessage, the first matching entry wins. If no value matches, the
            // current selection is left unchanged.
            foreach (var opt in options)
            {
                if (opt.Value.Equals(value))
                {
                    Selected = opt;
                    break;
                }
            }
        }

        /// <summary>
        ///     Sets the dropdown as the new selection based on its message value.
        /// </summary>
        /// <param name="message">The message to be set.</param>
        public void SetSelectedByMessage(string message)
        {
            // Stops at the first entry with an identical label and leaves the selection alone when
            // none matches.
            foreach (var opt in options)
            {
                if (opt.Message.Equals(message))
                {
                    Selected = opt;
                    break;
                }
            }
        }

        /// <summary>
        ///     Inserts a value into the dropdown. This automatically generates the dropdown property from passed paramters.
        /// </summary>
        /// <param name="indexAt">The index at which the new value will be inserted; typically used to get all quality settings into ascending order.</param>
        /// <param name="value">The field value.</param>
        /// <param name="message">The message to be displayed.</param>
        public void InsertValueIfMissing(int indexAt, T value, string message)
        {
            // Example: with options [a, b, c], InsertValueIfMissing(2, v, "x") gives [a, b, x, c]
            // when v is not present. An indexAt greater than Count throws, but only when an insert
            // actually happens.
            if (!ValueExists(value))
            {
                Options.Insert(indexAt, new NativeStreamProperty<T>(value, message));
            }
        }

        public void InsertValueIfMessageMissing(int indexAt, T value, string message)
        {
            // Null or empty labels are never inserted. Duplicates are judged by label, so an
            // existing value can be added again under a different label.
            if (!string.IsNullOrEmpty(message) && !ValueWithMessageExists(message))
            {
                Options.Insert(indexAt, new NativeStreamProperty<T>(value, message));
            }
        }

        /// <summary>
        ///     Replaces the first option, the "Default for source" entry, with the source's value and label.
        /// </summary>
        /// <param name="value">The source's value.</param>
        /// <param name="message">The label shown for it.</param>
        /// <param name="setSelected">Whether the entry becomes the selection; it also stays selected if it was.</param>
        public void SetDefaultValue(T value, string message, bool setSelected)
        {
            // Requires at least one option, because an empty list throws here. The selection check
            // must happen before the replacement. The new entry is a different object, so
            // afterwards Selected would still point at the detached old entry.
            var wasSelected = Selected == Options[0];
            Options[0] = new NativeStreamProperty<T>(value, message);
            if (setSelected || wasSelected)
            {
                // The fresh object always differs by reference, so SelectedChanged fires with the
                // new value even if it equals the previous one.
                Selected = Options[0];
            }
        }

        /// <summary>
        ///     Checks if the dropdown has already been set.
        /// </summary>
        /// <returns>True if the dropdown has a selection, false otherwise.</returns>
        public bool HasSelection()
        {
            return Selected != null;
        }

        /// <summary>
        /// Returns defaultValue only when nothing is selected. A selected entry's own Value is
        /// returned even if that value is null or default.
        /// </summary>
        public T ValueOr(T defaultValue)
        {
            return HasSelection() ? Selected.Value : defaultValue;
        }
    }

    public class NativeStreamSelectorUtils
    {
        /// <summary>
        /// GetBitRateForQuality does not clamp to these bounds. Its results run from 1000 (height
        /// 480 or less, 8-bit 4:2:0) up to 9000 × 4 = 36000 (above 1080 at 10-bit 4:4:4), which
        /// match MinBitRate and MaxBitRate.
        /// </summary>
        public static int MaxBitRate => 36000;

        public static int MinBitRate => 1000;

        /// <summary>
        /// Each threshold is an inclusive upper bound. For example, 720 gives 3000, 721 gives 5000,
        /// 1080 gives 5000 and 1440 gives 9000. Zero or negative heights fall into the 1000 tier.
        /// </summary>
        public static int GetBitRateForQuality(int height)
        {
            if (height <= 480)
            {
                return 1000;
            }

            if (height <= 720)
            {
                return 3000;
            }

            if (height <= 1080)
            {
                return 5000;
            }

            return 9000;
        }

        /// <summary>
        /// Scales the height tier by the pixel format. For example, 1080 at YUV422P8 gives 5000 ×
        /// 1.5 = 7500, and 720 at YUV422P10 gives 3000 × 3 = 9000. YUV420P8 and any format not
        /// listed keep the base value.
        /// </summary>
        public static int GetBitRateForQuality(int height, NativeStreamPixelFormat format)
        {
            var bitrate = GetBitRateForQuality(height);
            switch (format)
            {
                case NativeStreamPixelFormat.YUV422P8:
                    // The int cast truncates, but every base tier is even, so 1.5 times it is
                    // always a whole number (1500, 4500, 7500, 13500).
                    bitrate = (int)(bitrate * 1.5);
                    break;
                case NativeStreamPixelFormat.YUV444P8:
                    bitrate *= 2;
                    break;
                case NativeStreamPixelFormat.YUV420P10:
                    bitrate *= 2;
                    break;
                case NativeStreamPixelFormat.YUV422P10:
                    bitrate *= 3;
                    break;
                case NativeStreamPixelFormat.YUV444P10:
                    bitrate *= 4;
                    break;
            }

            return bitrate;
        }

        /// <summary>
        /// Only the six listed formats have labels. Any other value throws instead of returning a
        /// fallback string.
        /// </summary>
        public static string GetPixelFormatName(NativeStreamPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case NativeStreamPixelFormat.YUV420P8:
                    return "8-bit 4:2:0";
                case NativeStreamPixelFormat.YUV422P8:
                    return "8-bit 4:2:2";
                case NativeStreamPixelFormat.YUV444P8:
                    return "8-bit 4:4:4";
                case NativeStreamPixelFormat.YUV420P10:
                    return "10-bit 4:2:0";
                case NativeStreamPixelFormat.YUV422P10:
                    return "10-bit 4:2:2";
                case NativeStreamPixelFormat.YUV444P10:
                    return "10-bit 4:4:4";
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null);
            }
        }

        /// <summary>
        /// Handles just BT709 and BT2020; any other member throws ArgumentOutOfRangeException.
        /// </summary>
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

        public static string GetColorSpaceName(ColorSpaceMatrix videoMatrix)
        {
            switch (videoMatrix)
            {
                case ColorSpaceMatrix.RGB:
                    return "RGB";
                case ColorSpaceMatrix.BT709:
                    return "BT. 709";
                case ColorSpaceMatrix.UNSPECIFIED:
                    return "UNSPECIFIED";
                case ColorSpaceMatrix.FCC:
                    return "FCC";
                case ColorSpaceMatrix.BT470BG:
                    return "BT. 470BG";
                case ColorSpaceMatrix.SMPTE170M:
                    return "SMPTE170M";
                case ColorSpaceMatrix.SMPTE240M:
                    return "SMPTE240M";
                case ColorSpaceMatrix.YCOCG:
                    return "YCOCG";
                // Both BT. 2020 matrices share one label, so the returned name cannot tell them
                // apart.
                case ColorSpaceMatrix.BT2020_NCL:
                    return "BT. 2020";
                case ColorSpaceMatrix.BT2020_CL:
                    return "BT. 2020";
                case ColorSpaceMatrix.CDNCLS:
                    return "CDNCLS";
                case ColorSpaceMatrix.CDCLS:
                    return "CDCLS";
                case ColorSpaceMatrix.BT2100_ICTCP:
                    return "BT. 2100 ICTCP";
                default:
                    throw new ArgumentOutOfRangeException(nameof(videoMatrix), videoMatrix, null);
            }
        }
    }
}
