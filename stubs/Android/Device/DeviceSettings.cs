// Part of the plain stand-in of the Android host (the device): the settings read from device.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Host
{
    /// <summary>The phone the app runs on: network, access points in range, screen, data folder.</summary>
    public class DeviceSettings
    {
        /// <summary>HTTP proxy through which the phone's network reaches the card stand-in.</summary>
        public string Proxy { get; set; }
        public bool WifiEnabled { get; set; }
        public bool MobileData { get; set; }
        /// <summary>SSID the phone is joined to at start (when Wi-Fi is on and the SSID is in range).</summary>
        public string ConnectedSsid { get; set; }
        /// <summary>Access points in range.</summary>
        public List<AccessPointSettings> AccessPoints { get; set; } = new List<AccessPointSettings>();
        public ScreenSettings Screen { get; set; } = new ScreenSettings();
        /// <summary>Folder holding the preferences and the external storage; "~" is the user's home.</summary>
        public string DataDir { get; set; }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Reads the settings from path; with null, from the file named by ANDROID_DEVICE, else from
        /// device.json next to this assembly.
        /// </summary>
        public static DeviceSettings Load(string path)
        {
            if (string.IsNullOrEmpty(path)) path = System.Environment.GetEnvironmentVariable("ANDROID_DEVICE");
            if (string.IsNullOrEmpty(path))
            {
                string dir = Path.GetDirectoryName(typeof(DeviceSettings).Assembly.Location);
                if (string.IsNullOrEmpty(dir)) dir = AppContext.BaseDirectory;
                path = Path.Combine(dir, "device.json");
            }
            if (!File.Exists(path)) throw new FileNotFoundException("device settings not found: " + path, path);

            DeviceSettings settings = JsonSerializer.Deserialize<DeviceSettings>(File.ReadAllText(path), JsonOptions);
            if (settings == null) throw new InvalidDataException("device settings are empty: " + path);
            if (settings.AccessPoints == null) settings.AccessPoints = new List<AccessPointSettings>();
            if (settings.Screen == null) settings.Screen = new ScreenSettings();
            return settings;
        }
    }

    /// <summary>An access point in range of the phone.</summary>
    public class AccessPointSettings
    {
        public string Ssid { get; set; }
        /// <summary>Kept as given; the app checks its first 8 characters (vendor prefix).</summary>
        public string Bssid { get; set; }
        /// <summary>WPA passphrase (unquoted); empty for an open network.</summary>
        public string Password { get; set; }
        /// <summary>IPv4 address of the access point, given as the DHCP server address.</summary>
        public string Address { get; set; }
    }

    public class ScreenSettings
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3.0f;
    }
}
