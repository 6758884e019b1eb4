/*
 * Numeric Wi-Fi mode codes for access point, station and bridge, each also with a deferred
 * variant.
 */
namespace FlashAirClient
{
    public enum WiFiOperationMode
    {
        AccessPointDeferred = 0,
        StationDeferred = 2,
        BridgeDeferred = 3,
        AccessPoint = 4,
        Station = 5,
        Bridge = 6,
    }
}
