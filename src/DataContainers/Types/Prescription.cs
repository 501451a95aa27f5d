/*
 * Declares AccessoryPrescriptionDT, an interaction, and an unrelated, empty
 * DownloadPrescriptionLinkDT.
 */
namespace Encore.EDI.DataContainers.Types.Prescription
{
    public class AccessoryPrescriptionDT : InteractionBaseDT
    {
    }

    public class DownloadPrescriptionLinkDT
    {
    }
}
