/*
 * Interaction containers: all but NoteDT derive from InteractionBaseDT, so notes cannot enter a
 * patient's Interactions list and go in its separate Notes list.
 */
namespace Encore.EDI.DataContainers.Types.Interaction
{
    public class FOSQDT : InteractionBaseDT
    {
    }

    public class ESSDT : InteractionBaseDT
    {
    }

    public class ShortFOSQDT : InteractionBaseDT
    {
    }

    public class PatientContactDT : InteractionBaseDT
    {
    }

    public class PhoneInComplianceDT : InteractionBaseDT
    {
    }

    public class ComplianceVICDT : InteractionBaseDT
    {
    }

    public class ComplianceVIC90DT : InteractionBaseDT
    {
    }

    public class NoteDT
    {
    }
}
