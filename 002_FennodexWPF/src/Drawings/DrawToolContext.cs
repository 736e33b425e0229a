using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Context object for <see cref="DrawToolPanel"/>. It starts from the tool state the native
    /// room keeps and hands the whole state back on every change, so the stroke widths and the
    /// bold/italic flags, which the panel does not edit, keep their loaded values.
    /// </summary>
    public class DrawToolContext : INotifyPropertyChanged
    {
        private LiveRoomInterface.DrawToolState state;
        private string fontFamilyName;
        private bool canUndo;
        private bool canRedo;

        public event PropertyChangedEventHandler PropertyChanged;

        public DrawToolContext()
        {
            LiveRoomInterface.LiveRoom_LoadDrawToolState(out state);
            // The loaded name stays with the native side; only a copy is kept.
            fontFamilyName = Marshal.PtrToStringAnsi(state.fontFamilyName);
        }

        /// <summary>
        /// Whether drawing is on. The live room sets it when the panel opens or closes, possibly
        /// from a thread-pool thread.
        /// </summary>
        public bool Enabled
        {
            get { return state.enabled; }
            set { state.enabled = value; Save("Enabled"); }
        }

        public bool CanUndo
        {
            get { return canUndo; }
            set { canUndo = value; OnPropertyChanged("CanUndo"); }
        }

        public bool CanRedo
        {
            get { return canRedo; }
            set { canRedo = value; OnPropertyChanged("CanRedo"); }
        }

        /// <summary>
        /// The tool in use: pencil, one of the shapes, text or eraser
        /// </summary>
        public LiveRoomInterface.ShapeType SelectedShape
        {
            get { return state.selectedShape; }
            set { state.selectedShape = value; Save("SelectedShape"); }
        }

        /// <summary>
        /// The last shape chosen in the shapes tool
        /// </summary>
        public LiveRoomInterface.ShapeType ComplexSelectedShape
        {
            get { return state.complexSelectedShape; }
            set { state.complexSelectedShape = value; Save("ComplexSelectedShape"); }
        }

        public uint PrimaryColor
        {
            get { return state.primaryColor; }
            set { state.primaryColor = value; Save("PrimaryColor"); }
        }

        public uint SecondaryColor
        {
            get { return state.secondaryColor; }
            set { state.secondaryColor = value; Save("SecondaryColor"); }
        }

        public string FontFamilyName
        {
            get { return fontFamilyName; }
            set { fontFamilyName = value; Save("FontFamilyName"); }
        }

        public double FontSize
        {
            get { return state.fontSize; }
            set { state.fontSize = value; Save("FontSize"); }
        }

        /// <summary>
        /// Writes the whole state. The font name is copied to native memory for the call and freed
        /// after it returns.
        /// </summary>
        private void Save(string name)
        {
            var saved = state;
            saved.fontFamilyName = Marshal.StringToHGlobalAnsi(fontFamilyName);
            LiveRoomInterface.LiveRoom_SetDrawToolState(saved);
            Marshal.FreeHGlobal(saved.fontFamilyName);
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
