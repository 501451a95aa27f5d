namespace Encore.EDI.DataContainers.Types
{
    /// <summary>
    /// The base of every entry in a patient's Interactions list.
    /// </summary>
    public class InteractionBaseDT
    {
    }
}
