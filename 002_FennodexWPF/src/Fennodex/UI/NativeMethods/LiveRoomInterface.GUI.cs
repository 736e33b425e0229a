/*
 * Declares entry points into the native FennodexGUI library, the delegate types native code calls
 * back through, and the enums and struct whose numbers and field order must match that library
 * because they cross the boundary by value. Two managed helpers sit beside the imports: one maps a
 * frame size to a StreamVideoQuality, and the other maps a quality to a default bitrate. Together
 * they let a caller derive capture settings from measured dimensions before passing them to the
 * capture imports. Imports without an explicit calling convention use the platform default, while
 * a few are declared Cdecl.
 */
using System;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    public static partial class LiveRoomInterface
    {
        /*
         * GUI methods
         */
        [DllImport("FennodexGUI.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GUI_IsWindowsUpdaterEnabled();

        [DllImport("FennodexGUI.dll")]
        public static extern void GUI_CreateQtApp();

        [DllImport("FennodexGUI.dll")]
        public static extern void GUI_DestroyQtApp();

        /// <summary>
        /// With no CharSet given, the strings are marshalled as ANSI char pointers, and the
        /// unannotated bool goes across as a four-byte value rather than the one-byte form used
        /// where U1 is specified.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        public static extern int GUI_ShowRoomAccessModal(string hostName, string roomHash, string roomId, bool isPublic);

        [DllImport("FennodexGUI.dll")]
        public static extern int GUI_ShowAboutFennodexModal();

        /*
         * LiveRoom methods
         */

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_Init([MarshalAs(UnmanagedType.U1)] bool debug = false);

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_Quit();

        /// <summary>
        /// Declared Cdecl, unlike most imports here; the convention has to match how the native
        /// function is exported, or the stack is left unbalanced on x86. The bool return has no U1,
        /// so it is read as a four-byte value.
        /// </summary>
        [DllImport("FennodexGUI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool LiveRoom_StartInteractive(IntPtr WindowData, string roomHash, NativeUICallbacks callbacks, StreamRoomMode mode, [MarshalAs(UnmanagedType.U1)] bool skipLobby = false);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetDeviceCaptureCameraIndex(string streamID);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetDeviceCaptureMicIndex(string streamID);

        /// <summary>
        /// The returned pointer comes back raw: the marshaller neither converts the memory it
        /// refers to nor frees it.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        public static extern IntPtr LiveRoom_GetVideoDeviceCaptureList(bool filterInUse);

        [DllImport("FennodexGUI.dll")]
        public static extern IntPtr LiveRoom_GetAudioDeviceCaptureList();

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetVideoDeviceIndexByName(string name);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetAudioDeviceIndexByName(string name);

        /// <summary>
        /// The audio meter delegate becomes a function pointer that does not keep the delegate
        /// alive, so the caller must hold a reference to it for as long as native code may invoke
        /// it.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_StartVideoViewDeviceCapture(
            int videoViewId,
            DeviceSelectionType selectionType,
            int videoCaptureId,
            int audioCaptureId,
            double frameRate,
            int bitrate,
            StreamPixelFormat pixelFormat,
            VideoColorCodePoints colorSpace,
            StreamVideoQuality quality,
            StreamAudioChannelLayout audioChannelLayout,
            AudioMeterStatusCallback audioMeterStatusCallback
        );

        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_SetVideoViewDeviceCapture(
            int videoViewId,
            int videoCaptureId,
            int audioCaptureId,
            double frameRate,
            int bitrate,
            StreamPixelFormat pixelFormat,
            VideoColorCodePoints colorSpace,
            StreamVideoQuality quality,
            StreamAudioChannelLayout audioChannelLayout
        );

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_VideoRoomUpdateRoom(string roomName, bool isPublic);

        [DllImport("FennodexGUI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LiveRoom_OpenRecordingsURL(string roomId);

        [DllImport("FennodexGUI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LiveRoom_OpenRecordingsTimestampURL(string roomId, string sessionId, int timeStamp);

        /// <summary>
        /// The caller allocates streamID and native code fills it in place; no length is passed, so
        /// the array must be at least as large as what is written. The same rule holds for the name
        /// and guid buffers below.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_GetMainDeviceCaptureStreamID([Out, MarshalAs(UnmanagedType.LPArray)] char[] streamID);

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_SetStreamDeviceCapture(string streamID, int videoCaptureId, int audioCaptureId, double targetFrameRate, int minBitrate, int maxBitrate, StreamPixelFormat pixelFormat, VideoColorCodePoints colorSpacePrimitives, StreamVideoQuality quality, StreamAudioChannelLayout audioChannelLayout, bool forceUpdate = false);

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_StartStreamDeviceCapture(DeviceSelectionType selectionType, int videoCaptureId, int audioCaptureId, double targetFrameRate, int minBitrate, int maxBitrate, StreamPixelFormat pixelFormat, VideoColorCodePoints colorSpacePrimitives, StreamVideoQuality quality, StreamAudioChannelLayout audioChannelLayout);

        /// <summary>
        /// U1 makes the return a one-byte bool; without it the marshaller would expect a four-byte
        /// value.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_StreamCanExportNextFrame();

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_StreamPreviewSetExportNextFrame(int videoViewId);

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_StartStreamDeviceMetadataObserver(string streamID, DeviceMetadataUpdatedCallbackInterop callback);

        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_StopStreamMetadataObserver(string streamID);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_AudioResource_Play(IntPtr file, string deviceIndex);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetCurrentSpeakerIndex();

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetRealSpeakerIndex(int index);

        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_SetSpeakerIndex(Int32 index);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetSpeakerWithGUID(int idx, [Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        /// <summary>
        /// Keep the passed delegate referenced while it is registered, or the garbage collector may
        /// reclaim it while native code still holds its function pointer.
        /// </summary>
        [DllImport("FennodexGUI.dll")]
        public static extern void LiveRoom_RegisterOnAudioDeviceChange([MarshalAs(UnmanagedType.FunctionPtr)] AudioDeviceChangeCallback onAudioDeviceChange);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetDefaultSpeaker([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_GetDefaultCommunicationsSpeaker([Out, MarshalAs(UnmanagedType.LPArray)] char[] name, [Out, MarshalAs(UnmanagedType.LPArray)] char[] guid);

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_BoxAppAuthorized();

        [DllImport("FennodexGUI.dll")]
        public static extern int LiveRoom_FrameIOAppAuthorized();

        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_HasDeleteChatsPermission();

        [DllImport("FennodexGUI.dll")]
        public static extern bool LiveRoom_CanDownloadChats();

        /*
         * Delegates
         */

        public delegate void NativeUICallback();
        public delegate void AudioDeviceChangeCallback(int change);
        /// <summary>
        /// Native code hands DeviceMetadata over by value, so the struct below must match the
        /// native layout field for field.
        /// </summary>
        public delegate void DeviceMetadataUpdatedCallbackInterop(DeviceMetadata metadata);

        /*
         * Helpers
         */
        public static int GetDefaultBitRate(StreamVideoQuality resolution)
        {
            // GetDefaultBitRate(StreamVideoQuality.Q1080p) returns 3000. Any other value, such as
            // an integer cast to the enum, falls to the default and gets 1500, the same as Q720p.
            switch (resolution)
            {
                case StreamVideoQuality.Q480p:
                    return 1000;
                case StreamVideoQuality.Q720p:
                    return 1500;
                case StreamVideoQuality.Q1080p:
                    return 3000;
                case StreamVideoQuality.Q1440p:
                    return 4500;
                case StreamVideoQuality.Q2160p:
                    return 6000;
                default:
                    return 1500;
            }
        }

        /// <summary>
        /// Picks the highest quality whose pixel count the frame reaches, so aspect ratio is
        /// ignored. 1920x1200 gives 2,304,000 pixels, at least 1920x1080 (2,073,600) but below
        /// 2560x1440 (3,686,400), so Q1080p. 1600x900 gives 1,440,000 and maps to Q720p.
        /// </summary>
        public static StreamVideoQuality GetQualityFromWidthAndHeight(int w, int h) {
            // Unless overflow checking is enabled, a product above int.MaxValue wraps; a negative
            // or zero result fails every test and ends at Q480p.
            int pixels = w * h;
            if (pixels >= 3840 * 2160) {
                return StreamVideoQuality.Q2160p;
            } else if (pixels >= 2560 * 1440) {
                return StreamVideoQuality.Q1440p;
            } else if (pixels >= 1920 * 1080) {
                return StreamVideoQuality.Q1080p;
            } else if (pixels >= 1280 * 720) {
                return StreamVideoQuality.Q720p;
            } else {
                return StreamVideoQuality.Q480p;
            }
        }

        /*
         * Enums
         */

        public enum StreamRoomMode
        {
            /// <summary>
            /// Explicit numbers, because the mode reaches LiveRoom_StartInteractive as an integer
            /// the native side interprets.
            /// </summary>
            Conference = 0,
            StreamOnly = 1,
            ViewOnly = 2,
            Recording = 3
        }

        /// <summary>
        /// Each value equals the frame height in lines, so (int)StreamVideoQuality.Q720p is 720.
        /// </summary>
        public enum StreamVideoQuality
        {
            Q480p = 480,
            Q720p = 720,
            Q1080p = 1080,
            Q1440p = 1440,
            Q2160p = 2160,
        }

        public enum StreamPixelFormat
        {
            /// <summary>
            /// Unknown is zero, so default(StreamPixelFormat) and any unset field read as Unknown.
            /// </summary>
            Unknown = 0,
            YUV420P8 = 1,
            YUV422P8 = 2,
            YUV444P8 = 3,
            YUV420P10 = 4,
            YUV422P10 = 5,
            YUV444P10 = 6,
        }

        public enum StreamAudioChannelLayout
        {
            /// <summary>
            /// Apart from LayoutDefault (-1) and LayoutNone (0), each value equals the channel
            /// count: 5.1 has six channels and 7.1 has eight.
            /// </summary>
            LayoutDefault = -1,
            LayoutNone = 0,
            LayoutMono = 1,
            LayoutStereo = 2,
            Layout5Point1 = 6,
            Layout7Point1 = 8
        }

        /*
         * Structs
         */

        [StructLayout(LayoutKind.Sequential)]
        public struct DeviceMetadata
        {
            /// <summary>
            /// Sequential layout keeps these fields in declaration order to line up with the native
            /// struct; reordering or retyping one shifts every later field.
            /// </summary>
            public UInt32 width;
            public UInt32 height;
            public double frameRate;
            public ColorSpaceMatrix lumaChromaMatrix;
            public StreamPixelFormat pixelFormat;
        }
    };
}
