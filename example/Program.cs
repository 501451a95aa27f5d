/*
 * Seeds one in-memory store with three patients and their interactions, reminders, notes, therapy
 * downloads and waveform channels, then registers that store under four data access names. It sets
 * the thread principal to an identity of company 1 before creating the exporter. It then prints
 * each exported patient's interaction type names with reminder and note counts, followed by
 * patient 1's downloads and their channel numbers.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Encore.BL.EDIBulkExport;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.EDI.DataContainers.Types;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Reminder;
using Encore.Stubs;

namespace Encore.Example
{
    /// <summary>
    /// Exports the patients of company 1 from the in-memory stand-in of the data layer.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            var db = new InMemoryDataAccess { DatabaseVersion = "2.10" };
            foreach (var name in new[] { "EDIExportDataAccess", "DeviceDefinitionDataAccess", "PatientDataAccess", "AppConfigDataAccess" })
            {
                // All four names resolve to the same store, and registering a name again replaces
                // the object under it.
                DIContext.RegisterObject(name, db);
            }

            // Patients 1 and 2 belong to company 1, patient 3 to company 2.
            for (int patientId = 1; patientId <= 3; patientId++)
            {
                db.Add("Patient", patientId == 3 ? 2 : 1, patientId, new PatientDT());
            }
            // The third argument is the patient ID. Patient 1 gets a device prescription, ESS,
            // FOSQ and a reminder, and patient 2 a compliance VIC and a note; patient 3's FOSQ
            // sits under company 2.
            db.Add("DevicePrescription", 1, 1, new InteractionBaseDT());
            db.Add("ESS", 1, 1, new ESSDT());
            db.Add("FOSQ", 1, 1, new FOSQDT());
            db.Add("Reminder", 1, 1, new ReminderDT());
            db.Add("ComplianceVIC", 1, 2, new ComplianceVICDT());
            db.Add("Note", 1, 2, new NoteDT());
            db.Add("FOSQ", 2, 3, new FOSQDT());
            db.Add("Download", 1, 1, new TherapyDownload { DownloadInteractionID = 7 });
            db.Add("Download", 1, 1, new TherapyDownload { DownloadInteractionID = 8 });
            // Both channels belong to download 7, so download 8 has none.
            db.AddChannel(1, 7, 1, new Channel());
            db.AddChannel(1, 7, 2, new Channel());

            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity("admin", 1), new string[0]);
            var exporter = new EDIBulkExporter();

            var patients = exporter.GetPatients();
            Console.WriteLine("Company 1 exports {0} patient(s)", patients.Count);
            foreach (var patient in patients)
            {
                Console.WriteLine("Patient: interactions [{0}], {1} reminder(s), {2} note(s)",
                    string.Join(", ", patient.Interactions.Select(i => i.GetType().Name)), patient.Reminders.Count, patient.Notes.Count);
            }
            foreach (var download in exporter.GetPatientTherapyData(1).Downloads)
            {
                Console.WriteLine("Download {0} of patient 1: channels [{1}]", download.DownloadInteractionID,
                    download.Channels == null ? "" : string.Join(", ", download.Channels.Keys));
            }
        }
    }
}
