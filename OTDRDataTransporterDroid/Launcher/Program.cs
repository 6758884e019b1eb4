// Part of the plain stand-in of the Android host: the start, doing the host's part for the app.
using System;
using Android.Host;

namespace OTDRDataTransporterLauncher
{
    public static class Program
    {
        /// <summary>[--device PATH] (else ANDROID_DEVICE, else stubs/Android/device.json); commands from stdin.</summary>
        public static void Main(string[] args)
        {
            string devicePath = null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--device") devicePath = args[i + 1];
            }
            var app = typeof(OTDR_Data_Transporter.Droid.MainActivity).Assembly;
            using (var host = new AndroidHost(app, new Device(DeviceSettings.Load(devicePath))))
            {
                host.Start();
                host.RunConsole(Console.In, Console.Out);
            }
        }
    }
}
