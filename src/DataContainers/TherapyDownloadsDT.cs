/*
 * Holds the download list that GetPatientTherapyData returns for one patient.
 */
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.EDI.DataContainers
{
    public class TherapyDownloadsDT
    {
        public IList<TherapyDownload> Downloads { get; set; }
    }
}
