// Part of the plain stand-in of the Android host (the device): android.location (the app only gets the service).
using System;

namespace Android.Locations
{
    public class LocationManager
    {
        internal LocationManager()
        {
        }
    }
}
