/*
 * Declares PatientSelection, an empty container returned by the selection queries.
 */
namespace Encore.EDI.DataContainers.EDIClient
{
    public class PatientSelection
    {
    }
}
