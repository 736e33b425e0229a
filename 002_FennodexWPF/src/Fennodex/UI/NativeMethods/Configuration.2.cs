using System;
using System.Runtime.InteropServices;
using System.Windows;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.UI.NativeMethods
{
    public static class Configuration
    {
        public class DeviceQualityPreset {
            private const int DefaultFPS = 30;
            private const int MaxQualityFPS = 60;
            private const int MaxQualityWidth = 1920;
            private const int MaxQualityHeight = 1080;
            private const int MediumQualityWidth = 1280;
            private const int MediumQualityHeight = 720;
            private const int LowQualityWidth = 640;
            private const int LowQualityHeight = 480;

            public enum QualityPreset
            {
                Low,
                Medium,
                High,
            };

            /// <summary>
            /// Only High raises fps to 60; Low and Medium use 30. Undefined preset values fall into
            /// the Medium branch.
            /// </summary>
            public static void GetCameraPropertiesFromQualityPreset(QualityPreset preset, out StreamVideoQuality quality, out int fps, out int bitRate)
            {
                switch (preset)
                {
                    case QualityPreset.High:
                        quality = StreamVideoQuality.Q1080p;
                        fps = MaxQualityFPS;
                        bitRate = GetDefaultBitRateForResolution(StreamVideoQuality.Q1080p);
                        break;
                    case QualityPreset.Low:
                        quality = StreamVideoQuality.Q480p;
                        fps = DefaultFPS;
                        bitRate = GetDefaultBitRateForResolution(StreamVideoQuality.Q480p);
                        break;
                    case QualityPreset.Medium:
                    default:
                        quality = StreamVideoQuality.Q720p;
                        fps = DefaultFPS;
                        bitRate = GetDefaultBitRateForResolution(StreamVideoQuality.Q720p);
                        break;
                }
            }

            /// <summary>
            /// The preset is chosen by pixel count, not by each side. For example, 2560x1080
            /// (2,764,800 pixels) gives High, and 1280x1024 (1,310,720 pixels, at least 921,600)
            /// gives Medium. Zero or negative sizes give Low. The product is an unchecked int, so
            /// very large sizes can wrap.
            /// </summary>
            public static QualityPreset GetCameraQualityPresetFromTargetResolution(int width, int height)
            {
                var imagePixelCount = width * height;
                if (imagePixelCount >= 1920 * 1080)
                    return QualityPreset.High;
                if (imagePixelCount >= 1280 * 720)
                    return QualityPreset.Medium;
                return QualityPreset.Low;
            }

            /// <summary>
            /// Any quality not listed here gets the same bit rate as 720p.
            /// </summary>
            private static int GetDefaultBitRateForResolution(StreamVideoQuality quality)
            {
                switch (quality)
                {
                    case StreamVideoQuality.Q480p:
                        return 786432;
                    case StreamVideoQuality.Q720p:
                        return 1572864;
                    case StreamVideoQuality.Q1080p:
                        return 2097152;
                    case StreamVideoQuality.Q1440p:
                        return 2621440;
                    case StreamVideoQuality.Q2160p:
                        return 6144000;
                    default:
                        return 1572864;
                }
            }
        }

        /// <summary>
        /// The stream settings of one selection type are read from, and written to, a file chosen
        /// by path.
        /// </summary>
        public class NativeStreamDeviceConfiguration
        {
            private LiveRoomInterface.DeviceSelectionType SelectionType { get; }

            /// <summary>
            /// StreamOnly gets its own key set. Every other selection type shares the second
            /// prefix, so their settings overwrite each other. For example, StreamOnly's camera
            /// name lives under "NativeStream.Device.CameraName".
            /// </summary>
            private string NativeStreamPrefixConfigKey => SelectionType == LiveRoomInterface.DeviceSelectionType.StreamOnly ? "NativeStream.Device" : "NativeStream.Elgato";
            public string NativeStreamDeviceCameraNameConfigKey => NativeStreamPrefixConfigKey + ".CameraName";
            public string NativeStreamDeviceMicNameConfigKey => NativeStreamPrefixConfigKey + ".MicName";
            public string NativeStreamDeviceFpsConfigKey => NativeStreamPrefixConfigKey + ".Fps";
            public string NativeStreamDeviceBitRateConfigKey => NativeStreamPrefixConfigKey + ".BitRate";
            public string NativeStreamDeviceCameraQualityConfigKey => NativeStreamPrefixConfigKey + ".Quality";
            public string NativeStreamDevicePixelFormatConfigKey => NativeStreamPrefixConfigKey + ".PixelFormat";
            public string NativeStreamDeviceChannelLayoutConfigKey => NativeStreamPrefixConfigKey + ".ChannelLayout";

            public string NativeStreamDeviceColorSpacePrimariesConfigKey => NativeStreamPrefixConfigKey + ".ColorSpace.Primaries";
            public string NativeStreamDeviceColorSpaceMatrixConfigKey => NativeStreamPrefixConfigKey + ".ColorSpace.Matrix";
            public string NativeStreamDeviceColorSpaceRangeConfigKey => NativeStreamPrefixConfigKey + ".ColorSpace.Range";
            public string NativeStreamDeviceColorSpaceTransferConfigKey => NativeStreamPrefixConfigKey + ".ColorSpace.Transfer";

            public string CameraName{get; private set; }
            public string MicName { get; private set; }
            public int BitRate { get; private set; }
            public double Fps {get; private set;}
            public int Quality {get; private set;}
            public StreamPixelFormat PixelFormat {get; private set;}
            public StreamAudioChannelLayout AudioChannelLayout { get; private set; }
            public VideoColorCodePoints ColorSpace { get; private set; }

            /// <summary>
            /// Leaves every property at its type default (null names, zero numbers). Only
            /// LoadWithDefaults fills them.
            /// </summary>
            public NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType selectionType)
            {
                SelectionType = selectionType;
            }

            /// <summary>
            /// Defaults come from here: no camera or mic name, quality 720, bit rate 1000, 30 fps,
            /// 8-bit YUV 4:2:0, the Rec709_BT1886 colour space and stereo audio. An empty
            /// customConfigLocation is passed through unchanged to the native calls.
            /// </summary>
            public static NativeStreamDeviceConfiguration Load(LiveRoomInterface.DeviceSelectionType selectionType, string customConfigLocation = "" )
            {
                return LoadWithDefaults(selectionType,
                                        "",
                                        "",
                                        720,
                                        1000,
                                        30,
                                        StreamPixelFormat.YUV420P8,
                                        LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886),
                                        StreamAudioChannelLayout.LayoutStereo,
                                        customConfigLocation);
            }

            public static NativeStreamDeviceConfiguration LoadWithDefaults(LiveRoomInterface.DeviceSelectionType selectionType,
                                                              string defCameraName,
                                                              string defMicName,
                                                              int defQuality,
                                                              int defBitRate,
                                                              int defFps,
                                                              StreamPixelFormat defPixelFormat,
                                                              VideoColorCodePoints defColorspace,
                                                              StreamAudioChannelLayout defAudioChannelLayout,
                                                              string customConfigFilePath="")
            {
                // Every property is filled from the file or from the matching default, so the
                // returned object has no unset member apart from what the native reads produce.
                var config = new NativeStreamDeviceConfiguration(selectionType);
                config.CameraName = GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceCameraNameConfigKey, "");
                config.MicName = GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceMicNameConfigKey, "");

                if (Configuration_GetPropertyIntWithPath(customConfigFilePath,config.NativeStreamDeviceCameraQualityConfigKey, out int quality))
                  config.Quality = quality;
                else
                  config.Quality = defQuality;

                if (Configuration_GetPropertyIntWithPath(customConfigFilePath,config.NativeStreamDeviceBitRateConfigKey, out int bitRate))
                  config.BitRate = bitRate;
                else
                  config.BitRate = defBitRate;

                if (Configuration_GetPropertyDoubleWithPath(customConfigFilePath,config.NativeStreamDeviceFpsConfigKey, out double fps))
                  config.Fps = fps;
                else
                  config.Fps = defFps;

                // Don't decide on VideoColorSpace until we're sure we've gotten all of the defaults
                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDevicePixelFormatConfigKey, ""), out StreamPixelFormat pxlFormat))
                {
                    config.PixelFormat = pxlFormat;
                }
                else
                {
                  if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDevicePixelFormatConfigKey, out int pxlFormatInt))
                    {
                        // This is an unchecked cast, so any int is kept, even one with no matching
                        // StreamPixelFormat member.
                        config.PixelFormat = (StreamPixelFormat)pxlFormatInt;
                    }
                    else
                    {
                        config.PixelFormat = defPixelFormat;
                    }
                }

                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceChannelLayoutConfigKey, ""), out StreamAudioChannelLayout channelLayout))
                {
                    config.AudioChannelLayout = channelLayout;
                }
                else
                {
                    if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDeviceChannelLayoutConfigKey, out int channelLayoutInt))
                    {
                        config.AudioChannelLayout = (StreamAudioChannelLayout)channelLayoutInt;
                    }
                    else
                    {
                        config.AudioChannelLayout = defAudioChannelLayout;
                    }
                }

                // The parts start at the struct's zero values. Those zeros only survive into
                // ColorSpace if every part was found.
                var space = new VideoColorCodePoints();
                var allVauesFound = true;

                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpacePrimariesConfigKey, ""), out ColorSpacePrimaries colorSpacePrimaries))
                {
                  space.Primaries = colorSpacePrimaries;
                }
                else
                {
                    if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpacePrimariesConfigKey, out int tmp))
                    {
                        // The (byte) cast keeps only the low eight bits, so a stored 257 becomes
                        // 1. Save writes these parts as byte values widened to int, so its own
                        // values round-trip unchanged.
                        space.Primaries = (ColorSpacePrimaries)(byte)tmp;
                    }
                    else
                    {
                        allVauesFound = false;
                    }
                }

                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceMatrixConfigKey, ""), out ColorMatrixCoefficients colorMatrixCofficients))
                {
                    space.Matrix = colorMatrixCofficients;
                }
                else
                {
                    if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceMatrixConfigKey, out int tmp))
                    {
                      space.Matrix = (ColorMatrixCoefficients)(byte)tmp;
                    }
                    else
                    {
                      allVauesFound = false;
                    }
                }

                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceRangeConfigKey, ""), out VideoRange range))
                {
                    space.Range = range;
                }
                else
                {
                    if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceRangeConfigKey, out int tmp))
                    {
                        space.Range = (VideoRange)(byte)tmp;
                    }
                    else
                    {
                       allVauesFound = false;
                    }
                }

                if (Enum.TryParse(GetPropertyStringWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceTransferConfigKey, ""), out TransferCharacteristics transferCharacteristics))
                {
                    space.Transfer = transferCharacteristics;
                }
                else
                {
                    if (Configuration_GetPropertyIntWithPath(customConfigFilePath, config.NativeStreamDeviceColorSpaceTransferConfigKey, out int tmp))
                    {
                        space.Transfer = (TransferCharacteristics)(byte)tmp;
                    }
                    else
                    {
                        allVauesFound = false;
                    }

                }

                // The colour space is all-or-nothing. If any of the four parts is missing or
                // unreadable, the whole default is used, so stored parts never mix with default
                // parts.
                config.ColorSpace = allVauesFound ? space : defColorspace;

                return config;
            }

            /// <summary>
            /// This writes to the store only. The properties of this instance keep their loaded
            /// values until Load runs again. Quality is stored as the int of StreamVideoQuality,
            /// and the colour parts are stored as bytes widened to int. The native setters' results
            /// are ignored.
            /// </summary>
            public void Save(  string cameraName,
                               string micName,
                               StreamVideoQuality quality,
                               int bitRate,
                               double fps,
                               StreamPixelFormat pixelFormat,
                               VideoColorCodePoints colorSpace,
                               StreamAudioChannelLayout audioChannelLayout,
                               string customConfigLocation="")
            {
                Configuration_SetPropertyStringWithPath(customConfigLocation, NativeStreamDeviceCameraNameConfigKey, cameraName);
                Configuration_SetPropertyStringWithPath(customConfigLocation, NativeStreamDeviceMicNameConfigKey, micName);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceCameraQualityConfigKey, (int)quality);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceBitRateConfigKey, bitRate);
                Configuration_SetPropertyDoubleWithPath(customConfigLocation, NativeStreamDeviceFpsConfigKey, fps);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDevicePixelFormatConfigKey, (int)pixelFormat);



                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceChannelLayoutConfigKey, (int)audioChannelLayout);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceColorSpacePrimariesConfigKey, (byte)colorSpace.Primaries);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceColorSpaceMatrixConfigKey,    (byte)colorSpace.Matrix);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceColorSpaceRangeConfigKey,     (byte)colorSpace.Range);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceColorSpaceTransferConfigKey,  (byte)colorSpace.Transfer);
                Configuration_SetPropertyIntWithPath(customConfigLocation, NativeStreamDeviceBitRateConfigKey, bitRate);

            }
        }

        public class DeviceConfiguration
        {
            public const string DeviceNameForNone = "None";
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

            public int CameraIndex { get; private set; }
            public bool CameraEnabled { get; private set; }
            public int MicIndex { get; private set; }
            public bool MicEnabled { get; private set; }
            public int SpeakerIndex { get; private set; }
            public bool SpeakerEnabled { get; private set; }
            public DeviceQualityPreset.QualityPreset CameraQualityPreset { get; private set; }
            public string PushToTalkKey { get; private set; }

            public static void SaveCameraEnabled(bool enabled)
            {
              Configuration_SetPropertyBoolean(CameraEnabledConfigKey, enabled);
            }

            public static void SaveMicEnabled(bool enabled)
            {
              Configuration_SetPropertyBoolean(MicEnabledConfigKey, enabled);
            }

            public static DeviceConfiguration Load()
            {
                var cameraName = GetPropertyString(CameraNameConfigKey, "");
                var micName = GetPropertyString(MicNameConfigKey, "");
                var speakerName = GetPropertyString(SpeakerNameConfigKey, "");
                var preset = DeviceQualityPreset.QualityPreset.Medium;
                if (Configuration_GetPropertyInt(CameraQualityPresetConfigKey, out int qualityPresetInt))
                {
                    // This is an unchecked cast, so an out-of-range stored int stays as is.
                    // GetCameraPropertiesFromQualityPreset later treats it as Medium.
                    preset = (DeviceQualityPreset.QualityPreset)qualityPresetInt;
                }

                var pushToTalkKey = GetPropertyString(PushToTalkConfigKey, "");


                var config = new DeviceConfiguration();

                // A stored "None" maps to -1, meaning no device. Any other name, empty included,
                // is looked up, and Math.Max clamps a negative lookup result to device 0. As a
                // result, an unplugged camera falls back to the first device instead of none.
                if (string.Equals(cameraName, DeviceNameForNone))
                {
                    config.CameraIndex = -1;
                }
                else
                {
                  config.CameraIndex = Math.Max(0, LiveRoomInterface.LiveRoom_GetVideoDeviceIndexByName(cameraName));
                }

                // A missing enabled flag reads as false, so a fresh install starts with camera,
                // mic and speaker off.
                if (Configuration_GetPropertyBoolean(CameraEnabledConfigKey, out bool camEnabled))
                  config.CameraEnabled = camEnabled;
                else
                  config.CameraEnabled = false;

                if (string.Equals(micName, DeviceNameForNone))
                {
                    config.MicIndex = -1;
                }
                else
                {
                    config.MicIndex = Math.Max(0, LiveRoomInterface.LiveRoom_GetAudioDeviceIndexByName(micName));
                }


                if (Configuration_GetPropertyBoolean(MicEnabledConfigKey, out bool micEnabled))
                  config.MicEnabled = micEnabled;
                else
                  config.MicEnabled = false;


                if (Configuration_GetPropertyBoolean(SpeakerEnabledConfigKey, out bool speakerEnabled))
                    config.SpeakerEnabled = speakerEnabled;
                else
                    config.SpeakerEnabled = false;

              // The stored speaker name only decides between none and a device. The index itself
              // comes from the native side's current speaker, not from a name lookup.
              if (string.Equals(speakerName, DeviceNameForNone))
                {
                    config.SpeakerIndex = -1;
                }
                else
                {
                    var current = LiveRoomInterface.LiveRoom_GetCurrentSpeakerIndex();
                    config.SpeakerIndex = current;
                }

               config.CameraQualityPreset = preset;
               config.PushToTalkKey = pushToTalkKey;
               return config;
            }

            /// <summary>
            /// A null or empty name is stored as "None", so the next Load maps it to -1 rather than
            /// to device 0. Enabled flags are not written here; they are saved through
            /// SaveCameraEnabled and SaveMicEnabled.
            /// </summary>
            public static void Save(string cameraName, string micName, string speakerName, DeviceQualityPreset.QualityPreset qualityPreset, string pushToTalkKey)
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

                Configuration_SetPropertyInt(CameraQualityPresetConfigKey, (int)qualityPreset);

                // The push-to-talk key is stored exactly as given, with no "None" substitution.
                Configuration_SetPropertyString(PushToTalkConfigKey, pushToTalkKey);
            }
        }

        /// <summary>
        /// This is a value type, so each GetConnectionInfo result is an independent copy.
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

        public const string OPEN_FENNODEX_APP_PROTOCOL = "fennodex";
        public const string EMAIL_CONFIG_KEY = "email";
        public const string LAST_LOGGED_EMAIL_CONFIG_KEY = "lastLoggedEmail";
        public const string DEVICE_TRACKING_ID_KEY = "DeviceTrackingId";
        public const string DISPLAY_NAME_CONFIG_KEY = "displayName";
        public const string HOST_SERVER_CONFIG_KEY = "HostServer";
        public const string HOST_PORT_CONFIG_KEY = "HostPort";
        public const string ROOM_ID_STREAM_ONLY_KEY = "room.Id";
        public const string ROOM_HASH_STREAM_ONLY_KEY = "room.Hash";
        public const string ROOMS_STREAM_ONLY_MODE_KEY = "Rooms.StreamOnlyMode";
        public static readonly string PushToTalkNotificationDisabledKey = "PushToTalk.NotificationDisabled";
        public const string CameraIndexKey = "CameraIndex";

        /// <summary>
        /// No CharSet is given, so string parameters marshal with the default ANSI setting. U1
        /// makes the bool return a one-byte value.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyString(string key, string value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyInt(string key, int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyBoolean(string key, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyInt(string key, out int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyBoolean(string key, [MarshalAs(UnmanagedType.U1)] out bool value);

        /// <summary>
        /// Without a return attribute, this bool uses the default four-byte BOOL marshalling,
        /// unlike the U1 imports around it.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        public static extern bool Configuration_FindStringInArrayProperty(string key, string value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetLocationSize(out int len);

        /// <summary>
        /// The caller allocates the array and passes its length; the native side writes into it.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        public static extern bool Configuration_GetLocationRaw([Out, MarshalAs(UnmanagedType.LPArray)] char[] value, int valueLen);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyStringWithPath(string filePath, string key, string value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyIntWithPath(string filePath, string key, int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyDoubleWithPath(string filePath, string key, double value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyBooleanWithPath(string filePath, string key, [MarshalAs(UnmanagedType.U1)] bool value) ;

        /// <summary>
        /// Two lengths are returned. GetPropertyStringWithPath uses only valueLen to size its
        /// buffer.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetStringPropertySizeWithPath(string filePath, string key, out int len, out int valueLen);
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyStringWithPath(string filePath, string key, [Out, MarshalAs(UnmanagedType.LPArray)] char[] value, int valueLen);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyIntWithPath(string filePath, string key, out int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyDoubleWithPath(string filePath, string key, out double value);



        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyBooleanWithPath(string filePath,string key, [MarshalAs(UnmanagedType.U1)] out bool value);


        [DllImport("FennodexCore.dll")]
        public static extern void Configuration_SetServerHostname(string host);

        public static ConnectionInfo GetConnectionInfo()
        {
            var email = GetPropertyString(EMAIL_CONFIG_KEY);
            var lastLoggedEmail = GetPropertyString(LAST_LOGGED_EMAIL_CONFIG_KEY);
            var trackingId = GetPropertyString(DEVICE_TRACKING_ID_KEY);

            // A missing or non-GUID tracking id is replaced and written back at once. Later calls
            // then return the same id, so it stays stable across runs once created.
            if (string.IsNullOrEmpty(trackingId) || !Guid.TryParse(trackingId, out var _))
            {
                var guid = Guid.NewGuid();
                trackingId = guid.ToString();
                Configuration_SetPropertyString(DEVICE_TRACKING_ID_KEY, trackingId);
            }

            var app = (App)Application.Current;

            // A non-null TempHostServer on the running App overrides the stored host for this call
            // only; it is never written back. Application.Current must be the App type, or the
            // cast throws.
            var hostName = app.TempHostServer ?? GetPropertyString(HOST_SERVER_CONFIG_KEY, "app.meetinghost.example");
            var hostPort = GetPropertyString(HOST_PORT_CONFIG_KEY, "443");

            // The host name must contain a dot. IndexOf returns -1 otherwise, and Substring then
            // throws ArgumentOutOfRangeException. The result is the first label, so "a.b.c" gives
            // "a".
            var hostNameSubDomain = hostName.Substring(0, hostName.IndexOf("."));

            return new ConnectionInfo {
                Email = email,
                LastLoggedEmail = lastLoggedEmail,
                TrackingID = trackingId,
                HostName = hostName,
                HostNameSubDomain = hostNameSubDomain,
                HostPort = hostPort
            };
        }

        /// <summary>
        /// Reads from the store selected by an empty file path, returning defaultValue when the key
        /// is absent.
        /// </summary>
        public static string GetPropertyString(string key, string defaultValue = "")
        {
            return GetPropertyStringWithPath("", key, defaultValue);
        }

        /// <summary>
        /// This is a two-step native read. It asks for the value length first, then fills a buffer
        /// one char longer, leaving room for a terminator. The default is returned if the key is
        /// absent or either native call fails.
        /// </summary>
        public static string GetPropertyStringWithPath(string filePath, string key, string defaultValue = "")
        {
            var value = defaultValue;
            if (Configuration_GetStringPropertySizeWithPath(filePath, key, out var _, out var valueLen))
            {
                var valueBuffer = new char[valueLen + 1];
                if (Configuration_GetPropertyStringWithPath(filePath, key, valueBuffer, valueLen))
                {
                    // The buffer is zero-initialised, so trailing '\0' chars are padding and are
                    // trimmed.
                    value = new string(valueBuffer).TrimEnd('\0');
                }
            }

            return value;
        }

        /// <summary>
        /// This reads the size, then fills a buffer of len + 1 chars and trims the trailing zeros.
        /// Both native results are discarded.
        /// </summary>
        public static string GetFolderLocation()
        {
            _ = Configuration_GetLocationSize(out var len);
            var location = new char[len + 1];
            _ = Configuration_GetLocationRaw(location, len + 1);
            return new string(location).TrimEnd('\0');
        }

    }
}
