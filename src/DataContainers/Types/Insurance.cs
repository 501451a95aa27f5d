/*
 * Declares InsuranceProvider, an empty container listed by the provider queries.
 */
namespace Encore.EDI.DataContainers.Types.Insurance
{
    public class InsuranceProvider
    {
    }
}
