/*
 * Event arguments flagging which of the two audio devices changed.
 */
using System;

namespace Fennodex.WPF.PreRoom {
    public class AudioDeviceChangeArgs : EventArgs {
        public bool MicChanged { get; set; }
        public bool SpeakerChanged { get; set; }
    }
}
