/*
 * Carries which audio directions changed in a device change event.
 */
using System;

namespace Fennodex.WPF.PreRoom
{
    public class AudioDeviceChangeArgs : EventArgs
    {
        public bool MicChanged { get; set; }

        public bool SpeakerChanged { get; set; }
    }
}
