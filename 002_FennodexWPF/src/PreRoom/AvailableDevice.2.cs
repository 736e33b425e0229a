/*
 * Pairs a device index with a display name; the guid argument is not stored.
 */
namespace Fennodex.WPF.PreRoom {
    public class AvailableDevice {
        public AvailableDevice(int index, string name, string guid = "") {
            this.Index = index;
            this.Name = name;
        }

        public int Index {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        /// <summary>
        /// List controls without an item template call ToString, so they show the device name.
        /// </summary>
        public override string ToString() {
            return Name;
        }
    }
}
