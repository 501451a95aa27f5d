/*
 * Declares ReminderDT and ReminderInteractionDT, empty containers not derived from
 * InteractionBaseDT.
 */
namespace Encore.EDI.DataContainers.Types.Reminder
{
    public class ReminderDT
    {
    }

    public class ReminderInteractionDT
    {
    }
}
