namespace Encore.EDI.DataContainers.Types.BusinessUnits
{
    public class Office
    {
    }

    public class SleepLab
    {
    }

    /// <summary>
    /// Maps a patient to an office, a sleep lab or an insurance provider.
    /// </summary>
    public class FacilityMapping
    {
    }
}
