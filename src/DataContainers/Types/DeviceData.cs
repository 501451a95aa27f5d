/*
 * Device containers: only PrivateLabelDeviceDT has members, a device code and file bytes, and the
 * others have none.
 */
namespace Encore.EDI.DataContainers.Types.DeviceData
{
    public class Equipment
    {
    }

    public class AccessoryMapping
    {
    }

    public class PrivateLabelDeviceDT
    {
        public string DeviceCode { get; set; }
        public byte[] DeviceFile { get; set; }
    }

    public class AutoIQTrialStatusDT
    {
    }

    public class DeviceStatusDT
    {
    }
}
