/*
 * Provides view models for WPF combo boxes: each option pairs a value with a display message, and
 * the combo field keeps an observable list of options and the selected option. Changing Selected
 * raises PropertyChanged, and raises SelectedChanged with the option's value when the selection
 * moves to a different non-null option. Selection by value or message uses Equals and takes the
 * first match, while looking up a message by value takes the last match. The insert helpers skip a
 * value or message that is already present.
 */
using Fennodex.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Encapsulates a value T with a human readable message
    /// </summary>
    public class NativeStreamProperty<T>
    {
        public T Value;
        public String Message;
        public object Params;
        
        public NativeStreamProperty(T value, String message, object extraParams = null)
        {
            this.Value = value;
            this.Message = message;
            this.Params = extraParams;
        }

        /// <summary>
        /// Combo boxes without a display template show an item through ToString, so the message is
        /// what the user sees.
        /// </summary>
        override public String ToString()
        {
            return Message;
        }

        /// <summary>
        /// Returns Params cast to TP when it is of that type; a null Params or a different type
        /// gives default(TP), such as null for a class or 0 for int.
        /// </summary>
        public TP GetExtraParams<TP>()
        {
            if (this.Params is TP)
            {
                return (TP)Params;
            }

            return default(TP);
        }
    }

    /// <summary>
    /// ViewModel for a combo box with selectable options of value T and a two way Selected which can be null when not yet bound.
    /// </summary>
    public class NativeStreamComboField<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<T> SelectedChanged;

        // ViewModel
        private ObservableCollection<NativeStreamProperty<T>> options;
        private NativeStreamProperty<T> selected;

        public NativeStreamComboField()
        {
            Options = new ObservableCollection<NativeStreamProperty<T>>();
            // Starts with no selection; assigning null raises only PropertyChanged, never
            // SelectedChanged.
            Selected = null;
        }

        public NativeStreamComboField(IEnumerable<NativeStreamProperty<T>> options)
        {
            Options = new ObservableCollection<NativeStreamProperty<T>>(options);
            // Selects the first option so the field starts with a selection; an empty sequence
            // makes First throw InvalidOperationException.
            Selected = options.First();
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // For data binding internal use only, get access to the underlying collection directly in C# code.
        // This cannot be readonly since it is bound, but it should be treated as such, use methods such as
        // `ValueExists, SetSelected, InsertValueIfMissing` to manipulate the collection of values.
        public ObservableCollection<NativeStreamProperty<T>> Options
        {
            get { return this.options;  }
            set
            {
                this.options = value;
                OnPropertyChanged("Options");
            }
        }
        
        public NativeStreamProperty<T> Selected
        {
            get { return this.selected; }
            set
            {
                // This compares references, so assigning an option that is a distinct instance
                // counts as a change even if its value and message match.
                var triggersValueChange = this.selected != value;
                this.selected = value;
                OnPropertyChanged("Selected");

                // Clearing the selection notifies bindings but not SelectedChanged listeners, so
                // those listeners always receive a value from an option.
                if (triggersValueChange && this.selected != null)
                {
                    SelectedChanged?.Invoke(this, this.selected.Value);
                }
            }
        }

        public String GetValueMessage(T value)
        {
            // When several options share a value, the message of the last one is returned; null is
            // returned when none matches.
            return Options.Where(opt => opt.Value.Equals(value)).LastOrDefault()?.Message;
        }

        public bool ValueExists(T value)
        {
            return options.Any(opt => opt.Value.Equals(value));
        }

        public bool ValueWithMessageExists(String message)
        {
            return options.Any(opt => opt.Message.Equals(message));
        }
        /// <summary>
        /// Picks the first option whose value equals the argument; if none matches, the current
        /// selection is kept.
        /// </summary>
        public void SetSelected(T value)
        {
            foreach (var e in options)
            {
                if (e.Value.Equals(value))
                {
                    Selected = e;
                    break;
                }
            }
        }

        public void SetSelectedByMessage(String message)
        {
            foreach (var e in options)
            {
                if (e.Message.Equals(message))
                {
                    Selected = e;
                    break;
                }
            }
        }

        /// <summary>
        /// The duplicate check is by value only, so an existing value keeps its old message;
        /// indexAt must lie from 0 to Count or Insert throws ArgumentOutOfRangeException.
        /// </summary>
        public void InsertValueIfMissing(int indexAt, T value, String message)
        {
            if (!ValueExists(value))
            {
                Options.Insert(indexAt, new NativeStreamProperty<T>(value, message));
            }
        }

        /// <summary>
        /// A null or empty message is never inserted; the check is by message only, so one value
        /// can appear under several messages.
        /// </summary>
        public void InsertValueIfMessageMissing(int indexAt, T value, String message)
        {
            if (!String.IsNullOrEmpty(message) && !ValueWithMessageExists(message))
            {
                Options.Insert(indexAt, new NativeStreamProperty<T>(value, message));
            }
        }

        public bool HasSelection()
        {
            return Selected != null;
        }

        /// <summary>
        /// Falls back to defaultValue only when nothing is selected, not when the selected option's
        /// value is itself a default.
        /// </summary>
        public T ValueOr(T defaultValue)
        {
            return HasSelection() ? Selected.Value : defaultValue;
        }
    }
}
