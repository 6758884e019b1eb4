/*
 * Three WebDAV access levels: disabled, read-only and read-write.
 */
namespace FlashAirClient
{
    public enum WebDAVStatus
    {
        Disabled,
        ReadOnly,
        ReadWrite,
    }
}
