namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic
{
    /// <summary>
    /// One waveform channel of a therapy download.
    /// </summary>
    public class Channel
    {
    }
}
