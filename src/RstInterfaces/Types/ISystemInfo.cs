/*
 * Holds one system-wide value from the storage driver: the LPM status.
 */
namespace RST.Types
{
    public interface ISystemInfo
    {
        bool LPMStatus { get; }
    }
}
