/*
 * Checks the EDI bulk exporter against one in-memory store that the tests fill with rows keyed by
 * table name, company ID and patient ID, and that is registered under four data-access names. Each
 * test first adds its rows, then calls Exporter, which sets the database version and the current
 * principal and builds a new exporter, and then asserts on what the exporter's Get methods return.
 * AddPatient, AssertExported and AssertScoped share the setup and checks for patients and for
 * company or ID scoping. One test writes an appSettings key to the executable's configuration file
 * and removes it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Encore.BL.EDIBulkExport;
using Encore.CoreExceptions;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.EDI.DataContainers.Types.Reminder;
using Encore.Stubs;

namespace Encore.BL.EDIBulkExport.Tests
{
    /// <summary>
    /// One class, so that no two tests share DIContext, the principal or appSettings at once.
    /// </summary>
    public class EDIBulkExporterTests
    {
        /// <summary>
        /// Index i here matches expected.Interactions[i] in AddPatient, so this order is the order
        /// the exporter is expected to return interactions in. The TransferCompliance test finds
        /// the stub's position by its name here.
        /// </summary>
        private static readonly string[] InteractionTables = { "FOSQ", "ESS", "ShortFOSQ", "PatientContact", "PhoneInCompliance",
            "ComplianceVIC", "ComplianceVIC90", "InteractionStub", "DevicePrescription", "AccessoryPrescription" };

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test starts with an
        /// empty store.
        /// </summary>
        private readonly InMemoryDataAccess _db = new InMemoryDataAccess();

        public EDIBulkExporterTests()
        {
            // The same store is registered under each of these names, so the exporter sees the
            // test's rows through whichever of these data-access names it resolves.
            foreach (var name in new[] { "EDIExportDataAccess", "DeviceDefinitionDataAccess", "PatientDataAccess", "AppConfigDataAccess" })
            {
                DIContext.RegisterObject(name, _db);
            }
        }

        /// <summary>
        /// Order matters: the version is set before the exporter is built, and the version test
        /// expects Exporter("3") itself to throw. Tests that need another version call this again,
        /// which gives a fresh exporter over the same rows.
        /// </summary>
        private EDIBulkExporter Exporter(string version = "2.10")
        {
            _db.DatabaseVersion = version;
            // The tests treat this identity's name "admin" and its number 1 as the current user
            // and company. For example, private-label devices are expected only for user "admin"
            // in company 1.
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity("admin", 1), null);
            return new EDIBulkExporter();
        }

        /// <summary>
        /// Adds a patient with one row of each kind, the interactions in reverse of the export order,
        /// and returns what its export should hold.
        /// </summary>
        private PatientDT AddPatient(int companyId, int patientId)
        {
            // The two plain InteractionBaseDT entries sit at the InteractionStub and
            // DevicePrescription positions. The inactive day uses patientId as the day of the
            // month, so patient IDs must be 1 to 31.
            var expected = new PatientDT
            {
                Interactions = new List<InteractionBaseDT> { new FOSQDT(), new ESSDT(), new ShortFOSQDT(), new PatientContactDT(), new PhoneInComplianceDT(),
                    new ComplianceVICDT(), new ComplianceVIC90DT(), new InteractionBaseDT(), new InteractionBaseDT(), new AccessoryPrescriptionDT() },
                Reminders = new List<ReminderDT> { new ReminderDT() },
                ReminderInteractions = new List<ReminderInteractionDT> { new ReminderInteractionDT() },
                ComplianceInactiveDays = new List<DateTime> { new DateTime(2026, 1, patientId) },
                Notes = new List<NoteDT> { new NoteDT() },
                DownloadRxLinks = new List<DownloadPrescriptionLinkDT> { new DownloadPrescriptionLinkDT() }
            };
            // Adding in reverse means a result in insertion order would fail AssertExported, so
            // the test can only pass if the exporter orders interactions by table.
            for (int i = InteractionTables.Length - 1; i >= 0; i--)
            {
                _db.Add(InteractionTables[i], companyId, patientId, expected.Interactions[i]);
            }
            _db.Add("Reminder", companyId, patientId, expected.Reminders[0]);
            _db.Add("ReminderInteraction", companyId, patientId, expected.ReminderInteractions[0]);
            _db.Add("InactiveDay", companyId, patientId, expected.ComplianceInactiveDays[0]);
            _db.Add("Note", companyId, patientId, expected.Notes[0]);
            _db.Add("DownloadRxLink", companyId, patientId, expected.DownloadRxLinks[0]);
            // The Patient row is a separate empty object, so the test compares only the lists
            // below and not the patient object.
            _db.Add("Patient", companyId, patientId, new PatientDT());
            return expected;
        }

        /// <summary>
        /// Each Assert.Equal compares two collections element by element and in order, so a
        /// missing, extra or reordered row fails.
        /// </summary>
        private static void AssertExported(PatientDT expected, PatientDT actual)
        {
            Assert.Equal(expected.Interactions, actual.Interactions);
            Assert.Equal(expected.Reminders, actual.Reminders);
            Assert.Equal(expected.ReminderInteractions, actual.ReminderInteractions);
            Assert.Equal(expected.ComplianceInactiveDays, actual.ComplianceInactiveDays);
            Assert.Equal(expected.Notes, actual.Notes);
            Assert.Equal(expected.DownloadRxLinks, actual.DownloadRxLinks);
        }

        /// <summary>
        /// Adds rows with IDs 1 and 2 of company 1 and 3 of company 2, then checks the company-wide
        /// query and the query by IDs 2 and 3.
        /// </summary>
        private void AssertScoped<T>(string table, Func<IList<int>, IList<T>> byIds, Func<IList<T>> all = null) where T : new()
        {
            // For example, all() must return [first, second] and not row 3 of company 2. byIds([2,
            // 3]) must return only second, because ID 3 is in company 2.
            T first = new T(), second = new T();
            _db.Add(table, 1, 1, first);
            _db.Add(table, 1, 2, second);
            _db.Add(table, 2, 3, new T());
            // Passing null for either query skips that check. The Equipment test uses this because
            // it has no by-ID query.
            if (all != null)
            {
                Assert.Equal(new[] { first, second }, all());
            }
            if (byIds != null)
            {
                Assert.Equal(new[] { second }, byIds(new[] { 2, 3 }));
            }
        }

        /// <summary>
        /// Remove runs before Add so the key is never added twice, and a null value leaves the key
        /// removed. RefreshSection makes ConfigurationManager.AppSettings read the saved file again
        /// instead of its cached section.
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        [Fact]
        public void Database_version_is_read_as_major_minor_and_needs_two_parts()
        {
            int major, minor;
            // "2.10" is expected to give minor 10, not 1, so the minor part is read as an integer
            // and not as a decimal fraction.
            Exporter("2.10").GetEncoreDataBaseVersion(out major, out minor);
            Assert.Equal(new[] { 2, 10 }, new[] { major, minor });
            Assert.Throws<EncoreException>(() => Exporter("3"));
        }

        [Fact]
        public void Patient_selection_and_delta_honour_their_dates_and_the_count_is_the_company_s()
        {
            var day = new DateTime(2026, 3, 1);
            PatientSelection old = new PatientSelection(), onDay = new PatientSelection(), later = new PatientSelection();
            // The third argument to Add is the row's date. The rows fall 20 days before, on, and 5
            // days after the selection day.
            _db.Add("PatientSelection", 1, 1, old, day.AddDays(-20));
            _db.Add("PatientSelection", 1, 2, onDay, day);
            _db.Add("PatientSelection", 2, 3, later, day.AddDays(5));
            _db.Add("Patient", 1, 1, new PatientDT());
            _db.Add("Patient", 2, 3, new PatientDT());
            _db.Add("Patient", 2, 4, new PatientDT());
            var exporter = Exporter();
            // Only onDay is expected: old is 20 days earlier, and later is both a different date
            // and a different company.
            Assert.Equal(new[] { onDay }, exporter.GetPatientSelection(day));
            // Delta: changed after the export time, interacting on or after the filter, any company.
            Assert.Equal(new[] { later }, exporter.GetPatientDelta(day, day.AddDays(-10)));
            // Company 1 has one Patient row (patient 1) and company 2 has two, so the expected 1
            // shows that the count covers only company 1.
            Assert.Equal(1, exporter.GetExpressMappingPatientCount());
        }

        [Fact]
        public void Company_wide_export_holds_the_company_s_patients_with_interactions_in_fixed_order()
        {
            var first = AddPatient(1, 1);
            var second = AddPatient(1, 2);
            // Patient 3 is in company 2 and must not appear. The two company 1 patients are
            // expected in patient ID order.
            AddPatient(2, 3);
            var patients = Exporter().GetPatients();
            Assert.Equal(2, patients.Count);
            AssertExported(first, patients[0]);
            AssertExported(second, patients[1]);
        }

        [Fact]
        public void Export_by_ids_holds_only_those_patients_and_links_downloads_of_the_company_alone()
        {
            AddPatient(1, 1);
            var second = AddPatient(1, 2);
            var third = AddPatient(2, 3);
            var patients = Exporter().GetPatients(new[] { 2, 3 });
            Assert.Equal(2, patients.Count);
            AssertExported(second, patients[0]);
            // Patient 3 belongs to company 2, so its export is expected to have no download links
            // while all its other lists stay full.
            third.DownloadRxLinks.Clear();
            AssertExported(third, patients[1]);
        }

        [Fact]
        public void Interaction_stubs_are_left_out_when_TransferCompliance_is_not_1()
        {
            var expected = AddPatient(1, 1);
            // The stub's expected entry is removed by its position in InteractionTables.
            expected.Interactions.RemoveAt(Array.IndexOf(InteractionTables, "InteractionStub"));
            var exporter = Exporter();
            // The setting is written after the exporter is built, so the test expects it to be
            // read when GetPatients runs and not at construction.
            SetAppSetting("TransferCompliance", "0");
            try
            {
                AssertExported(expected, Assert.Single(exporter.GetPatients()));
                AssertExported(expected, Assert.Single(exporter.GetPatients(new[] { 1 })));
            }
            finally
            {
                // The key is removed even when an assertion fails, so later tests see no
                // TransferCompliance setting.
                SetAppSetting("TransferCompliance", null);
            }
        }

        [Fact]
        public void Linked_entities_are_the_company_s_all_or_by_ids()
        {
            var exporter = Exporter();
            AssertScoped<Office>("Office", exporter.GetOfficeDataContainers, exporter.GetAllOfficeDataContainers);
            AssertScoped<Clinician>("Clinician", exporter.GetClinicianDataContainers, exporter.GetAllClinicianDataContainers);
            AssertScoped<ClinicalAssistant>("ClinicalAssistant", exporter.GetClinicalAssistantDataContainers, exporter.GetAllClinicalAssistantDataContainers);
            AssertScoped<User>("User", exporter.GetUserDataContainers, exporter.GetAllUserDataContainers);
            AssertScoped<Physician>("Physician", exporter.GetPhysicianDataContainers, exporter.GetAllPhysicianDataContainers);
            AssertScoped<SleepLab>("SleepLab", exporter.GetSleepLabDataContainers, exporter.GetAllSleepLabDataContainers);
            AssertScoped<InsuranceProvider>("InsuranceProvider", exporter.GetInsuranceProviderDataContainers, exporter.GetAllInsuranceProviderDataContainers);
            // Equipment is checked only for the all-rows query, because there is no by-ID query
            // for it.
            AssertScoped<Equipment>("Equipment", null, exporter.GetAllEquipmentDataContainers);
        }

        [Fact]
        public void Each_mapping_comes_from_its_own_query_for_the_patients_of_the_company()
        {
            var exporter = Exporter();
            // FacilityMapping is the row type for the office, sleep lab and insurance provider
            // mapping tables. Each table is still filled and queried on its own.
            AssertScoped<FacilityMapping>("OfficeMapping", exporter.GetOfficeMappingList);
            AssertScoped<ClinicianMapping>("ClinicianMapping", exporter.GetClinicianMappingList);
            AssertScoped<ClinicalAssistantMapping>("ClinicalAssistantMapping", exporter.GetClinicalAssistantMappingList);
            AssertScoped<UserMapping>("UserMapping", exporter.GetUserMappingList);
            AssertScoped<PhysicianMapping>("PhysicianMapping", exporter.GetPhysicianMappingList);
            AssertScoped<FacilityMapping>("SleepLabMapping", exporter.GetSleepLabMappingList);
            AssertScoped<FacilityMapping>("InsuranceProviderMapping", exporter.GetInsuranceProviderMappingList);
            AssertScoped<PatientMapping>("PatientMapping", exporter.GetPatientMappingList);
            AssertScoped<AccessoryMapping>("AccessoryMapping", exporter.GetAccessoryMappingList);
        }

        [Fact]
        public void Private_label_devices_come_from_database_2_4_on_for_the_identity_s_name_and_company()
        {
            var device = new ImportedDevice { DeviceCode = "PL-1", DeviceFile = new byte[] { 1, 2 } };
            _db.Add("ImportedDevice", 1, 1, device, userName: "admin");
            _db.Add("ImportedDevice", 1, 2, new ImportedDevice(), userName: "other");
            _db.Add("ImportedDevice", 2, 3, new ImportedDevice(), userName: "admin");
            // With version 2.3 nothing is returned even though a matching row exists. Versions 2.4
            // and 3.0 return only the row for user "admin" in company 1.
            Assert.Empty(Exporter("2.3").GetAllPrivateLabelDeviceDataContainers());
            foreach (var version in new[] { "2.4", "3.0" })
            {
                var exported = Assert.Single(Exporter(version).GetAllPrivateLabelDeviceDataContainers());
                Assert.Equal("PL-1", exported.DeviceCode);
                // Assert.Same expects the same byte array, not a copy of it.
                Assert.Same(device.DeviceFile, exported.DeviceFile);
            }
        }

        [Fact]
        public void Therapy_data_joins_channels_to_their_download_by_id_and_by_guid()
        {
            // Download 8 already holds this dictionary, and the test expects the exporter to keep
            // that same object. Download 7 has no channels of its own and gets the channel added
            // for it under key 3.
            var kept = new Dictionary<uint, List<Channel>>();
            Channel channel = new Channel(), guidChannel = new Channel();
            _db.Add("Download", 1, 1, new TherapyDownload { DownloadInteractionID = 7 });
            _db.Add("Download", 1, 1, new TherapyDownload { DownloadInteractionID = 8, Channels = kept });
            _db.Add("Download", 1, 2, new TherapyDownload { DownloadInteractionID = 9 });
            _db.AddChannel(1, 7, 3, channel);
            _db.AddChannel(2, 9, 4, guidChannel);
            var guid = Guid.NewGuid();
            // This guid is mapped to patient 2 of company 1, so a lookup by guid should return
            // only download 9. An unmapped guid is expected to throw EncoreException.
            _db.Add("PatientGuid", 1, 2, guid);
            var exporter = Exporter();

            var downloads = exporter.GetPatientTherapyData(1).Downloads;
            Assert.Equal(new[] { 7, 8 }, downloads.Select(d => d.DownloadInteractionID));
            Assert.Same(channel, Assert.Single(Assert.Single(downloads[0].Channels).Value));
            Assert.Same(kept, downloads[1].Channels);
            var byGuid = Assert.Single(exporter.GetPatientTherapyData(guid).Downloads);
            Assert.Same(guidChannel, Assert.Single(byGuid.Channels[4]));
            Assert.Throws<EncoreException>(() => exporter.GetPatientTherapyData(Guid.NewGuid()));
        }

        /// <summary>
        /// 2.22 is read but 2.5 is the lower bound, so the minor parts are compared as integers (22
        /// &gt; 5). 3.10 is excluded, so the range is within major version 2.
        /// </summary>
        [Theory]
        [InlineData("2.4", false)]
        [InlineData("2.5", true)]
        [InlineData("2.22", true)]
        [InlineData("2.23", false)]
        [InlineData("3.10", false)]
        public void Trial_status_is_read_for_database_2_5_to_2_22_and_device_status_always(string version, bool trialRead)
        {
            var trial = new AutoIQTrialStatusDT();
            var status = new DeviceStatusDT();
            _db.Add("TrialStatus", 1, 1, trial);
            _db.Add("DeviceStatus", 1, 1, status);
            var exporter = Exporter(version);
            // The trial status row is the same for every case. Only the version decides whether it
            // comes back, and device status is expected for every version.
            Assert.Equal(trialRead ? new[] { trial } : new AutoIQTrialStatusDT[0], exporter.GetDeviceTrialStatusData());
            Assert.Equal(new[] { status }, exporter.GetDeviceStatusData());
        }

        [Fact]
        public void Data_driven_conversion_gives_one_patient_s_device_and_accessory_prescriptions()
        {
            // Each table also holds a row for patient 2, so the results show that only patient 1's
            // prescriptions are returned. Device prescriptions come back as one key/value group
            // whose value holds the rows.
            var device = new InteractionBaseDT();
            var accessory = new AccessoryPrescriptionDT();
            _db.Add("DevicePrescription", 1, 1, device);
            _db.Add("DevicePrescription", 1, 2, new InteractionBaseDT());
            _db.Add("AccessoryPrescription", 1, 1, accessory);
            _db.Add("AccessoryPrescription", 1, 2, new AccessoryPrescriptionDT());
            var exporter = Exporter();
            Assert.Equal(new[] { device }, Assert.Single(exporter.GetDevicePrescriptions_DataDrivenConversion(1)).Value);
            Assert.Equal(new[] { accessory }, exporter.GetAccessoryPrescriptions_DataDrivenConversion(1));
        }
    }
}
