/*
 * Wraps a native configuration library that stores typed values under string keys, and builds
 * typed settings objects for the app on top of it. The extern functions do the raw reads and
 * writes. GetPropertyString sizes a buffer, fills it and trims the nul padding. Most loaders read
 * each enum first as text through Enum.TryParse, then as a stored int, and only then use a
 * default. The stream settings classes share one piece of native state: each Load or Save sets a
 * custom config location, does all its reads or writes, then passes an empty string to it again,
 * so those calls must not interleave.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Fennodex.UI.NativeMethods
{
    public static partial class Configuration
    {
        /// <summary>
        /// Of the keys declared here, only the email, last-logged-email and tracking-id keys are
        /// read or written by the methods below; the others are for callers elsewhere.
        /// </summary>
        public static readonly String PushToTalkNotificationDisabledKey = "PushToTalk.NotificationDisabled";
        public static readonly String ScreenShareBitRateKey = "ScreenShare.BitRate";
        public static readonly String ScreenShareAudioChannelLayoutKey = "ScreenShare.AudioChannelLayout";
        public const string OPEN_FENNODEX_APP_PROTOCOL = "fennodex";
        public const string EMAIL_CONFIG_KEY = "email";
        public const string LAST_LOGGED_EMAIL_CONFIG_KEY = "lastLoggedEmail";
        public const string DEVICE_TRACKING_ID_KEY = "DeviceTrackingId";
        public const string DISPLAY_NAME_CONFIG_KEY = "displayName";
        public const string ROOM_ID_STREAM_ONLY_KEY = "room.Id";
        public const string ROOM_HASH_STREAM_ONLY_KEY = "room.Hash";
        public const string ROOMS__STREAM_ONLY_MODE_KEY = "Rooms.StreamOnlyMode";
        public const string CameraIndexKey = "CameraIndex";

        /// <summary>
        /// Each setter writes one typed value under key and returns the native result as a one-byte
        /// bool (UnmanagedType.I1), so false means the write was refused. The callers in this class
        /// do not check that result.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyString([In]string key, [In]string value);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyInt([In]string key, [In]int value);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyDouble([In]string key, [In]double value);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyBoolean([In]string key, [In][MarshalAs(UnmanagedType.I1)] Boolean value);
        /// <summary>
        /// For the array setters the native side gets only a pointer to the first element, so len
        /// is the only thing that tells it how many elements to read; it should match value.Length.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyStrings([In]string key, [In]string[] value, [In]int len);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyInts([In]string key, [In]int[] value, [In]int len);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyDoubles([In]string key, [In]double[] value, [In]int len);
        /// <summary>
        /// Booleans are marshalled as one-byte elements here to match the one-byte scalar form used
        /// by the single-value setter.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetPropertyBooleans([In]string key, [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] Boolean[] value, [In]int len);

        /// <summary>
        /// Getters report success through their return value. When it is false the out value or
        /// buffer must not be used, which is why every loader below checks the result before
        /// assigning. This one fills a caller-sized char buffer whose capacity is passed in
        /// valueLen.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyString([In]string key, [Out][MarshalAs(UnmanagedType.LPArray)] char[] value, [In]int valueLen);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyInt([In]string key, out int value);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyDouble([In]string key, out double value);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyBoolean([In]string key, [Out][MarshalAs(UnmanagedType.I1)] out Boolean value);
        /// <summary>
        /// The string array is marshalled in both directions, each element as an LPStr, with len
        /// giving the element count.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyStrings([In]string key, [In][Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] value, [In]int len, [In]int valueLen);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyInts([In]string key, [Out][MarshalAs(UnmanagedType.LPArray)] int[] value, [In]int len);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyDoubles([In]string key, [Out][MarshalAs(UnmanagedType.LPArray)] double[] value, [In]int len);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetPropertyBooleans([In]string key, [Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] Boolean[] value, [In]int len);

        /// <summary>
        /// The size queries run before the matching getter so the caller can allocate first.
        /// GetArrayPropertySize gives the element count. GetStringPropertySize reports len and
        /// valueLen, and GetPropertyString below uses only valueLen.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetArrayPropertySize([In]string key, out int len);
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_GetStringPropertySize([In]string key, out int len, out int valueLen);

        /// <summary>
        /// Selects the location that later reads and writes use. The choice persists on the native
        /// side until it is changed again, so each stream loader and saver below sets it first and
        /// passes an empty string again at the end.
        /// </summary>
        [DllImport("Fennodex.Configuration.dll")]
        [return: MarshalAs(UnmanagedType.I1)] public static extern bool Configuration_SetCustomConfigLocation([In]string customConfigLocation);

        /// <summary>
        /// Gathers login and host details into a ConnectionInfo. Missing keys become empty strings
        /// or the hard-coded defaults. The tracking id is created and stored on first use, so this
        /// method can write to the store as well as read it.
        /// </summary>
        public static ConnectionInfo GetConnectionInfo()
        {
            // Device configuration
            var loggedEmail = GetPropertyString(UI.NativeMethods.Configuration.EMAIL_CONFIG_KEY, "");
            var lastLoggedEmail = GetPropertyString(UI.NativeMethods.Configuration.LAST_LOGGED_EMAIL_CONFIG_KEY, "");

            var trackingId = GetPropertyString(DEVICE_TRACKING_ID_KEY, "");

            // A stored id is reused only if it parses as a GUID; an empty or malformed value such
            // as "abc" is replaced. The check short-circuits, so TryParse is never called with an
            // empty string.
            if(string.IsNullOrEmpty(trackingId) || !Guid.TryParse(trackingId, out var guid))
            {
                // The new GUID is written back so later calls return the same id. If that write
                // fails, the fresh value is still returned, but only for this call.
                guid = Guid.NewGuid();
                trackingId = guid.ToString();
                Configuration_SetPropertyString(DEVICE_TRACKING_ID_KEY, trackingId);
            }

            var app = Application.Current as Fennodex.UI.App;
            // A host set on the running App through TempHostServer takes precedence. Only when it
            // is null does the stored host, or failing that the built-in default, apply.
            var hostName = app.TempHostServer ?? GetPropertyString(HOST_SERVER_CONFIG_KEY, "app.streamhost.example");
            // The port is kept as text with no numeric check, so a stored value such as "abc" is
            // returned unchanged.
            var hostPort = GetPropertyString(HOST_PORT_CONFIG_KEY, "443");
            // The sub-domain is everything before the first dot: "app.streamhost.example" gives
            // "app". A name with no dot, such as "localhost", is used whole, and an empty host
            // name gives an empty sub-domain.
            var dotIndex = hostName.IndexOf(".");
            var hostNameSubDomain = dotIndex < 0 ? hostName : hostName.Substring(0, dotIndex);
            return new ConnectionInfo
            {
                Email = loggedEmail,
                LastLoggedEmail = lastLoggedEmail,
                TrackingID = trackingId,
                HostName = hostName,
                HostNameSubDomain = hostNameSubDomain,
                HostPort = hostPort
            };
        }

        /// <summary>
        /// Reads a string in two native calls: a size query, then a copy into a buffer of that
        /// size. If either call fails, defaultValue is returned unchanged, so a missing key and a
        /// native error look the same to callers. If both calls succeed, the stored text is
        /// returned even when it is empty; defaultValue is used only on failure.
        /// </summary>
        public static string GetPropertyString(string key, string defaultValue = "")
        {
            string retVal = defaultValue;
            int len, valueLen;

            bool success = Configuration_GetStringPropertySize(key, out len, out valueLen);
            if (success == false)
            {
                return retVal;
            }

            // One slot beyond valueLen is allocated, left zero and not reported as capacity, so
            // the buffer always ends with at least one nul. For example, valueLen 5 gives a 6-char
            // buffer.
            var buffer = new char[valueLen + 1];
            success = Configuration_GetPropertyString(key, buffer, valueLen);
            if (success == false)
            {
                return retVal;
            }

            // new string(char[]) keeps every element, so unused trailing slots come back as nul
            // characters, and TrimEnd strips them. Nul characters inside the text are kept.
            retVal = new string(buffer);
            return retVal.TrimEnd('\0');
        }

        #region Nested configuration classes
        /// <summary>
        /// Maps the three camera presets to fixed capture sizes and back again. The reverse mapping
        /// looks only at width, which is enough to round-trip all three presets: High with 1920,
        /// Medium with 1280, Low with 640.
        /// </summary>
        public class DeviceQualityPreset
        {

            public enum QualityPreset
            {
                Low,
                Medium,
                High
            }

            /// <summary>
            /// Low and Medium both use 30 fps; only High uses 60.
            /// </summary>
            private const int DefaultFPS = 30;
            private const int MaxQualityFPS = 60;

            private const int MaxQualityWidth = 1920;
            private const int MaxQualityHeight = 1080;

            private const int MediumQualityWidth = 1280;
            private const int MediumQualityHeight = 720;

            private const int LowQualityWidth = 640;
            private const int LowQualityHeight = 480;

            /// <summary>
            /// A value outside the enum, for example (QualityPreset)7, falls to the default branch
            /// and gets Medium's 1280x720 at 30 fps. That default label is also what ensures all
            /// three out parameters are assigned on every path.
            /// </summary>
            public static void GetCameraPropertiesFromQualityPreset(QualityPreset preset, out int width, out int height, out int fps)
            {
                switch (preset)
                {
                    case QualityPreset.High:
                        width = MaxQualityWidth;
                        height = MaxQualityHeight;
                        fps = MaxQualityFPS;
                        break;

                    case QualityPreset.Low:
                        width = LowQualityWidth;
                        height = LowQualityHeight;
                        fps = DefaultFPS;
                        break;

                    case QualityPreset.Medium:
                    default:
                        width = MediumQualityWidth;
                        height = MediumQualityHeight;
                        fps = DefaultFPS;
                        break;

                }
            }

            /// <summary>
            /// Only exact widths match. 1920 gives High and 640 gives Low; every other value, such
            /// as 1280, 800 or 0, gives Medium.
            /// </summary>
            public static QualityPreset GetCameraQualityPresetFromTargetWidth(int width)
            {
                switch (width)
                {
                    case MaxQualityWidth:
                        return QualityPreset.High;

                    case LowQualityWidth:
                        return QualityPreset.Low;

                    case MediumQualityWidth:
                    default:
                        return QualityPreset.Medium;

                }
            }
        }

        /// <summary>
        /// Holds one set of stream output settings and loads or saves them under a fixed set of
        /// keys. The properties have private setters, so an instance gets values only from the
        /// constructor or LoadWithDefaults. Save is static and takes every value as an argument
        /// rather than from an instance.
        /// </summary>
        public class NativeStreamDeckLinkConfiguration
        {
            private const string NativeStreamDeckLinkDeviceIdConfigKey = "NativeStream.DeckLink.DeviceId";
            private const string NativeStreamDeckLinkConnectionTypeConfigKey = "NativeStream.DeckLink.ConnectionType";
            private const string NativeStreamDeckLinkDisplayModeConfigKey = "NativeStream.DeckLink.DisplayMode";
            private const string NativeStreamDeckLinkPixelFormatConfigKey = "NativeStream.DeckLink.PixelFormat";
            private const string NativeStreamDeckLinkChannelLayoutConfigKey = "NativeStream.DeckLink.ChannelLayout";
            private const string NativeStreamDeckLinkColorSpacePrimariesConfigKey = "NativeStream.DeckLink.ColorSpace.Primaries";
            private const string NativeStreamDeckLinkColorSpaceMatrixConfigKey = "NativeStream.DeckLink.ColorSpace.Matrix";
            private const string NativeStreamDeckLinkColorSpaceRangeConfigKey = "NativeStream.DeckLink.ColorSpace.Range";
            private const string NativeStreamDeckLinkColorSpaceTransferConfigKey = "NativeStream.DeckLink.ColorSpace.Transfer";
            private const string NativeStreamDeckLinkAllowAproxGammaConfigKey = "NativeStream.DeckLink.AllowAproxGamma";
            private const string NativeStreamDeckLinkEnablePixelWeaveScalingConfigKey = "NativeStream.DeckLink.EnablePixelWeaveScaling";
            private const string NativeStreamDeckLinkBitRateConfigKey = "NativeStream.DeckLink.BitRate";
            private const string NativeStreamDeckLinkDeviceNameConfigKey = "NativeStream.DeckLink.DeviceName";

            /// <summary>
            /// Sets every property except EnablePixelWeaveScaling and DeviceName, which stay false
            /// and null.
            /// </summary>
            public NativeStreamDeckLinkConfiguration(ulong deviceId, LiveRoomInterface.DeckLinkConnectionType connectionType, LiveRoomInterface.NativeStreamDisplayMode displayMode, LiveRoomInterface.NativeStreamPixelFormat pixelFormat, LiveRoomInterface.NativeStreamAudioChannelLayout audioChannelLayout, ColorSpacePrimitives colorSpace, bool allowApproximateGamma, int bitRate)
            {
                DeviceId = deviceId;
                ConnectionType = connectionType;
                DisplayMode = displayMode;
                PixelFormat = pixelFormat;
                AudioChannelLayout = audioChannelLayout;
                ColorSpace = colorSpace;
                AllowApproximateGamma = allowApproximateGamma;
                BitRate = bitRate;
            }

            /// <summary>
            /// Used by LoadWithDefaults, which fills each property itself after construction.
            /// </summary>
            public NativeStreamDeckLinkConfiguration()
            {
            }

            public ulong DeviceId { get; private set; }
            public LiveRoomInterface.DeckLinkConnectionType ConnectionType { get; private set; }
            public LiveRoomInterface.NativeStreamDisplayMode DisplayMode { get; private set; }
            public LiveRoomInterface.NativeStreamPixelFormat PixelFormat { get; private set; }
            public LiveRoomInterface.NativeStreamAudioChannelLayout AudioChannelLayout { get; private set; }
            public ColorSpacePrimitives ColorSpace { get; private set; }
            public bool AllowApproximateGamma { get; private set; }
            public bool EnablePixelWeaveScaling { get; private set; }
            public int BitRate { get; private set; }
            public string DeviceName { get; private set; }

            /// <summary>
            /// Calls LoadWithDefaults with fixed fallbacks, including bit rate 1000, an empty
            /// device name and true for both flags, and leaves customConfigFilePath at its empty
            /// default. The default color space is fetched from the native layer on every call,
            /// even when the stored color space turns out to be complete.
            /// </summary>
            public static NativeStreamDeckLinkConfiguration Load()
            {
                var defColorSpace = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4);
                return LoadWithDefaults("", 1000, 
                    LiveRoomInterface.DeckLinkConnectionType.HDMI,
                    LiveRoomInterface.NativeStreamDisplayMode.DisplayModeNTSC,
                    LiveRoomInterface.NativeStreamPixelFormat.YUV420P8,
                    defColorSpace,
                    true,
                    true,
                    LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo);
            }

            /// <summary>
            /// Each setting is read independently, so a missing or unreadable key falls back to its
            /// own default without affecting the others. The four color-space parts are the
            /// exception: they are used all together or not at all.
            /// </summary>
            public static NativeStreamDeckLinkConfiguration LoadWithDefaults(string defDeviceName, int defBitRate,
                LiveRoomInterface.DeckLinkConnectionType defConnection,
                LiveRoomInterface.NativeStreamDisplayMode defDisplayMode,
                LiveRoomInterface.NativeStreamPixelFormat defPixelFormat,
                ColorSpacePrimitives defColorspace,
                bool defAllowApproximateGamma,
                bool defEnablePixelWeaveScaling,
                LiveRoomInterface.NativeStreamAudioChannelLayout defAudioChannelLayout,
                string customConfigFilePath="")
            {
                // This must run before any read, because every getter below resolves against this
                // location until the reset just before the return.
                Configuration_SetCustomConfigLocation(customConfigFilePath);
                var configuration = new NativeStreamDeckLinkConfiguration();
                // DeviceId is stored as the text of the 64-bit id. With no stored value it stays
                // 0, since no default id is taken.
                if (ulong.TryParse(GetPropertyString(NativeStreamDeckLinkDeviceIdConfigKey), out ulong deviceId))
                {
                    configuration.DeviceId = deviceId;
                }
                // Enum settings are tried first as text, which Enum.TryParse accepts either as a
                // member name or as a number. If the string read fails or does not parse, the same
                // key is read as an int, the form Save writes. Only when both fail is the default
                // used. Neither path checks the range, so an unknown number becomes an undefined
                // enum value.
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkConnectionTypeConfigKey), out LiveRoomInterface.DeckLinkConnectionType connectionType))
                {
                    configuration.ConnectionType = connectionType;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkConnectionTypeConfigKey, out int connectionIntType))
                {
                    configuration.ConnectionType = (LiveRoomInterface.DeckLinkConnectionType)connectionIntType;
                }
                else
                {
                    configuration.ConnectionType = defConnection;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkDisplayModeConfigKey), out LiveRoomInterface.NativeStreamDisplayMode displayMode))
                {
                    configuration.DisplayMode = displayMode;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkDisplayModeConfigKey, out int displayIntMode))
                {
                    configuration.DisplayMode = (LiveRoomInterface.NativeStreamDisplayMode)displayIntMode;
                }
                else
                {
                    configuration.DisplayMode = defDisplayMode;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkPixelFormatConfigKey), out LiveRoomInterface.NativeStreamPixelFormat pixelFormat))
                {
                    configuration.PixelFormat = pixelFormat;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkPixelFormatConfigKey, out int pixelIntMode))
                {
                    configuration.PixelFormat = (LiveRoomInterface.NativeStreamPixelFormat)pixelIntMode;
                }
                else
                {
                    configuration.PixelFormat = defPixelFormat;
                }
                // Booleans have no text path. They are read only through the typed getter, and the
                // out value is used only when the call succeeds.
                if (Configuration_GetPropertyBoolean(NativeStreamDeckLinkAllowAproxGammaConfigKey, out bool allowApproxGamma))
                {
                    configuration.AllowApproximateGamma = allowApproxGamma;
                }
                else
                {
                    configuration.AllowApproximateGamma = defAllowApproximateGamma;
                }

                if (Configuration_GetPropertyBoolean(NativeStreamDeckLinkEnablePixelWeaveScalingConfigKey, out bool enablePixelWeaveScaling))
                {
                    configuration.EnablePixelWeaveScaling = enablePixelWeaveScaling;
                }
                else
                {
                    configuration.EnablePixelWeaveScaling = defEnablePixelWeaveScaling;
                }

                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkChannelLayoutConfigKey), out LiveRoomInterface.NativeStreamAudioChannelLayout channelLayout))
                {
                    configuration.AudioChannelLayout = channelLayout;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkChannelLayoutConfigKey, out int channelLayoutInt))
                {
                    configuration.AudioChannelLayout = (LiveRoomInterface.NativeStreamAudioChannelLayout)channelLayoutInt;
                }
                else
                {
                    configuration.AudioChannelLayout = defAudioChannelLayout;
                }

                // The bit rate is read only as an int. A stored 0 counts as a real value and
                // replaces defBitRate.
                if (Configuration_GetPropertyInt(NativeStreamDeckLinkBitRateConfigKey, out int bitRate))
                {
                    configuration.BitRate = bitRate;
                }
                else
                {
                    configuration.BitRate = defBitRate;
                }

                // The four color-space parts are collected into a separate value first. If any one
                // of them is missing, errorInConfig discards all four and the whole default is
                // used, so stored and default parts are never mixed. For example, stored primaries
                // and matrix with no range gives defColorspace entirely.
                var getColorSpace = new ColorSpacePrimitives();
                bool errorInConfig = false;
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkColorSpacePrimariesConfigKey), out ColorSpacePrimaries primaries))
                {
                    getColorSpace.Primaries = primaries;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkColorSpacePrimariesConfigKey, out int primariesInt))
                {
                    getColorSpace.Primaries = (ColorSpacePrimaries)primariesInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkColorSpaceMatrixConfigKey), out ColorSpaceMatrix matrix))
                {
                    getColorSpace.Matrix = matrix;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkColorSpaceMatrixConfigKey, out int matrixInt))
                {
                    getColorSpace.Matrix = (ColorSpaceMatrix)matrixInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkColorSpaceRangeConfigKey), out ColorSpaceRange range))
                {
                    getColorSpace.Range = range;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkColorSpaceRangeConfigKey, out int rangeInt))
                {
                    getColorSpace.Range = (ColorSpaceRange)rangeInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamDeckLinkColorSpaceTransferConfigKey), out ColorSpaceTransfer transfer))
                {
                    getColorSpace.Transfer = transfer;
                }
                else if (Configuration_GetPropertyInt(NativeStreamDeckLinkColorSpaceTransferConfigKey, out int transferInt))
                {
                    getColorSpace.Transfer = (ColorSpaceTransfer)transferInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (errorInConfig)
                {
                    configuration.ColorSpace = defColorspace;
                }
                else
                {
                    configuration.ColorSpace = getColorSpace;
                }

                // DeviceName relies on GetPropertyString's own fallback, so defDeviceName applies
                // only when the read fails, not when the stored name is empty.
                configuration.DeviceName = GetPropertyString(NativeStreamDeckLinkDeviceNameConfigKey, defDeviceName);
                // Runs only after every read, so later calls elsewhere do not keep using
                // customConfigFilePath.
                Configuration_SetCustomConfigLocation("");
                return configuration;
            }

            /// <summary>
            /// Writes every setting to the given location, then resets it. Enums are stored as
            /// their int values, which the loader reads back through its int fallback. A null
            /// deviceId leaves any stored id untouched. A null deviceName is stored as an empty
            /// string, which a later successful read returns as empty instead of falling back to
            /// the default.
            /// </summary>
            public static void Save(ulong? deviceId, string deviceName, int bitRate, LiveRoomInterface.DeckLinkConnectionType connectionType, LiveRoomInterface.NativeStreamDisplayMode displayMode, LiveRoomInterface.NativeStreamPixelFormat pixelFormat, ColorSpacePrimitives colorSpace, bool allowApproximateGamma, bool enablePixelWeaveScaling, LiveRoomInterface.NativeStreamAudioChannelLayout audioChannelLayout, string customConfigLocation = "")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                if (deviceId != null)
                {
                    // The id is stored as decimal text, the form that ulong.TryParse in
                    // LoadWithDefaults reads back.
                    Configuration_SetPropertyString(NativeStreamDeckLinkDeviceIdConfigKey, deviceId.Value.ToString());
                }
                Configuration_SetPropertyString(NativeStreamDeckLinkDeviceNameConfigKey, deviceName ?? "");
                Configuration_SetPropertyInt(NativeStreamDeckLinkConnectionTypeConfigKey, (int)connectionType);
                Configuration_SetPropertyInt(NativeStreamDeckLinkDisplayModeConfigKey, (int)displayMode);
                Configuration_SetPropertyInt(NativeStreamDeckLinkPixelFormatConfigKey, (int)pixelFormat);
                Configuration_SetPropertyInt(NativeStreamDeckLinkChannelLayoutConfigKey, (int)audioChannelLayout);
                Configuration_SetPropertyInt(NativeStreamDeckLinkColorSpacePrimariesConfigKey, (int)colorSpace.Primaries);
                Configuration_SetPropertyInt(NativeStreamDeckLinkColorSpaceMatrixConfigKey, (int)colorSpace.Matrix);
                Configuration_SetPropertyInt(NativeStreamDeckLinkColorSpaceRangeConfigKey, (int)colorSpace.Range);
                Configuration_SetPropertyInt(NativeStreamDeckLinkColorSpaceTransferConfigKey, (int)colorSpace.Transfer);
                Configuration_SetPropertyBoolean(NativeStreamDeckLinkAllowAproxGammaConfigKey, allowApproximateGamma);
                Configuration_SetPropertyBoolean(NativeStreamDeckLinkEnablePixelWeaveScalingConfigKey, enablePixelWeaveScaling);
                Configuration_SetPropertyInt(NativeStreamDeckLinkBitRateConfigKey, bitRate);
                Configuration_SetCustomConfigLocation("");
            }
        }

        /// <summary>
        /// Holds network source settings. Unlike the other stream loaders, Load takes no defaults:
        /// any key that cannot be read leaves its property at the type's default (0, 0.0 or the
        /// enum's zero value), and the source name becomes an empty string.
        /// </summary>
        public class NativeStreamNDIConfiguration
        {
            private const string NativeStreamNDISourceNameConfigKey = "NativeStream.NDI.SourceName";
            private const string NativeStreamNDIBandwidthConfigKey = "NativeStream.NDI.Bandwidth";
            private const string NativeStreamNDIQualityConfigKey = "NativeStream.NDI.Quality";
            private const string NativeStreamNDIPixelFormatConfigKey = "NativeStream.NDI.PixelFormat";
            private const string NativeStreamNDIColorSpaceRangeConfigKey = "NativeStream.NDI.ColorSpaceRange";
            private const string NativeStreamNDIFpsConfigKey = "NativeStream.NDI.Fps";
            private const string NativeStreamNDIBitrateConfigKey = "NativeStream.NDI.BitRate";

            public string SourceName { get; private set; }
            public int Quality { get; private set; }
            public double Fps { get; private set; }
            public int BitRate { get; private set; }
            public LiveRoomInterface.NDISourceBandwidth NetworkBandwidth { get; private set; }
            public LiveRoomInterface.NDIPixelFormat ColorFormat { get; private set; }
            public ColorSpaceRange ColorSpaceRange { get; private set; }

            public static NativeStreamNDIConfiguration Load(string customConfigLocation="")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                var configuration = new NativeStreamNDIConfiguration();
                configuration.SourceName = GetPropertyString(NativeStreamNDISourceNameConfigKey, "");
                if (Configuration_GetPropertyInt(NativeStreamNDIQualityConfigKey, out int quality))
                {
                    configuration.Quality = quality;
                }
                if (Configuration_GetPropertyDouble(NativeStreamNDIFpsConfigKey, out double fps))
                {
                    configuration.Fps = fps;
                }
                if (Configuration_GetPropertyInt(NativeStreamNDIBitrateConfigKey, out int bitRate))
                {
                    configuration.BitRate = bitRate;
                }
                // Bandwidth and pixel format use the text-then-int order; if both reads fail, the
                // property keeps its zero value.
                if (Enum.TryParse(GetPropertyString(NativeStreamNDIBandwidthConfigKey), out LiveRoomInterface.NDISourceBandwidth bandwidth))
                {
                    configuration.NetworkBandwidth = bandwidth;
                }
                else if (Configuration_GetPropertyInt(NativeStreamNDIBandwidthConfigKey, out int bandwidthInt))
                {
                    configuration.NetworkBandwidth = (LiveRoomInterface.NDISourceBandwidth)bandwidthInt;
                }
                if (Enum.TryParse(GetPropertyString(NativeStreamNDIPixelFormatConfigKey), out LiveRoomInterface.NDIPixelFormat pixelFormat))
                {
                    configuration.ColorFormat = pixelFormat;
                }
                else if (Configuration_GetPropertyInt(NativeStreamNDIPixelFormatConfigKey, out int pixelFormatInt))
                {
                    configuration.ColorFormat = (LiveRoomInterface.NDIPixelFormat)pixelFormatInt;
                }
                // The color-space range has no text path here, unlike the other enums in this
                // loader, so it is read only as a stored int.
                if (Configuration_GetPropertyInt(NativeStreamNDIColorSpaceRangeConfigKey, out int colorSpaceRangeInt))
                {
                    configuration.ColorSpaceRange = (ColorSpaceRange)colorSpaceRangeInt;
                }
                Configuration_SetCustomConfigLocation("");
                return configuration;
            }

            /// <summary>
            /// Writes all seven values between setting and resetting the location. sourceName is
            /// written exactly as given, and fps as a double, matching the double read in Load.
            /// </summary>
            public static void Save(string sourceName, int quality, double fps, int bitRate, LiveRoomInterface.NDISourceBandwidth networkBandwidth, LiveRoomInterface.NDIPixelFormat colorFormat, ColorSpaceRange colorSpaceRange, string customConfigLocation = "")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                Configuration_SetPropertyString(NativeStreamNDISourceNameConfigKey, sourceName);
                Configuration_SetPropertyInt(NativeStreamNDIQualityConfigKey, quality);
                Configuration_SetPropertyDouble(NativeStreamNDIFpsConfigKey, fps);
                Configuration_SetPropertyInt(NativeStreamNDIBitrateConfigKey, bitRate);
                Configuration_SetPropertyInt(NativeStreamNDIBandwidthConfigKey, (int)networkBandwidth);
                Configuration_SetPropertyInt(NativeStreamNDIPixelFormatConfigKey, (int)colorFormat);
                Configuration_SetPropertyInt(NativeStreamNDIColorSpaceRangeConfigKey, (int)colorSpaceRange);
                Configuration_SetCustomConfigLocation("");
            }
        }

        /// <summary>
        /// Settings for a file or URL source. The instance's SelectionType picks the key prefix, so
        /// instances with different selection types read and write separate key sets. Save is an
        /// instance method for that reason: it needs the prefix of the instance it is called on.
        /// </summary>
        public class NativeStreamFileConfiguration
        {
            private LiveRoomInterface.FileSelectionType SelectionType { get; }

            /// <summary>
            /// Keys depend on the selection type. LocalFile uses the "NativeStream.File" prefix and
            /// every other value uses "NativeStream.URL". For example, URL's path key is
            /// "NativeStream.URL.Path".
            /// </summary>
            private string NativeStreamPrefixConfigKey { get => SelectionType == LiveRoomInterface.FileSelectionType.LocalFile ? "NativeStream.File" : "NativeStream.URL"; }

            /// <summary>
            /// The key properties are recomputed from the prefix on each access; a LocalFile
            /// instance, for example, gets "NativeStream.File.Fps".
            /// </summary>
            public string NativeStreamFilePathConfigKey { get => NativeStreamPrefixConfigKey + ".Path"; }
            public string NativeStreamFileQualityConfigKey { get => NativeStreamPrefixConfigKey + ".Quality"; }
            public string NativeStreamFilePixelFormatConfigKey { get => NativeStreamPrefixConfigKey + ".PixelFormat"; }
            public string NativeStreamFileFpsConfigKey { get => NativeStreamPrefixConfigKey + ".Fps"; }
            public string NativeStreamFileAudioSampleRateConfigKey { get => NativeStreamPrefixConfigKey + ".AudioSampleRate"; }
            public string NativeStreamFileAudioChannelsConfigKey { get => NativeStreamPrefixConfigKey + ".AudioChannels"; }
            public string NativeStreamFileBitRateConfigKey { get => NativeStreamPrefixConfigKey + ".BitRate"; }
            public String NativeStreamFilePlaybackPrivilegesConfigKey { get => NativeStreamPrefixConfigKey + ".PlaybackPrivileges"; }
            public string NativeStreamFileUseHardwareAccelerationConfigKey { get => NativeStreamPrefixConfigKey + ".UseHardwareAcceleration"; }

            public string Path { get; private set; }
            public int Quality { get; private set; }
            public LiveRoomInterface.NativeStreamPixelFormat PixelFormat { get; private set; }
            public double Fps { get; private set; }
            public int AudioSampleRate { get; private set; }
            public LiveRoomInterface.NativeStreamAudioChannelLayout AudioChannels { get; private set; }
            public int BitRate { get; private set; }
            public LiveRoomInterface.PlaybackControlPrivileges PlaybackPrivileges { get; private set; }
            public bool UseHardwareAcceleration { get; private set; }

            public NativeStreamFileConfiguration(LiveRoomInterface.FileSelectionType selectionType)
            {
                SelectionType = selectionType;
            }

            /// <summary>
            /// Creates the instance before any read because the key names come from it. Values with
            /// no stored entry keep zero defaults, except Path, which becomes an empty string, and
            /// UseHardwareAcceleration, which is set to false explicitly.
            /// </summary>
            public static NativeStreamFileConfiguration Load(LiveRoomInterface.FileSelectionType selectionType, string customConfigLocation="")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                var configuration = new NativeStreamFileConfiguration(selectionType);
                configuration.Path = GetPropertyString(configuration.NativeStreamFilePathConfigKey, "");
                if (Configuration_GetPropertyInt(configuration.NativeStreamFileQualityConfigKey, out int quality))
                {
                    configuration.Quality = quality;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamFilePixelFormatConfigKey), out LiveRoomInterface.NativeStreamPixelFormat pixelFormat))
                {
                    configuration.PixelFormat = pixelFormat;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamFilePixelFormatConfigKey, out int pixelFormatInt))
                {
                    configuration.PixelFormat = (LiveRoomInterface.NativeStreamPixelFormat)pixelFormatInt;
                }
                if (Configuration_GetPropertyDouble(configuration.NativeStreamFileFpsConfigKey, out double fps))
                {
                    configuration.Fps = fps;
                }
                if (Configuration_GetPropertyInt(configuration.NativeStreamFileAudioSampleRateConfigKey, out int audioSampleRate))
                {
                    configuration.AudioSampleRate = audioSampleRate;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamFileAudioChannelsConfigKey), out LiveRoomInterface.NativeStreamAudioChannelLayout channels))
                {
                    configuration.AudioChannels = channels;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamFileAudioChannelsConfigKey, out int channelsInt))
                {
                    configuration.AudioChannels = (LiveRoomInterface.NativeStreamAudioChannelLayout)channelsInt;
                }
                if (Configuration_GetPropertyInt(configuration.NativeStreamFileBitRateConfigKey, out int bitRate))
                {
                    configuration.BitRate = bitRate;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamFilePlaybackPrivilegesConfigKey), out LiveRoomInterface.PlaybackControlPrivileges privileges))
                {
                    configuration.PlaybackPrivileges = privileges;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamFilePlaybackPrivilegesConfigKey, out int privilegesInt))
                {
                    configuration.PlaybackPrivileges = (LiveRoomInterface.PlaybackControlPrivileges)privilegesInt;
                }
                // This is the only setting in this loader with an explicit fallback branch.
                if (Configuration_GetPropertyBoolean(configuration.NativeStreamFileUseHardwareAccelerationConfigKey, out bool useHardwareAcceleration))
                {
                    configuration.UseHardwareAcceleration = useHardwareAcceleration;
                }
                else
                {
                    configuration.UseHardwareAcceleration = false;
                }
                Configuration_SetCustomConfigLocation("");
                return configuration;
            }

            /// <summary>
            /// Writes to the keys of this instance's selection type, so Save called on an instance
            /// built for URL writes the URL keys whatever path is passed.
            /// </summary>
            public void Save(string path, int quality, double fps, int bitRate, LiveRoomInterface.NativeStreamPixelFormat pixelFormat, int audioSampleRate, LiveRoomInterface.NativeStreamAudioChannelLayout audioChannels, LiveRoomInterface.PlaybackControlPrivileges playbackPrivileges, bool useHardwareAcceleration, string customConfigLocation = "")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                Configuration_SetPropertyString(NativeStreamFilePathConfigKey, path);
                Configuration_SetPropertyInt(NativeStreamFileQualityConfigKey, quality);
                Configuration_SetPropertyDouble(NativeStreamFileFpsConfigKey, fps);
                Configuration_SetPropertyInt(NativeStreamFilePixelFormatConfigKey, (int)pixelFormat);
                Configuration_SetPropertyInt(NativeStreamFileAudioSampleRateConfigKey, audioSampleRate);
                Configuration_SetPropertyInt(NativeStreamFileAudioChannelsConfigKey, (int)audioChannels);
                Configuration_SetPropertyInt(NativeStreamFileBitRateConfigKey, bitRate);
                Configuration_SetPropertyInt(NativeStreamFilePlaybackPrivilegesConfigKey, (int)playbackPrivileges);
                Configuration_SetPropertyBoolean(NativeStreamFileUseHardwareAccelerationConfigKey, useHardwareAcceleration);
                Configuration_SetCustomConfigLocation("");
            }
        }

        /// <summary>
        /// Like the file settings class, it chooses its key set from the selection type stored in
        /// the instance, so Load and Save must use the same selection type for values to
        /// round-trip.
        /// </summary>
        public class NativeStreamDeviceConfiguration
        {
            private LiveRoomInterface.DeviceSelectionType SelectionType { get; }

            /// <summary>
            /// AnyDevice uses the "NativeStream.Device" prefix and every other selection type uses
            /// "NativeStream.Elgato". For example, the Elgato fps key is "NativeStream.Elgato.Fps".
            /// </summary>
            private string NativeStreamPrefixConfigKey { get => SelectionType == LiveRoomInterface.DeviceSelectionType.AnyDevice ? "NativeStream.Device" : "NativeStream.Elgato"; }

            public string NativeStreamDeviceCameraNameConfigKey { get => NativeStreamPrefixConfigKey + ".CameraName"; }
            public string NativeStreamDeviceMicNameConfigKey { get => NativeStreamPrefixConfigKey + ".MicName"; }
            public string NativeStreamDeviceFpsConfigKey { get => NativeStreamPrefixConfigKey + ".Fps"; }
            public string NativeStreamDeviceBitRateConfigKey { get => NativeStreamPrefixConfigKey + ".BitRate"; }
            public string NativeStreamDeviceCameraQualityConfigKey { get => NativeStreamPrefixConfigKey + ".Quality"; }
            public string NativeStreamDevicePixelFormatConfigKey { get => NativeStreamPrefixConfigKey + ".PixelFormat"; }
            public string NativeStreamDeviceChannelLayoutConfigKey { get => NativeStreamPrefixConfigKey + ".ChannelLayout"; }
            public string NativeStreamDeviceColorSpacePrimariesConfigKey { get => NativeStreamPrefixConfigKey + ".ColorSpace.Primaries"; }
            public string NativeStreamDeviceColorSpaceMatrixConfigKey { get => NativeStreamPrefixConfigKey + ".ColorSpace.Matrix"; }
            public string NativeStreamDeviceColorSpaceRangeConfigKey { get => NativeStreamPrefixConfigKey + ".ColorSpace.Range"; }
            public string NativeStreamDeviceColorSpaceTransferConfigKey { get => NativeStreamPrefixConfigKey + ".ColorSpace.Transfer"; }

            public string CameraName { get; private set; }
            public string MicName { get; private set; }
            public int BitRate { get; private set; }
            public Double Fps { get; private set; }
            public int Quality { get; private set; }
            public LiveRoomInterface.NativeStreamPixelFormat PixelFormat { get; private set; }
            public LiveRoomInterface.NativeStreamAudioChannelLayout AudioChannelLayout { get; private set; }
            public ColorSpacePrimitives ColorSpace { get; private set; }

            public NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType selectionType)
            {
                SelectionType = selectionType;
            }

            /// <summary>
            /// Delegates to LoadWithDefaults with quality 720, bit rate 1000, 30 fps, empty camera
            /// and mic names and a predefined default color space, and passes customConfigLocation
            /// through unchanged.
            /// </summary>
            public static NativeStreamDeviceConfiguration Load(LiveRoomInterface.DeviceSelectionType selectionType, string customConfigLocation = "")
            {
                var defColorSpace = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4);
                return LoadWithDefaults(selectionType, "", "",
                    720,
                    1000,
                    30,
                    LiveRoomInterface.NativeStreamPixelFormat.YUV420P8,
                    defColorSpace,
                    LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo,
                    customConfigLocation);
            }

            /// <summary>
            /// Reads each setting with its own fallback, following the same
            /// text-then-int-then-default order as the other LoadWithDefaults above.
            /// </summary>
            public static NativeStreamDeviceConfiguration LoadWithDefaults(LiveRoomInterface.DeviceSelectionType selectionType,
                    string defCameraName, string defMicName, 
                    int defQuality, 
                    int defBitRate, 
                    int defFps, 
                    LiveRoomInterface.NativeStreamPixelFormat defPixelFormat,
                    ColorSpacePrimitives defColorspace,
                    LiveRoomInterface.NativeStreamAudioChannelLayout defAudioChannelLayout,
                    string customConfigFilePath = "")
            {
                Configuration_SetCustomConfigLocation(customConfigFilePath);
                var configuration = new NativeStreamDeviceConfiguration(selectionType);
                // Camera and mic names rely on GetPropertyString's default parameter, so
                // defCameraName and defMicName apply only when the read fails.
                configuration.CameraName = GetPropertyString(configuration.NativeStreamDeviceCameraNameConfigKey, defCameraName);
                configuration.MicName = GetPropertyString(configuration.NativeStreamDeviceMicNameConfigKey, defMicName);
                // Quality and bit rate are read only as ints, so a stored 0 takes precedence over
                // the default.
                if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceCameraQualityConfigKey, out int quality))
                {
                    configuration.Quality = quality;
                }
                else
                {
                    configuration.Quality = defQuality;
                }
                if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceBitRateConfigKey, out int bitRate))
                {
                    configuration.BitRate = bitRate;
                }
                else
                {
                    configuration.BitRate = defBitRate;
                }
                // Fps is stored as a double; the int default is widened, so 30 becomes 30.0.
                if (Configuration_GetPropertyDouble(configuration.NativeStreamDeviceFpsConfigKey, out double fps))
                {
                    configuration.Fps = fps;
                }
                else
                {
                    configuration.Fps = defFps;
                }
                // The pixel format and channel layout follow the text, then int, then default
                // order used for every enum here.
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDevicePixelFormatConfigKey), out LiveRoomInterface.NativeStreamPixelFormat pixelFormat))
                {
                    configuration.PixelFormat = pixelFormat;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamDevicePixelFormatConfigKey, out int pixelFormatInt))
                {
                    configuration.PixelFormat = (LiveRoomInterface.NativeStreamPixelFormat)pixelFormatInt;
                }
                else
                {
                    configuration.PixelFormat = defPixelFormat;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDeviceChannelLayoutConfigKey), out LiveRoomInterface.NativeStreamAudioChannelLayout channelLayout))
                {
                    configuration.AudioChannelLayout = channelLayout;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceChannelLayoutConfigKey, out int channelLayoutInt))
                {
                    configuration.AudioChannelLayout = (LiveRoomInterface.NativeStreamAudioChannelLayout)channelLayoutInt;
                }
                else
                {
                    configuration.AudioChannelLayout = defAudioChannelLayout;
                }
                // As in the other loader, a single missing part, for example Transfer, replaces
                // all four parts with defColorspace.
                var getColorSpace = new ColorSpacePrimitives();
                bool errorInConfig = false;
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDeviceColorSpacePrimariesConfigKey), out ColorSpacePrimaries primaries))
                {
                    getColorSpace.Primaries = primaries;
                }
                else if(Configuration_GetPropertyInt(configuration.NativeStreamDeviceColorSpacePrimariesConfigKey, out int primariesInt))
                {
                    getColorSpace.Primaries = (ColorSpacePrimaries)primariesInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDeviceColorSpaceMatrixConfigKey), out ColorSpaceMatrix matrix))
                {
                    getColorSpace.Matrix = matrix;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceColorSpaceMatrixConfigKey, out int matrixInt))
                {
                    getColorSpace.Matrix = (ColorSpaceMatrix)matrixInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDeviceColorSpaceRangeConfigKey), out ColorSpaceRange range))
                {
                    getColorSpace.Range = range;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceColorSpaceRangeConfigKey, out int rangeInt))
                {
                    getColorSpace.Range = (ColorSpaceRange)rangeInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (Enum.TryParse(GetPropertyString(configuration.NativeStreamDeviceColorSpaceTransferConfigKey), out ColorSpaceTransfer transfer))
                {
                    getColorSpace.Transfer = transfer;
                }
                else if (Configuration_GetPropertyInt(configuration.NativeStreamDeviceColorSpaceTransferConfigKey, out int transferInt))
                {
                    getColorSpace.Transfer = (ColorSpaceTransfer)transferInt;
                }
                else
                {
                    errorInConfig = true;
                }
                if (errorInConfig)
                {
                    configuration.ColorSpace = defColorspace;
                }
                else
                {
                    configuration.ColorSpace = getColorSpace;
                }
                Configuration_SetCustomConfigLocation("");
                return configuration;
            }

            /// <summary>
            /// Writes to this instance's key set between setting and resetting the location. Fps is
            /// written as a double to match the double read in the loader, and enums are written as
            /// ints.
            /// </summary>
            public void Save(string cameraName, string micName,
                int quality, int bitRate, 
                double fps, 
                LiveRoomInterface.NativeStreamPixelFormat pixelFormat, 
                ColorSpacePrimitives colorSpace,
                LiveRoomInterface.NativeStreamAudioChannelLayout audioChannelLayout,
                string customConfigLocation="")
            {
                Configuration_SetCustomConfigLocation(customConfigLocation);
                Configuration_SetPropertyString(NativeStreamDeviceCameraNameConfigKey, cameraName);
                Configuration_SetPropertyString(NativeStreamDeviceMicNameConfigKey, micName);
                Configuration_SetPropertyInt(NativeStreamDeviceCameraQualityConfigKey, quality);
                Configuration_SetPropertyInt(NativeStreamDeviceBitRateConfigKey, bitRate);
                Configuration_SetPropertyDouble(NativeStreamDeviceFpsConfigKey, fps);
                Configuration_SetPropertyInt(NativeStreamDevicePixelFormatConfigKey, (int)pixelFormat);
                Configuration_SetPropertyInt(NativeStreamDeviceChannelLayoutConfigKey, (int)audioChannelLayout);
                Configuration_SetPropertyInt(NativeStreamDeviceColorSpacePrimariesConfigKey, (int)colorSpace.Primaries);
                Configuration_SetPropertyInt(NativeStreamDeviceColorSpaceMatrixConfigKey, (int)colorSpace.Matrix);
                Configuration_SetPropertyInt(NativeStreamDeviceColorSpaceRangeConfigKey, (int)colorSpace.Range);
                Configuration_SetPropertyInt(NativeStreamDeviceColorSpaceTransferConfigKey, (int)colorSpace.Transfer);
                Configuration_SetPropertyInt(NativeStreamDeviceBitRateConfigKey, bitRate);
                Configuration_SetCustomConfigLocation("");
            }
        }

        /// <summary>
        /// Stores the chosen camera, mic and speaker by name and turns those names back into the
        /// indices the capture layer uses. It never calls Configuration_SetCustomConfigLocation, so
        /// it uses whatever location is current. Only names are saved; indices are worked out on
        /// each Load by enumerating devices, so they follow the current device list.
        /// </summary>
        public class DeviceConfiguration
        {
            /// <summary>
            /// These are sentinel names. "none" maps to index -1, and in DetermineDeviceIndex the
            /// two default names map to -2 and -3. For cameras only "none" is recognised.
            /// </summary>
            public const string DeviceNameForNone = "none";
            public const string DeviceNameForDefault = "eConsole";
            public const string DeviceNameForCommunicationsDefault = "eCommunications";

            private const string CameraNameConfigKey = "Device.CameraName";
            private const string CameraEnabledConfigKey = "Device.Camera.IsEnabled";

            private const string MicNameConfigKey = "Device.MicName";
            private const string MicEnabledConfigKey = "Device.Mic.IsEnabled";

            private const string SpeakerNameConfigKey = "Device.SpeakerName";
            private const string SpeakerEnabledConfigKey = "Device.Speaker.IsEnabled";

            private const string CameraQualityPresetConfigKey = "Device.CameraQualityPreset";

            public const string PushToTalkConfigKey = "Device.PushToTalkKey";

            /// <summary>
            /// These indices come from DetermineIndex or DetermineDeviceIndex. Negative values are
            /// the sentinel results described there, not list positions.
            /// </summary>
            public int CameraIndex { get; private set; }
            public bool CameraEnabled { get; private set; }

            public int MicIndex { get; private set; }
            public bool MicEnabled { get; private set; }

            public int SpeakerIndex { get; private set; }
            public bool SpeakerEnabled { get; private set; }

            public Configuration.DeviceQualityPreset.QualityPreset CameraQualityPreset { get; private set; }

            public string PushToTalkKey { get; private set; }

            /// <summary>
            /// These write only the enabled flags. Save does not touch them, so the flags and the
            /// names are persisted separately.
            /// </summary>
            public static void SaveCameraEnabled(bool enabled)
            {
                Configuration_SetPropertyBoolean(CameraEnabledConfigKey, enabled);
            }

            public static void SaveMicEnabled(bool enabled)
            {
                Configuration_SetPropertyBoolean(MicEnabledConfigKey, enabled);
            }

            /// <summary>
            /// Each enabled flag defaults to false when its key cannot be read, because the
            /// &amp;&amp; takes the stored value only after a successful read. The quality preset
            /// is stored by name and falls back to Medium if it is missing or does not parse.
            /// </summary>
            public static DeviceConfiguration Load()
            {
                var camera = GetPropertyString(CameraNameConfigKey);
                var mic = GetPropertyString(MicNameConfigKey);
                var speaker = GetPropertyString(SpeakerNameConfigKey);

                Configuration.DeviceQualityPreset.QualityPreset qualityPreset;
                if(!Enum.TryParse(GetPropertyString(CameraQualityPresetConfigKey), out qualityPreset)) {
                    qualityPreset = Configuration.DeviceQualityPreset.QualityPreset.Medium;
                }
                var pushToTalkKey = GetPropertyString(PushToTalkConfigKey);

                // Each index lookup enumerates devices through a WebRTC callback until it finds a
                // match or reaches the end of the list.
                return new DeviceConfiguration
                {
                    CameraIndex = DetermineIndex(camera, WebRTC.WebRTC_GetVideoCapture),
                    CameraEnabled = Configuration_GetPropertyBoolean(CameraEnabledConfigKey, out bool cameraEnabled) && cameraEnabled,
                    MicIndex = DetermineDeviceIndex(mic, WebRTC.WebRTC_GetMicWithGUID),
                    MicEnabled = Configuration_GetPropertyBoolean(MicEnabledConfigKey, out bool micEnabled) && micEnabled,
                    SpeakerIndex = DetermineDeviceIndex(speaker, WebRTC.WebRTC_GetSpeakerWithGUID),
                    SpeakerEnabled = Configuration_GetPropertyBoolean(SpeakerEnabledConfigKey, out bool speakerEnabled) && speakerEnabled,
                    CameraQualityPreset = qualityPreset,
                    PushToTalkKey = pushToTalkKey,
                };
            }

            /// <summary>
            /// Null or empty names are stored as "none", which Load later turns into index -1.
            /// pushToTalkKey is written exactly as given.
            /// </summary>
            public static void Save(string cameraName, string micName, string speakerName, Configuration.DeviceQualityPreset.QualityPreset qualityPreset, string pushToTalkKey)
            {
                if (string.IsNullOrEmpty(cameraName))
                {
                    Configuration_SetPropertyString(CameraNameConfigKey, DeviceNameForNone);
                }
                else
                {
                    Configuration_SetPropertyString(CameraNameConfigKey, cameraName);
                }

                if (string.IsNullOrEmpty(micName))
                {
                    Configuration_SetPropertyString(MicNameConfigKey, DeviceNameForNone);
                }
                else
                {
                    Configuration_SetPropertyString(MicNameConfigKey, micName);
                }

                if (string.IsNullOrEmpty(speakerName))
                {
                    Configuration_SetPropertyString(SpeakerNameConfigKey, DeviceNameForNone);
                }
                else
                {
                    Configuration_SetPropertyString(SpeakerNameConfigKey, speakerName);
                }

                // The preset is stored by name, for example "High", which Load parses back with
                // Enum.TryParse.
                Configuration_SetPropertyString(CameraQualityPresetConfigKey, qualityPreset.ToString());
                Configuration_SetPropertyString(PushToTalkConfigKey, pushToTalkKey);
            }

            /// <summary>
            /// Walks camera indices upward, passing a 256-char buffer to callback, and stops when
            /// callback returns -1. The first match returns its index. If nothing matches, "none"
            /// gives -1, and any other name, including an empty one, gives 0, the first camera. For
            /// example, with cameras "A" and "B", "B" gives 1 and "C" gives 0.
            /// </summary>
            private static int DetermineIndex(String compareName, Func<int, char[], int> callback)
            {
                char[] name = new char[256];

                // Iterate over list of cameras until the name is found.
                var index = -1;
                // The pre-increment makes the first call use index 0, because index starts at -1.
                while (-1 != callback.Invoke(++index, name))
                {
                    // new string(char[]) keeps the whole 256-char buffer, nul padding included, so
                    // only the text before the first nul is compared. The comparison is exact and
                    // case-sensitive.
                    if (String.Equals(compareName, new string(name).Split('\0')[0]))
                    {
                        return index;
                    }
                }

                // "none" is checked only after the scan, so a listed camera whose name is "none"
                // is matched first.
                if (String.Equals(compareName, DeviceNameForNone))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Sentinel names are checked before any enumeration: "none" gives -1, "eConsole" gives
            /// -2 and "eCommunications" gives -3. Otherwise a device matches on either its name or
            /// its GUID string, each cut at the first nul. An unmatched name returns -2, the same
            /// result as "eConsole", so a missing mic or speaker resolves like the default-device
            /// sentinel.
            /// </summary>
            private static int DetermineDeviceIndex(String compareName, Func<int, char[], char[], int> callback)
            {
                if (String.Equals(compareName, DeviceNameForNone))
                {
                    return -1;
                }
                else if (String.Equals(compareName, DeviceNameForDefault))
                {
                    return -2;
                }
                else if (String.Equals(compareName, DeviceNameForCommunicationsDefault))
                {
                    return -3;
                }

                char[] name = new char[256];
                char[] guid = new char[256];

                // Iterate over list of devices until the name or GUID is found.
                var index = -1;
                // The callback fills both buffers for the given index and returns -1 past the last
                // device.
                while (-1 != callback.Invoke(++index, name, guid))
                {
                    if (String.Equals(compareName, new string(name).Split('\0')[0]) ||
                        String.Equals(compareName, new string(guid).Split('\0')[0]))
                    {
                        return index;
                    }
                }

                return -2;
            }
        }

        /// <summary>
        /// A plain value holder returned by GetConnectionInfo. HostPort is kept as text, and
        /// HostNameSubDomain is derived from HostName rather than read from the store.
        /// </summary>
        public struct ConnectionInfo
        {
            public string Email;
            public string LastLoggedEmail;

            public string TrackingID;
            public string HostName;
            public string HostNameSubDomain;
            public string HostPort;
        }
        #endregion
    }
}
