using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// One therapy download of a patient, with its waveform channels keyed by channel number.
    /// </summary>
    public class TherapyDownload
    {
        public int DownloadInteractionID { get; set; }
        public IDictionary<uint, List<Channel>> Channels { get; set; }
    }
}
