using System;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Results of the WebRTC_ calls. Enumeration calls return NotFound past the last entry.
    /// </summary>
    public enum WebRTCStatus
    {
        eWebRTC_Status_Success = 0,
        eWebRTC_Status_NotFound = -1
    }

    /// <summary>
    /// Change codes passed to WebRTC.AudioDeviceChangeCallback.
    /// </summary>
    public enum WebRTCAudioDeviceChange
    {
        eWebRTC_AudioDevice_DeviceAdded = 8,
        eWebRTC_AudioDevice_DeviceRemoved = 9
    }

    /// <summary>
    /// P/Invoke entry points into Fennodex.WebRTC.dll: device enumeration and selection, audio
    /// device hot-plug, capture source names and network source discovery. Name and GUID buffers
    /// are filled by native code and have no length argument, so callers pass 256-char buffers.
    /// </summary>
    public static class WebRTC
    {
        /// <summary>
        /// change is one of the WebRTCAudioDeviceChange codes.
        /// </summary>
        public delegate void AudioDeviceChangeCallback(int change);

        /// <summary>
        /// stringList is a native string list, read with InteropHelpers.ConvertStringList.
        /// </summary>
        public delegate void NetworkSourceUpdatedCallback(IntPtr stringList);

        /// <summary>
        /// Returns WebRTCStatus.eWebRTC_Status_Success on success.
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_Init();

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetVideoCapture(int index, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetMic(int index, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetSpeaker(int index, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetMicWithGUID(int index, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetSpeakerWithGUID(int index, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetDefaultMic([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetDefaultCommunicationsMic([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetDefaultSpeaker([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetDefaultCommunicationsSpeaker([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetVideoCaptureIndex();

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetMicIndex();

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetSpeakerIndex();

        /// <summary>
        /// -1 selects no device. For WebRTC_SetMic and WebRTC_SetSpeaker, -2 selects the default
        /// device and -3 the default communications device (Configuration.DeviceConfiguration).
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void WebRTC_SetVideoCapture(int index);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_SetMic(int index);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void WebRTC_SetSpeaker(int index);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetActualMicIndex(out int index);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetActualSpeakerIndex(out int index);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetNativeStreamVideoCaptureId();

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_GetLocalCameraTargetWidth();

        /// <summary>
        /// Native code keeps the callback, so the caller must hold a reference to it until
        /// WebRTC_UnRegisterOnAudioDeviceChange.
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void WebRTC_RegisterOnAudioDeviceChange(AudioDeviceChangeCallback callback);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void WebRTC_UnRegisterOnAudioDeviceChange();

        /// <summary>
        /// Fills up to count ids and names and returns how many were written. Each name slot must
        /// be pre-sized to nameLen characters.
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_WindowNames([Out, MarshalAs(UnmanagedType.LPArray)] int[] ids, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] names, int count, int nameLen);

        /// <summary>
        /// Same contract as WebRTC_WindowNames, for screens.
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int WebRTC_ScreenNames([Out, MarshalAs(UnmanagedType.LPArray)] int[] ids, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] names, int count, int nameLen);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern double WebRTC_WinComputeDisplayColorSpaceOverlap(IntPtr hwnd, ColorSpacePrimaries primaries);

        /// <summary>
        /// Returns the discovery id to pass to WebRTC_StopNativeStreamNetworkSourceDiscovery. The
        /// caller must hold a reference to the callback until then.
        /// </summary>
        [DllImport("Fennodex.WebRTC.dll")]
        public static extern ulong WebRTC_StartNativeStreamNetworkSourceDiscovery(NetworkSourceUpdatedCallback callback);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void WebRTC_StopNativeStreamNetworkSourceDiscovery(ulong discoveryId);
    }
}
