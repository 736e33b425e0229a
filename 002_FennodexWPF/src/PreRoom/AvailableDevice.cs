/*
 * Describes one selectable device by its native index, display name and optional id string;
 * ToString returns the name, which a WPF combo box shows by default.
 */
using System;

namespace Fennodex.WPF.PreRoom
{
    public class AvailableDevice
    {
        public AvailableDevice(int index, string name, string guid = "")
        {
            Index = index;
            Name = name;
            Guid = guid;
        }

        public int Index { get; set; }

        public string Name { get; set; }

        public string Guid { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
