namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A device definition imported for a facility.
    /// </summary>
    public class ImportedDevice
    {
        public string DeviceCode { get; set; }
        public byte[] DeviceFile { get; set; }
    }
}
