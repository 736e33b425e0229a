/*
 * Declares the managed side of a native video-room library: P/Invoke imports, the delegate types
 * that native code calls back through, and the enums and sequential structs that cross the
 * boundary by value. Managed code drives the library through the imports. The library answers
 * through delegates that are passed one at a time to setters and start calls, or packed into
 * NativeUICallbacks and NativeUIEventsWrapper. Several calls come in start and stop pairs keyed by
 * an id: local screen capture by captureId, metadata observers by sourceId, and DeckLink discovery
 * by the returned owner id. The three managed helpers, GetDefaultBitRate, GetBufferDepth and
 * VideoFrameBufferTypeToString, are plain switches with fallbacks and touch no native state.
 */
using System;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// Everything here binds into Fennodex.LiveRoom.dll, so signatures, enum values and struct
    /// field order form a binary contract with native code. Reordering an enum member or struct
    /// field, or changing a parameter type, changes what the native side reads, and nothing fails
    /// at compile time. A bool marked MarshalAs U1 crosses as one byte. An unmarked bool crosses as
    /// a four-byte Win32 BOOL, and each width has to match the native declaration. No CharSet is
    /// given, so string parameters go as ANSI, and characters outside the system code page are
    /// replaced during conversion. Imports without a CallingConvention, and every delegate type
    /// here, use the platform default. That default is stdcall on 32-bit Windows and makes no
    /// difference on 64-bit.
    /// </summary>
    public static partial class LiveRoomInterface
    {
        /// <summary>
        /// Default audioCaptureID of LiveRoom_VideoRoomScreenshare, so a call that leaves out that
        /// argument passes -1. A const is copied into each caller at compile time, so callers in
        /// other assemblies keep the old value until they are rebuilt.
        /// </summary>
        public const int InvalidAudioCaptureId = -1;

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_GlobalInit();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_GlobalQuit();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_SetLocalCameraProperties(int width, int height, int fps);

        /// <summary>
        /// The enabled flag has no MarshalAs, so it crosses as a four-byte BOOL. The matching
        /// getter, LiveRoom_VideoViewGetVideoEnabled, returns a one-byte bool for the same view.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoViewSetVideoEnabled(int videoViewId, bool enabled);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetVideoEnabled(bool enabled);

        /// <summary>
        /// The return has no MarshalAs, so it is read as a four-byte BOOL.
        /// LiveRoom_VideoViewGetVideoEnabled below reads one byte, and each width has to match its
        /// own native signature.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_VideoRoomGetVideoEnabled();

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_VideoViewGetVideoEnabled(int videoViewId);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetMicEnabled(bool enabled);

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_VideoRoomGetMicEnabled();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetSpeakerEnabled(bool enabled);

        /// <summary>
        /// The window handle is passed through unchanged as a raw pointer, and scaleToFit crosses
        /// as a four-byte BOOL. The int result has the same type as the videoViewId that every
        /// other VideoView import takes.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern int LiveRoom_VideoViewInit(IntPtr nativeWindow, bool scaleToFit);

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_VideoRoomTriggerDeviceRenegotiation();

        /// <summary>
        /// Both the renegociation flag and the result are one byte, unlike
        /// LiveRoom_VideoRoomSetMicEnabled above, whose flag is four bytes.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_VideoRoomAudioDeviceUpdate([MarshalAs(UnmanagedType.U1)] bool renegociation);

        /// <summary>
        /// Camera index, width, height and fps all cross as plain 32-bit ints. The result is read
        /// as one byte, while LiveRoom_VideoViewStartOtherDeviceCapture reads a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_VideoViewStartCapture(int videoViewId, int camIdx, int width, int height, int fps);

        /// <summary>
        /// Native code calls this with a float meter value. When a delegate like this is passed to
        /// an import, the runtime builds a function pointer that stays valid only while the
        /// delegate object is reachable. The import argument keeps it alive only for the length of
        /// that call, so the caller has to hold its own reference for as long as native code may
        /// still call it.
        /// </summary>
        public delegate void AudioMeterStatusCallback(float value);

        /// <summary>
        /// The returned native pointer is neither read nor freed by the marshaler. The list layout
        /// behind it, and who releases it, are set by the native side.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern IntPtr LiveRoom_NativeStreamGetVideoDeviceCaptureList();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern IntPtr LiveRoom_NativeStreamGetAudioDeviceCaptureList();

        /// <summary>
        /// The result is a four-byte BOOL. Each enum argument crosses as its underlying int, so
        /// DeviceSelectionType.AnyDevice goes as 0 and Elgato as 1. Native code writes a pointer
        /// into sourceIdHandle. LiveRoom_StopCapture takes a string sourceId rather than this
        /// IntPtr, so a pointer has to be turned into a managed string before it can be passed
        /// there.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_VideoViewStartOtherDeviceCapture(
            int videoViewId, 
            DeviceSelectionType selectionType,
	        int videoCaptureId,
            int audioCaptureId,
            double frameRate,
            int bitrate, 
            NativeStreamPixelFormat pixelFormat, 
            ColorSpacePrimitives colorSpace,
            int quality,
            NativeStreamAudioChannelLayout audioChannelLayout,
            AudioMeterStatusCallback audioMeterStatusCallback,
            out IntPtr sourceIdHandle);

        /// <summary>
        /// sourceName is converted to a temporary ANSI copy for this call only. resolution is a
        /// plain int, not a ScreenshareResolution. Unlike the other-device and DeckLink variants,
        /// this call has no sourceIdHandle out parameter.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_VideoViewStartNDICapture(
            int videoViewId,
            string sourceName,
            double frameRate, 
            int resolution,
            int bitrate,
            NDISourceBandwidth bandwidth,
            NDIPixelFormat colorFormat,
            ColorSpaceRange colorSpaceRange,
            AudioMeterStatusCallback audioMeterStatusCallback);

        /// <summary>
        /// deviceId is an unsigned 64-bit value, the same type the DeckLink query imports take. The
        /// two flags are one byte each, while the result is a four-byte BOOL. displayMode crosses
        /// as its enum index, so DisplayModeHD1080p2398 is sent as 5.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_VideoViewStartDeckLinkCapture(
            int videoViewId, 
            UInt64 deviceId,
            int bitrate,
            DeckLinkConnectionType connectionType,
            NativeStreamDisplayMode displayMode,
            NativeStreamPixelFormat pixelFormat,
            ColorSpacePrimitives colorSpace,
            [MarshalAs(UnmanagedType.U1)] bool allowApproximateGamma,
            [MarshalAs(UnmanagedType.U1)] bool enablePixelWeaveScaling,
            NativeStreamAudioChannelLayout audioChannelLayout,
            AudioMeterStatusCallback audioMeterStatusCallback,
            out IntPtr sourceIdHandle);

        /// <summary>
        /// Takes the same arguments as LiveRoom_VideoViewStartDeckLinkCapture, minus the video view
        /// id and the meter callback. Its result is read as one byte rather than four.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_StartDeckLinkCapture(
            UInt64 deviceId,
            int bitrate,
            DeckLinkConnectionType connectionType,
            NativeStreamDisplayMode displayMode,
            NativeStreamPixelFormat pixelFormat,
            ColorSpacePrimitives colorSpace,
            [MarshalAs(UnmanagedType.U1)] bool allowApproximateGamma,
            [MarshalAs(UnmanagedType.U1)] bool enablePixelWeaveScaling,
            NativeStreamAudioChannelLayout audioChannelLayout,
            out IntPtr sourceIdHandle);

        /// <summary>
        /// The id goes as an ANSI string. If it came from a start call's sourceIdHandle, that
        /// pointer has to be converted into a managed string first.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopCapture(string sourceId);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoViewStopCurrentCapture(int videoViewId);

        /// <summary>
        /// streamId is a string here, while KickFromRoomCallback hands over a stream id as an
        /// IntPtr. An id taken from that callback has to be converted before it is passed here.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomKick(string streamId);

        /// <summary>
        /// Each member's value is the number in its name, so native code receives 720 for _720p
        /// rather than an index like 1. A new member needs an explicit value that the native side
        /// recognises.
        /// </summary>
        public enum ScreenshareResolution
        {
            _480p = 480,
            _720p = 720,
            _1080p = 1080,
            _1440p = 1440,
            _2160p = 2160
        }

        /// <summary>
        /// Maps a resolution to a default bitrate value with a switch. Larger resolutions get
        /// larger values, from 1000 for _480p up to 6000 for _2160p.
        /// </summary>
        public static int GetDefaultBitRate(ScreenshareResolution resolution)
        {
            switch (resolution)
            {
                case ScreenshareResolution._480p:
                    return 1000;
                case ScreenshareResolution._720p:
                    return 1500;
                case ScreenshareResolution._1080p:
                    return 3000;
                case ScreenshareResolution._1440p:
                    return 4500;
                case ScreenshareResolution._2160p:
                    return 6000;
            }

            // Any value outside the five members lands here. For example,
            // (ScreenshareResolution)900 gets 1500, the same value as _720p.
            return 1500;
        }

        /// <summary>
        /// C# fills in the two optional arguments at the call site. A call that gives only the
        /// first six arguments therefore passes audioCaptureID -1 and LayoutStereo, which is 2.
        /// resolution crosses as the number in its member name, and minBitrate and maxBitrate can
        /// be taken from GetDefaultBitRate.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomScreenshare(
            [MarshalAs(UnmanagedType.U1)] bool isScreen, 
            int id,
            double frameRate,
            ScreenshareResolution resolution,
            int minBitrate,
            int maxBitrate,
            int audioCaptureID = InvalidAudioCaptureId,
            NativeStreamAudioChannelLayout audioChannelLayout = NativeStreamAudioChannelLayout.LayoutStereo);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopScreenshare();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopScreenshareBorder();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomUpdateRoomName(string roomName);

        /// <summary>
        /// The caller picks captureId and passes the same value to LiveRoom_StopLocalScreenCapture.
        /// CopyCapturedFrameCallback also carries a captureId. isWindowSource has no MarshalAs, so
        /// it is four bytes.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_StartLocalScreenCapture(int captureId, int width, int height, int targetFps, bool isWindowSource);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopLocalScreenCapture(int captureId);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopAllLocalScreenCaptures();

        /// <summary>
        /// Native code passes a raw buffer pointer, and the marshaler copies nothing from it.
        /// Pixels are read through the pointer using width and height, and the buffer's layout and
        /// lifetime are set by the native side. frameChanged has no MarshalAs, so it is a four-byte
        /// BOOL.
        /// </summary>
        public delegate void CopyCapturedFrameCallback(
            int captureId,
            int width,
            int height,
            IntPtr buffer,
            bool frameChanged);

        /// <summary>
        /// The delegate argument is kept alive by the call itself. If native code calls it only
        /// during this call, no extra reference is needed. Any call after the import returns
        /// requires the caller to still hold the delegate.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_GetLocalScreenCaptureFrames(CopyCapturedFrameCallback copyCallback);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_AudioInputLevelMeter_SetEnabled(bool enabled);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_AudioInputLevelMeter_GetEnabled();

        /// <summary>
        /// Start and ChangeSource both take an audio device index. The three getters below return
        /// the current level as doubles, and LiveRoom_AudioInputLevelMeter_Stop ends metering.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_AudioInputLevelMeter_Start(int deviceIndex);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_AudioInputLevelMeter_ChangeSource(int deviceIndex);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern double LiveRoom_AudioInputLevelMeter_GetLevelRMS();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern double LiveRoom_AudioInputLevelMeter_GetLevelDBFS();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern double LiveRoom_AudioInputLevelMeter_GetLevelDBFSScaled();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_AudioInputLevelMeter_Stop();

        /// <summary>
        /// A delegate with no parameters maps to a native function pointer that takes no arguments.
        /// Most of these delegate types appear as fields of NativeUICallbacks.
        /// </summary>
        public delegate void SdlCallback();

        public delegate void SdlPopupCallback(float x, float y);

        /// <summary>
        /// on is marked U1, so native code must pass a one-byte bool. This type backs seven fields
        /// of NativeUICallbacks, both fields of RecordingsCallbacks, and the status callback of
        /// LiveRoom_SetNativeStreamStatusCallback.
        /// </summary>
        public delegate void SdlToggleCallback([MarshalAs(UnmanagedType.U1)] bool on);

        public delegate void CursorTypeCallback(CursorType type);

        /// <summary>
        /// Native code reports these values as ints in declaration order: Arrow is 0 and SizeAll is
        /// 3.
        /// </summary>
        public enum CursorType
        {
            Arrow,
            Hand,
            IBeam,
            SizeAll
        }

        public delegate void DrawingsCanUndoRedoCallback(
            [MarshalAs(UnmanagedType.U1)] bool canUndo, 
            [MarshalAs(UnmanagedType.U1)] bool canRedo);

        /// <summary>
        /// The stream id arrives as a raw pointer, while LiveRoom_DeckLinkOutput_Start takes its
        /// streamId as a string. A conversion is needed before the id is passed back.
        /// </summary>
        public delegate void DeckLinkOutputCallback(IntPtr streamId);

        public delegate void KickedFromRoomCallback();

        /// <summary>
        /// The stream type arrives as its int value, from 0 for Camera through 8 for Elgato.
        /// </summary>
        public delegate void NativeStreamCallback(StreamType nativeStreamType);

        public enum ThumbnailsLayout
        {
            Horizontal,
            Vertical,
            Grid
        }

        /// <summary>
        /// This is the only member, so native code sends 0 for it.
        /// </summary>
        public enum IntegrationType
        {
            DavinciResolve
        }

        public delegate void AppIntegrationCallback(IntegrationType integrationType, StreamType streamType, int windowId);

        public delegate void ShiftIoStreamCallback();

        /// <summary>
        /// Declaration order sets the values that native code sees, from Camera 0 through Elgato 8.
        /// These values go to LiveRoom_IsNativeStreamCapturing and arrive in NativeStreamCallback
        /// and AppIntegrationCallback, so inserting a member would shift all of them.
        /// </summary>
        public enum StreamType
        {
            Camera,
            Screenshare,
            EBS,
            Device,
            File,
            NDI,
            DeckLink,
            URL,
            Elgato
        }

        /// <summary>
        /// CharSet.Ansi changes nothing here because no field is a string or char. Fields keep
        /// natural alignment. enabled takes one byte and three padding bytes follow, so
        /// selectedShape sits at offset 4. complexSelectedShape ends at 12, and four more padding
        /// bytes place pencilStrokeWidth at 16. The native struct must use the same default
        /// packing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DrawToolState
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool enabled;
            public ShapeType selectedShape;
            public ShapeType complexSelectedShape;
            public double pencilStrokeWidth;
            public double shapeStrokeWidth;
            /// <summary>
            /// A bare pointer that the marshaler neither converts nor frees. Reading the name needs
            /// an explicit Marshal string call, and the memory belongs to whichever side allocated
            /// it.
            /// </summary>
            public IntPtr fontFamilyName;
            public double fontSize;
            [MarshalAs(UnmanagedType.U1)]
            public bool useBoldFont;
            [MarshalAs(UnmanagedType.U1)]
            public bool useItalicizedFont;
            /// <summary>
            /// Each colour is packed into one 32-bit uint. Channel order is whatever the native
            /// side uses.
            /// </summary>
            public uint primaryColor;
            public uint secondaryColor;
            public double eraserStrokeWidth;
        }

        /// <summary>
        /// Values run from LinePath 0 to ErasedLinePath 7 and are stored as ints in DrawToolState.
        /// </summary>
        public enum ShapeType
        {
            LinePath,
            Line,
            Arrow,
            Dash,
            Circle,
            Square,
            Text,
            ErasedLinePath,
        }

        public delegate void AllParticipantsMutedCallback();

        public delegate void AudioMixerCallback(
            [MarshalAs(UnmanagedType.U1)] bool on,
            [MarshalAs(UnmanagedType.U1)] bool hasEBSStream);

        /// <summary>
        /// handleId and name arrive as native pointers. handleId has the same IntPtr type that
        /// LiveRoom_VideoRoomSetParticipantVolume takes. name has to be read with a Marshal string
        /// call whose encoding matches the native side.
        /// </summary>
        public delegate void ParticipantAudioMixerCallback(
            IntPtr handleId,
            IntPtr name,
            float currentVolume,
            int x,
            int y);

        public delegate void ParticipantMutedCallback();

        public delegate void CloseMetadataPanelCallback();

        /// <summary>
        /// Each delegate field becomes one function pointer, in declaration order, so the native
        /// struct must list the same 31 pointers in the same order, and a null field crosses as a
        /// null pointer. The struct is passed by value. Once a call returns, only the caller's own
        /// references keep these delegates alive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeUICallbacks
        {
            public SdlPopupCallback exit;
            public SdlCallback deviceSettings;
            public SdlToggleCallback sidebar;
            public AudioMixerCallback audioMixer;
            public SdlToggleCallback fullscreen;
            public SdlCallback screenshare;
            public SdlCallback requestSupport;
            public SdlCallback roomAccess;
            public SdlCallback roomSettings;
            public SdlCallback ebsStreamKey;
            public SdlCallback appleTVLogin;
            public SdlToggleCallback drawToolPanelToggle;
            public ParticipantAudioMixerCallback participantAudioMixerCallback;
            public SdlToggleCallback liveRecordingStateCallback;
            public SdlToggleCallback cameraToggle;
            public SdlToggleCallback microphoneToggle;
            public SdlToggleCallback speakerToggle;
            public SdlCallback pushToTalkNotification;
            public SdlCallback recordings;
            public CursorTypeCallback toggleCursor;
            public SdlCallback openHDRTonemappingSettings;
            public SdlCallback copyRoomLink;
            public SdlCallback copySpecialInviteLink;
            public DrawingsCanUndoRedoCallback drawingsUpdateCanUndoRedo;

            public DeckLinkOutputCallback deckLinkOutput;
            public NativeStreamCallback nativeStream;
            public AppIntegrationCallback startAppIntegration;
            public ShiftIoStreamCallback shiftIoStreamCallback;

            /// <summary>
            /// Uses KickFromRoomCallback, which takes a stream id and a name. It is not the
            /// parameterless KickedFromRoomCallback used in NativeUIEventsWrapper.
            /// </summary>
            public KickFromRoomCallback kickFromRoom;

            public OpenMetadataPanelCallback openStreamMetadataPanel;

            public CloseMetadataPanelCallback closeStreamMetadataPanel;
        }

        /// <summary>
        /// Three function pointers in this order, handed to native code by
        /// LiveRoom_BindUICallbacks. As with NativeUICallbacks, the delegates must stay referenced
        /// after that call returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeUIEventsWrapper
        {
            public KickedFromRoomCallback onKickedFromRoomCallback;
            public ParticipantMutedCallback onMutedCallback;
            public AllParticipantsMutedCallback onAllParticipantsMutedCallback;
        }

        public delegate void KickFromRoomCallback(IntPtr streamId, IntPtr name);

        /// <summary>
        /// [In] on a by-value Int64 adds nothing, because the value only flows from native code
        /// into the managed handler.
        /// </summary>
        public delegate void OnStartedRecordingCallback([In] Int64 startTime);

        public delegate void RecordingConnectionStateCallback(int statusCode);

        /// <summary>
        /// Two SdlToggleCallback pointers in this order, so the native struct holds two function
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RecordingsCallbacks
        {
            public SdlToggleCallback sidebar;
            public SdlToggleCallback fullscreen;
        }

        /// <summary>
        /// Two one-byte flags with no padding between them, so the native side sees two bytes in
        /// this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RoomPermissions
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool record;
            [MarshalAs(UnmanagedType.U1)]
            public bool invite;
        }

        /// <summary>
        /// Three one-byte flags, record, sidebar and watermark, in this order with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RoomFeatures
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool record;
            [MarshalAs(UnmanagedType.U1)]
            public bool sidebar;
            [MarshalAs(UnmanagedType.U1)]
            public bool watermark;
        }

        /// <summary>
        /// Declared cdecl, while most imports here use the platform default. roomName and roomId
        /// are temporary ANSI copies valid only during the call. callbacks, permissions and
        /// features are passed by value, so their full contents form part of this call's argument
        /// list. A field change in any of those structs therefore changes this signature too.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LiveRoom_VideoRoomInit(
            IntPtr WindowData,
            [MarshalAs(UnmanagedType.U1)] bool border,
            int containerWidth,
            int containerHeight,
            string roomName,
            string roomId,
            NativeUICallbacks callbacks,
            RoomPermissions permissions,
            RoomFeatures features,
            [MarshalAs(UnmanagedType.U1)] bool streamOnly);

        /// <summary>
        /// Returns a native view pointer that the marshaler passes through without reading.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern IntPtr LiveRoom_VideoRoomGetNativeVideoView();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern IntPtr LiveRoom_VideoViewGetNativeView(int viewId);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomQuit();

        /// <summary>
        /// Takes the three-pointer struct by value. The delegates inside it must outlive this call
        /// for as long as the events can fire.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_BindUICallbacks(NativeUIEventsWrapper events);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomUntoggleAudioMixer();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetStreamsVolume(double vol);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetParticipantsVolume(double vol);

        /// <summary>
        /// The handleId pointer is the same IntPtr type that ParticipantAudioMixerCallback reports.
        /// The volume double goes to native code unchanged.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetParticipantVolume(IntPtr handleId, double vol);


        /// <summary>
        /// A delegate passed here is protected from collection only during this call. The caller
        /// must keep a reference for as long as native code may report a dropped connection.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetConnectionDroppedCallback(ConnectionDroppedCallback callback);

        /// <summary>
        /// Both flags are one byte, so native code must pass one-byte bools.
        /// </summary>
        public delegate void ConnectionDroppedCallback(
            [MarshalAs(UnmanagedType.U1)] bool fatal,
            [MarshalAs(UnmanagedType.U1)] bool wasRoomReallocated);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetSDRBrightnessBoost(float boost);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern float LiveRoom_VideoRoomGetSDRBrightnessBoost();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_ClearCurrentCanvas();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_UndoCurrentCanvas();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_RedoCurrentCanvas();

        /// <summary>
        /// The flag has no MarshalAs, so it crosses as a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSetShowSidebarNotification(bool enabled);

        /// <summary>
        /// cdecl import. The FunctionPtr marshaling is also the default for delegate parameters.
        /// The handler must stay referenced while recordings can start.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LiveRoom_LiveRecordingSetOnStartedCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] OnStartedRecordingCallback callback);
        /// <summary>
        /// displayName is sent as a temporary ANSI copy and isPublic as one byte.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LiveRoom_LiveRecordingStartRequest(
            string displayName,
            [MarshalAs(UnmanagedType.U1)] bool isPublic);
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_LiveRecordingStopRequest();

        /// <summary>
        /// AnyDevice is 0 and Elgato is 1. These are the values that the device capture imports
        /// receive.
        /// </summary>
        public enum DeviceSelectionType
        {
            AnyDevice,
            Elgato
        }

        /// <summary>
        /// Highest is 0, Lowest is 1 and AudioOnly is 2.
        /// </summary>
        public enum NDISourceBandwidth
        {
            Highest,
            Lowest,
            AudioOnly
        }

        /// <summary>
        /// Values run from 0 to 4 in this order. VideoFrameBufferType gives I420 the value 1 and
        /// I010 the value 4, so the two enums cannot be swapped by casting.
        /// </summary>
        public enum NDIPixelFormat
        {
            I420,
            I422,
            I444,
            I010,
            I210
        }

        /// <summary>
        /// Implicit values count up from 0 in declaration order. DisplayModeHD1080p2398 is
        /// therefore 5, and DisplayModeUnknown, the last member, is 110. Inserting or removing any
        /// member shifts every later value that the native side reads.
        /// </summary>
        public enum NativeStreamDisplayMode
        {
            DisplayModeNTSC = 0, ///< 525i59.94 NTSC
            DisplayModeNTSC2398, ///< 525i59.94 NTSC (24bps)
            DisplayModePAL, ///< 625i50 PAL
            DisplayModeNTSCp, ///< 525p59.94 NTSC
            DisplayModePALp, ///< 625p50 PAL
            DisplayModeHD1080p2398, ///< 1080p23.98 HD
            DisplayModeHD1080p24,   ///< 1080p24 HD
            DisplayModeHD1080p25, ///< 1080p25 HD
            DisplayModeHD1080p2997, ///< 1080p29.97 HD
            DisplayModeHD1080p30, ///< 1080p30 HD
            DisplayModeHD1080p4795, ///< 1080p47.95 HD
            DisplayModeHD1080p48, ///< 1080p48 HD
            DisplayModeHD1080p50, ///< 1080p50 HD
            DisplayModeHD1080p5994, ///< 1080p59.94 HD
            DisplayModeHD1080p6000, ///< 1080p60 HD
            DisplayModeHD1080p9590, ///< 1080p95.90 Hz
            DisplayModeHD1080p96, ///< 1080p96 Hz
            DisplayModeHD1080p100, ///< 1080p100 Hz
            DisplayModeHD1080p11988, ///< 1080p11988 Hz
            DisplayModeHD1080p120, ///< 1080p120 Hz
            DisplayModeHD1080i50, ///< 1080i50 HD
            DisplayModeHD1080i5994, ///< 1080i59.94 HD
            DisplayModeHD1080i6000, ///< 1080i60 HD
            DisplayModeHD720p50,  ///< 720p50 HD
            DisplayModeHD720p5994, ///< 720p59.94 HD
            DisplayModeHD720p60,    ///< 720p60 HD
            DisplayMode2k2398, ///< 2k23.98 Hz
            DisplayMode2k24, ///< 2k24 Hz
            DisplayMode2k25, ///< 2k25 Hz
            DisplayMode2kDCI2398, ///< 2kDCI 23.98Hz
            DisplayMode2kDCI24, ///< 2kDCI 24Hz
            DisplayMode2kDCI25, ///< 2kDCI 25Hz
            DisplayMode2kDCI2997, ///< 2kDCI 29.97Hz
            DisplayMode2kDCI30, ///< 2kDCI 30Hz
            DisplayMode2kDCI4795, ///< 2kDCI 47.95Hz
            DisplayMode2kDCI48, ///< 2kDCI 48Hz
            DisplayMode2kDCI50, ///< 2kDCI 50Hz
            DisplayMode2kDCI5994, ///< 2kDCI 59.94Hz
            DisplayMode2kDCI60, ///< 2kDCI 60Hz
            DisplayMode2kDCI9590, ///< 2kDCI 95.90Hz
            DisplayMode2kDCI96, ///< 2kDCI 96Hz
            DisplayMode2kDCI100, ///< 2kDCI 100Hz
            DisplayMode2kDCI11988, ///< 2kDCI 119.88Hz
            DisplayMode2kDCI120, ///< 2kDCI 120Hz
            DisplayMode4K2160p2398, ///< 4K2160p23.98 UHD
            DisplayMode4K2160p24,   ///< 4K2160p24 UHD
            DisplayMode4K2160p25,   ///< 4K2160p25 UHD
            DisplayMode4K2160p2997, ///< 4K2160p29.97 UHD
            DisplayMode4K2160p30,   ///< 4K2160p30 UHD
            DisplayMode4K2160p4795, ///< 4K2160p47.95 UHD
            DisplayMode4K2160p48,   ///< 4K2160p48 UHD
            DisplayMode4K2160p50,   ///< 4K2160p50 UHD
            DisplayMode4K2160p5994, ///< 4K2160p59.94 UHD
            DisplayMode4K2160p60,   ///< 4K2160p60 UHD
            DisplayMode4K2160p9590, ///< 4K2160p95.90 Hz
            DisplayMode4K2160p96,   ///< 4K2160p96 Hz
            DisplayMode4K2160p100,   ///< 4K2160p100 Hz
            DisplayMode4K2160p11988, ///< 4K2160p11988 Hz
            DisplayMode4K2160p120,  ///< 4K2160p120 Hz
            DisplayMode4kDCI2398, ///< 4kDCI 23.98Hz
            DisplayMode4kDCI24, ///< 4kDCI 24Hz
            DisplayMode4kDCI25, ///< 4kDCI 25Hz
            DisplayMode4kDCI2997, ///< 4kDCI 29.97Hz
            DisplayMode4kDCI30, ///< 4kDCI 30Hz
            DisplayMode4kDCI4795, ///< 4kDCI 47.95Hz
            DisplayMode4kDCI48, ///< 4kDCI 48Hz
            DisplayMode4kDCI50, ///< 4kDCI 50Hz
            DisplayMode4kDCI5994, ///< 4kDCI 59.94Hz
            DisplayMode4kDCI60, ///< 4kDCI 60Hz
            DisplayMode4kDCI9590, ///< 4kDCI 95.90Hz
            DisplayMode4kDCI96, ///< 4kDCI 96Hz
            DisplayMode4kDCI100, ///< 4kDCI 100Hz
            DisplayMode4kDCI11988, ///< 4kDCI 119.88Hz
            DisplayMode4kDCI120, ///< 4kDCI 120Hz
            DisplayMode8K4320p2398, ///< 8K4320p23.98 UHD
            DisplayMode8K4320p24,   ///< 8K4320p24 UHD
            DisplayMode8K4320p25,   ///< 8K4320p25 UHD
            DisplayMode8K4320p2997, ///< 8K4320p29.97 UHD
            DisplayMode8K4320p30,   ///< 8K4320p30 UHD
            DisplayMode8K4320p4795, ///< 8K4320p47.95 UHD
            DisplayMode8K4320p48,   ///< 8K4320p48 UHD
            DisplayMode8K4320p50,   ///< 8K4320p50 UHD
            DisplayMode8K4320p5994, ///< 8K4320p59.94 UHD
            DisplayMode8K4320p60,   ///< UHD 7680 x 4320 60fps
            DisplayMode8kDCI2398, ///< 8kDCI 23.98Hz
            DisplayMode8kDCI24, ///< 8kDCI 24Hz
            DisplayMode8kDCI25, ///< 8kDCI 25Hz
            DisplayMode8kDCI2997, ///< 8kDCI 29.97Hz
            DisplayMode8kDCI30, ///< 8kDCI 30Hz
            DisplayMode8kDCI4795, ///< 8kDCI 47.95Hz
            DisplayMode8kDCI48, ///< 8kDCI 48Hz
            DisplayMode8kDCI50, ///< 8kDCI 50Hz
            DisplayMode8kDCI5994, ///< 8KDCI 59.94Hz
            DisplayMode8kDCI60, ///< 8kDCI 60Hz
            DisplayMode640x480p60, ///< 4:3 SD 60
            DisplayMode800x600p60, ///< 4:3 SVGA 60
            DisplayMode1440x900p50,///< 16:10 WXGA 50
            DisplayMode1440x900p60,///< 16:10 WXGA 60
            DisplayMode1440x1080p50, ///< 4:3 HDV 50
            DisplayMode1440x1080p60, ///< 4:3 HDV 60
            DisplayMode1600x1200p50, ///< 4:3 UXGA 50
            DisplayMode1600x1200p60, ///< 4:3 UXGA 60
            DisplayMode1920x1200p50, ///< 16:10 WUXGA 50
            DisplayMode1920x1200p60, ///< 16:10 WUXGA 60
            DisplayMode1920x1440p50, ///< 4:3 1920 x 1440 50
            DisplayMode1920x1440p60, ///< 4:3 1920 x 1440 60
            DisplayMode2560x1440p50, ///< 16:9 2560 x 1440 50
            DisplayMode2560x1440p60, ///< 16:9 2560 x 1440 60
            DisplayMode2560x1600p50, ///< 16:10 WQXGA 50
            DisplayMode2560x1600p60, ///< 16:10 WQXGA 60
            DisplayModeUnknown
        };

        /// <summary>
        /// Values 0 to 5: the three 8-bit formats first, then the three 10-bit formats.
        /// </summary>
        public enum NativeStreamPixelFormat
        {
	        YUV420P8,
	        YUV422P8,
	        YUV444P8,
	        YUV420P10,
	        YUV422P10,
	        YUV444P10,
        }

        /// <summary>
        /// LocalFile is 0 and URL is 1. This value tells the file-capture import how to treat
        /// filePathOrURL.
        /// </summary>
        public enum FileSelectionType
        {
            LocalFile,
            URL
        }

        /// <summary>
        /// Values run from Unspecified 0 to SVideo 6. They are used both as capture arguments and
        /// as DeckLink query outputs.
        /// </summary>
        public enum DeckLinkConnectionType
        {
            Unspecified,
            SDI,
            HDMI,
            OpticalSDI,
            Component,
            Composite,
            SVideo
        }

        public enum PlaybackControlPrivileges
        {
            OnlyLocal,
            AllParticipants
        }

        /// <summary>
        /// SingleLink is 0, DualLink is 1 and QuadLink is 2.
        /// </summary>
        public enum DeckLinkSDIConfig
        {
            SingleLink,
            DualLink,
            QuadLink,
        }

        /// <summary>
        /// Mono, stereo, 5.1 and 7.1 carry their channel counts 1, 2, 6 and 8, and LayoutDefault is
        /// 0. A new member needs an explicit value, because an implicit one follows the previous
        /// member: a member placed after Layout7Point1 would be 9.
        /// </summary>
        public enum NativeStreamAudioChannelLayout
        {
            LayoutDefault ,
            LayoutMono,
            LayoutStereo,
            Layout5Point1 = 6,
            Layout7Point1 = 8,
        }

        public enum DeckLinkDeviceMode
        {
            Input,
            Output
        }

        /// <summary>
        /// Two four-byte fields put fps at offset 8 with no padding. The struct arrives by value in
        /// DeckLinkMetadataUpdatedCallbackInterop, so each callback gets its own copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DeckLinkMetadata
        {
            public uint width;
            public uint height;
            public double fps;
            public ColorSpaceMatrix videoMatrix;
            public NativeStreamPixelFormat pixelFormat;
            public NativeStreamDisplayMode displayMode;
        };

        /// <summary>
        /// Both lists arrive as raw pointers whose layout and lifetime are defined by the native
        /// side.
        /// </summary>
        public delegate void DeckLinkDevicesUpdatedCallback(IntPtr nameList, IntPtr idList);

        /// <summary>
        /// Takes a min and max bitrate pair, where the VideoView capture variants take a single
        /// bitrate. Enum arguments cross as ints.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamDeviceCapture(
            DeviceSelectionType selectionType,
            int videoCaptureId,
            int audioCaptureId,
            double targetFrameRate,
            int minBitrate,
            int maxBitrate,
            NativeStreamPixelFormat pixelFormat,
            ColorSpacePrimitives colorSpacePrimitives,
            int quality,
            NativeStreamAudioChannelLayout audioChannelLayout);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamNetworkCapture(
            string name,
            double frameRate,
            int resolution,
            int minBitrate,
            int maxBitrate,
            NDISourceBandwidth bandwidth,
            NDIPixelFormat colorFormat,
            ColorSpaceRange colorSpaceRange);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamDeckLinkCapture(
            UInt64 deviceId,
            int minBitrate,
            int maxBitrate,
            DeckLinkConnectionType connectionType,
            NativeStreamDisplayMode displayMode,
            NativeStreamPixelFormat pixelFormat,
            ColorSpacePrimitives colorSpace,
            [MarshalAs(UnmanagedType.U1)] bool allowApproximateGamma,
            [MarshalAs(UnmanagedType.U1)] bool enablePixelWeaveScaling,
            NativeStreamAudioChannelLayout audioChannelLayout);

        /// <summary>
        /// useHardwareAcceleration has no MarshalAs, so it is a four-byte BOOL, and both strings
        /// are temporary ANSI copies. LiveRoom_NativeStreamFileGetMetadata returns a
        /// hardwareAccelerationAvailable flag of the same width.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamFileCapture(
            FileSelectionType selectionType,
            string filePathOrURL,
            string fileName,
            double frameRate,
            int resolution,
            int minBitrate,
            int maxBitrate,
            NativeStreamPixelFormat pixelFormat,
            int audioSampleRate,
            NativeStreamAudioChannelLayout audioChannels,
            LegacyColorSpace colorSpace,
            bool useHardwareAcceleration,
            PlaybackControlPrivileges playbackControlPrivileges);

        /// <summary>
        /// LiveRoom_NativeStreamFilePause, Stop and Play each come with an Is query whose result is
        /// read as a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_NativeStreamFilePause();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_NativeStreamFileIsPaused();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_NativeStreamFileStop();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_NativeStreamFileIsStopped();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_NativeStreamFilePlay();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_NativeStreamFileIsPlaying();

        /// <summary>
        /// Native code writes the out parameters straight into the caller's variables. The result
        /// and hardwareAccelerationAvailable are both four-byte BOOLs. Whether the outs hold
        /// meaningful values after a false result is decided by the native side.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_NativeStreamFileGetMetadata(
            string filename,
            out int width,
            out int height,
            out double fps,
            out NativeStreamPixelFormat bestPixelFormat,
            out int audioSampleRate,
            out NativeStreamAudioChannelLayout audioChannelLayout,
            out LegacyColorSpace colorSpace,
            out bool hardwareAccelerationAvailable);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopNativeStream();

        /// <summary>
        /// Reuses SdlToggleCallback, so native code reports the status as a one-byte bool. The
        /// delegate must stay referenced while the stream can report.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_SetNativeStreamStatusCallback(SdlToggleCallback callback);

        /// <summary>
        /// Takes the same NativeUICallbacks struct by value as LiveRoom_VideoRoomInit, but under
        /// the default calling convention rather than cdecl. The result is a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_InitThumbnailsWindow(NativeUICallbacks callbacks);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_ShowThumbnailsWindow();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_QuitThumbnailsWindow();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_RefreshThumbnailsWindow();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_ThumbnailsWindowResize(int newWidth, int newHeight);

        /// <summary>
        /// closePanel has no MarshalAs, so it crosses as a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomUntoggleOptionsButton(bool closePanel);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomUntoggleDrawToolButton();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_SetDetachedBordersVisibility(bool shown);

        /// <summary>
        /// streamId is a temporary ANSI copy. allowApproximateGamma has no MarshalAs here, so it is
        /// four bytes, while the DeckLink capture imports mark the flag of the same name as U1.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_DeckLinkOutput_Start(
            string streamId,
            UInt64 deviceId, 
            DeckLinkConnectionType connection, 
            NativeStreamDisplayMode displayMode,
            DeckLinkSDIConfig sdiConfig,
            ColorSpacePrimitives outputColorSpace, 
            bool allowApproximateGamma);

        /// <summary>
        /// Returns a 64-bit id of the type that LiveRoom_DeckLinkStopDeviceDiscovery takes as
        /// ownerId. The update delegate must stay referenced until that stop call.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern Int64 LiveRoom_DeckLinkStartDeviceDiscovery(
            [MarshalAs(UnmanagedType.FunctionPtr)] DeckLinkDevicesUpdatedCallback deckLinkDevicesUpdatedCallback);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_DeckLinkStopDeviceDiscovery(Int64 ownerId);

        /// <summary>
        /// Six out pointers come back in three pairs, each pairing values with names. The marshaler
        /// does not read, copy or free the memory they point to.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_DeckLinkGetDeviceSupportedConfiguration(
            UInt64 deviceId,
            DeckLinkDeviceMode modeFilter,
            out IntPtr connections,
            out IntPtr connectionNames,
            out IntPtr sdiConfigs,
            out IntPtr sdiConfigNames,
            out IntPtr displayModes,
            out IntPtr displayModeNames);

        /// <summary>
        /// The name comes back as a raw pointer that the marshaler does not convert.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_DeckLinkGetDisplayModeName(
            NativeStreamDisplayMode displayMode,
            out IntPtr name);

        /// <summary>
        /// Width and height are written straight into the caller's ints. The bool result is four
        /// bytes.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_DeckLinkGetDisplayModeResolution(
            UInt64 deviceId,
            DeckLinkDeviceMode deviceMode,
            NativeStreamDisplayMode displayMode,
            out int w,
            out int h);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_DeckLinkGetDisplayModeFrameRate(
            UInt64 deviceId,
            NativeStreamDisplayMode displayMode,
            out double frameRate);

        /// <summary>
        /// Each out enum is written as an int by native code. A value outside the declared members
        /// still lands in the variable, so switches over these outputs need a default branch.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_DeckLinkGetInputDeviceCurrentConfiguration(
            UInt64 deviceId,
            out DeckLinkConnectionType connection,
            out DeckLinkSDIConfig sdiConfig,
            out NativeStreamDisplayMode displayMode,
            out NativeStreamPixelFormat pixelFormat);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_DeckLinkGetOutputDeviceCurrentConfiguration(
            UInt64 deviceId,
            out DeckLinkConnectionType connection,
            out DeckLinkSDIConfig sdiConfig,
            out NativeStreamDisplayMode displayMode);

        /// <summary>
        /// Values run from RGB 0 to I210 6. I410 is declared before I210, so I410 is 5 and I210 is
        /// 6.
        /// </summary>
        public enum VideoFrameBufferType
        {
            RGB,
            I420,
            I422,
            I444,
            I010,
            I410,
            I210
        }

        /// <summary>
        /// Returns 10 for I010, I210 and I410 and 8 for everything else. That includes RGB and any
        /// undefined value, such as (VideoFrameBufferType)42.
        /// </summary>
        public static int GetBufferDepth(VideoFrameBufferType type)
        {
            switch (type)
            {
                case VideoFrameBufferType.I010:
                case VideoFrameBufferType.I210:
                case VideoFrameBufferType.I410:
                    return 10;

                default:
                    return 8;
            }
        }

        /// <summary>
        /// Maps each member to a display label. Any value outside the enum falls to the default and
        /// shows as RGB, the same label as a real RGB buffer.
        /// </summary>
        public static String VideoFrameBufferTypeToString(VideoFrameBufferType pixelFormat)
        {
            switch (pixelFormat)
            {
                case VideoFrameBufferType.RGB: return "RGB";
                case VideoFrameBufferType.I420: return "8-bit 4:2:0";
                case VideoFrameBufferType.I422: return "8-bit 4:2:2";
                case VideoFrameBufferType.I444: return "8-bit 4:4:4";
                case VideoFrameBufferType.I010: return "10-bit 4:2:0";
                case VideoFrameBufferType.I410: return "10-bit 4:4:4";
                case VideoFrameBufferType.I210: return "10-bit 4:2:2";
                default: return "RGB";
            }
        }

        /// <summary>
        /// streamId is a temporary ANSI copy. Native code writes both outs as ints, and the result
        /// is a four-byte BOOL.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern bool LiveRoom_GetStreamProperties(
            string streamId,
            out VideoFrameBufferType outVideoFrameBufferType,
            out ColorSpacePrimitives outputColorSpace);

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_NativeStreamCanExportNextFrame();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_NativeStreamPreviewSetExportNextFrame(int videoViewId);

        public delegate void OpenMetadataPanelCallback(IntPtr streamId, float startXPos, float startYPos);

        /// <summary>
        /// Both overloads bind to the native export LiveRoom_IsNativeStreamCapturing, because
        /// without an EntryPoint the method name is used as the export name. This overload passes
        /// the StreamType as its int value.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_IsNativeStreamCapturing(StreamType type);

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_IsNativeStreamCapturing();

        [DllImport("Fennodex.LiveRoom.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LiveRoom_IsScreenShareCapturing();

        /// <summary>
        /// Two four-byte fields followed by a double make 16 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NDIMetadata
        {
            public UInt32 width;
            public UInt32 height;
            public double fps;
        };

        /// <summary>
        /// The metadata arrives by value, so the handler gets a copy. The delegate must stay
        /// referenced while the observer for its source is running.
        /// </summary>
        public delegate void NDIMetadataUpdatedCallbackInterop(NDIMetadata metadata);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamNDIMetadataObserver(
            string sourceId,
            NDIMetadataUpdatedCallbackInterop callback);

        /// <summary>
        /// Starts with the same fields as DeckLinkMetadata but has no displayMode. The two structs
        /// have different sizes and cannot stand in for each other.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OtherDeviceMetadata
        {
            public UInt32 width;
            public UInt32 height;
            public double fps;
            public ColorSpaceMatrix videoMatrix;
            public NativeStreamPixelFormat pixelFormat;
        };

        public delegate void OtherDeviceMetadataUpdatedCallbackInterop(OtherDeviceMetadata metadata);

        /// <summary>
        /// The DeckLink observer takes a handler that receives DeckLinkMetadata. The other-device
        /// observer below takes OtherDeviceMetadata instead, so each start import needs its
        /// matching delegate type.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamDeckLinkMetadataObserver(
            string sourceId,
            DeckLinkMetadataUpdatedCallbackInterop callback);

        public delegate void DeckLinkMetadataUpdatedCallbackInterop(DeckLinkMetadata metadata);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StartNativeStreamOtherDeviceMetadataObserver(
            string sourceId,
            OtherDeviceMetadataUpdatedCallbackInterop callback);

        /// <summary>
        /// Takes only the sourceId, as a temporary ANSI copy, and no callback.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_StopNativeStreamMetadataObserver(string sourceId);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern ColorSpaceMatrix LiveRoom_ColorSpaceGetYUVMatrixForPrimaries(
            ColorSpacePrimaries primaries);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern ColorSpacePrimitives LiveRoom_ColorSpaceGetFromPredefinedColorSpace(
            PredefinedColorSpace predefinedColorSpace);

        /// <summary>
        /// frameRate is a float here, while the other metadata structs use a double for fps. The
        /// native struct must match this width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VideoFrameMetadata
        {
            public UInt32 width;
            public UInt32 height;
            public float frameRate;
            public ColorSpacePrimaries colorSpacePrimaries;
            public ColorSpaceTransfer colorSpaceTransfer;
            public VideoFrameBufferType pixelFormat;
        };

        /// <summary>
        /// Holds two VideoFrameMetadata structs inline, one after the other, with the source data
        /// first and the display data second. No pointers are involved.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VideoFrameDisplayMetadata
        {
            public VideoFrameMetadata sourceData;
            public VideoFrameMetadata displayData;
        };

        public delegate void VideoFrameDisplayMetadataCallback(VideoFrameDisplayMetadata metadata);

        /// <summary>
        /// streamId is a raw pointer here, unlike the string ids taken elsewhere. The unsubscribe
        /// import below takes the same IntPtr type. The delegate must stay referenced until the
        /// unsubscribe call.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomSubscribeToStreamMetadata(
            IntPtr streamId,
            VideoFrameDisplayMetadataCallback callback);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoRoomUnsubscribeFromStreamMetadata(
            IntPtr streamId);

        /// <summary>
        /// Returns a native handle that Play and Destroy take back. After Destroy, the handle must
        /// not be passed to either call again.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern IntPtr LiveRoom_AudioResource_Load(string name);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern int LiveRoom_AudioResource_Play(IntPtr file, int deviceIndex);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_AudioResource_Destroy(IntPtr file);
      
        /// <summary>
        /// sessionId is a C# long, so it crosses as 64 bits. statusCode is a 32-bit int.
        /// </summary>
        public delegate void SdlConnectedToRoomCallback(int statusCode, long sessionId);
        /// <summary>
        /// roomName is a raw pointer that the marshaler neither allocates nor frees, so the caller
        /// manages that memory. server, port and roomID are temporary ANSI copies. The three room
        /// flags are one byte each, but streamOnly has no MarshalAs and is a four-byte BOOL, while
        /// streamOnly in LiveRoom_VideoRoomInit is one byte.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LiveRoom_ConnectToVideoRoom(
            string server, 
            string port,
            string roomID, 
            IntPtr roomName,
            [MarshalAs(UnmanagedType.U1)] bool isRoomPublic,
            [MarshalAs(UnmanagedType.U1)] bool isCurrentUserRoomOwner,
            [MarshalAs(UnmanagedType.U1)] bool isRoomMFA,
            [MarshalAs(UnmanagedType.FunctionPtr)] SdlConnectedToRoomCallback connectedToRoomCallback,
            bool streamOnly);

        /// <summary>
        /// The out parameter makes the marshaler copy the native struct back field by field,
        /// converting the one-byte bools. fontFamilyName comes back as a bare pointer.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_LoadDrawToolState(out DrawToolState state);

        /// <summary>
        /// Passed by value, so native code gets a copy, and any changes it makes are not seen by
        /// the caller.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_SetDrawToolState(DrawToolState state);

        /// <summary>
        /// Horizontal is 0, Vertical is 1 and Grid is 2.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_ThumbnailsWindowUpdateLayout(ThumbnailsLayout layout);

        /// <summary>
        /// Takes the same int videoViewId used by the other VideoView imports.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void LiveRoom_VideoViewQuit(int videoViewId);
    }
}
