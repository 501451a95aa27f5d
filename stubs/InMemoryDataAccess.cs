// STAND-IN for the data layer and its database, which the library's caller hands in through
// DIContext. It is not the real data layer: it keeps rows in memory, and every query computes its
// answer from those rows by its arguments. Version arguments are ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Encore.DAL.Interface;
using Encore.DAL.Interface.EPBulkExport;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.EDI.DataContainers.Types.Reminder;

namespace Encore.Stubs
{
    public class InMemoryDataAccess : IEDIExportDataAccess, IDeviceDefinitionDataAccess, IPatientDataAccess, IAppConfigDataAccess
    {
        private class Row
        {
            public string Table;
            public int CompanyId;
            public int Id;
            public object Item;
            public DateTime Date;
            public string UserName;
        }

        private readonly List<Row> _rows = new List<Row>();

        /// <summary>
        /// The version string that GetCurrentDatabaseVersion returns.
        /// </summary>
        public string DatabaseVersion { get; set; }

        /// <summary>
        /// Adds a row to a table. The ID is the patient's for per-patient tables and mappings, else the
        /// entity's own. The tables: Patient, PatientSelection (dated), PatientGuid (item: the Guid),
        /// FOSQ, ESS, ShortFOSQ, PatientContact, PhoneInCompliance, ComplianceVIC, ComplianceVIC90,
        /// Reminder, ReminderInteraction, InactiveDay (item: the DateTime), InteractionStub,
        /// DevicePrescription, Note, AccessoryPrescription, DownloadRxLink, Download; Office, Clinician,
        /// ClinicalAssistant, User, Physician, SleepLab, InsuranceProvider, Equipment; OfficeMapping,
        /// ClinicianMapping, ClinicalAssistantMapping, UserMapping, PhysicianMapping, SleepLabMapping,
        /// InsuranceProviderMapping, PatientMapping, AccessoryMapping; ImportedDevice (with a user
        /// name); TrialStatus, DeviceStatus.
        /// </summary>
        public void Add(string table, int companyId, int id, object item, DateTime date = default(DateTime), string userName = null)
        {
            _rows.Add(new Row { Table = table, CompanyId = companyId, Id = id, Item = item, Date = date, UserName = userName });
        }

        /// <summary>
        /// Adds a waveform channel of one of the patient's downloads.
        /// </summary>
        public void AddChannel(int patientID, int downloadInteractionID, uint channelNumber, Channel channel)
        {
            Add("Waveform", 0, patientID, Tuple.Create(downloadInteractionID, channelNumber, channel));
        }

        private IEnumerable<Row> Rows(string table, Func<Row, bool> where)
        {
            return _rows.Where(r => r.Table == table && where(r));
        }

        private IList<T> List<T>(string table, Func<Row, bool> where)
        {
            return Rows(table, where).Select(r => (T)r.Item).ToList();
        }

        private IDictionary<int, IList<T>> ByPatient<T>(string table, Func<Row, bool> where)
        {
            IDictionary<int, IList<T>> lookup = new Dictionary<int, IList<T>>();
            foreach (var patientRows in Rows(table, where).GroupBy(r => r.Id))
            {
                lookup[patientRows.Key] = patientRows.Select(r => (T)r.Item).ToList();
            }
            return lookup;
        }

        private static Func<Row, bool> Of(int companyId)
        {
            return r => r.CompanyId == companyId;
        }

        private static Func<Row, bool> Of(IList<int> ids)
        {
            return r => ids.Contains(r.Id);
        }

        private static Func<Row, bool> Of(IList<int> ids, int companyId)
        {
            return r => ids.Contains(r.Id) && r.CompanyId == companyId;
        }

        public string GetCurrentDatabaseVersion()
        {
            return DatabaseVersion;
        }

        public int GetPatientIDByGuid(Guid patientGuid)
        {
            return Rows("PatientGuid", r => patientGuid.Equals(r.Item)).Select(r => r.Id).FirstOrDefault();
        }

        public IList<ImportedDevice> GetImportedDevices(string userName, int companyId)
        {
            return List<ImportedDevice>("ImportedDevice", r => r.CompanyId == companyId && r.UserName == userName);
        }

        public IList<PatientSelection> GetPatientSelection(int companyId, DateTime patientInteractionDateFilter)
        {
            return List<PatientSelection>("PatientSelection", r => r.CompanyId == companyId && r.Date >= patientInteractionDateFilter);
        }

        /// <summary>
        /// The patients of any company whose selection row is dated after the export time and on or
        /// after the filter.
        /// </summary>
        public IList<PatientSelection> GetPatientDelta(DateTime exportTime, DateTime patientInteractionDateFilter)
        {
            return List<PatientSelection>("PatientSelection", r => r.Date > exportTime && r.Date >= patientInteractionDateFilter);
        }

        public int GetExpressMappingPatientCount(int companyId)
        {
            return Rows("Patient", Of(companyId)).Count();
        }

        public IList<Equipment> GetAllEquipmentDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Equipment>("Equipment", Of(companyId));
        }

        public IList<Office> GetAllOfficeDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Office>("Office", Of(companyId));
        }

        public IList<Office> GetOfficeDataContainers(IList<int> officeIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Office>("Office", Of(officeIDs, companyId));
        }

        public IList<Clinician> GetAllClinicianDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Clinician>("Clinician", Of(companyId));
        }

        public IList<Clinician> GetClinicianDataContainers(IList<int> clinicianIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Clinician>("Clinician", Of(clinicianIDs, companyId));
        }

        public IList<ClinicalAssistant> GetAllClinicalAssistantDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<ClinicalAssistant>("ClinicalAssistant", Of(companyId));
        }

        public IList<ClinicalAssistant> GetClinicalAssistantDataContainers(IList<int> clinicalAssistantIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<ClinicalAssistant>("ClinicalAssistant", Of(clinicalAssistantIDs, companyId));
        }

        public IList<User> GetAllUserDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<User>("User", Of(companyId));
        }

        public IList<User> GetUserDataContainers(IList<int> userIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<User>("User", Of(userIDs, companyId));
        }

        public IList<Physician> GetAllPhysicianDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Physician>("Physician", Of(companyId));
        }

        public IList<Physician> GetPhysicianDataContainers(IList<int> physicianIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<Physician>("Physician", Of(physicianIDs, companyId));
        }

        public IList<SleepLab> GetAllSleepLabDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<SleepLab>("SleepLab", Of(companyId));
        }

        public IList<SleepLab> GetSleepLabDataContainers(IList<int> sleepLabIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<SleepLab>("SleepLab", Of(sleepLabIDs, companyId));
        }

        public IList<InsuranceProvider> GetAllInsuranceProviderDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<InsuranceProvider>("InsuranceProvider", Of(companyId));
        }

        public IList<InsuranceProvider> GetInsuranceProviderDataContainers(IList<int> insuranceProviderIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<InsuranceProvider>("InsuranceProvider", Of(insuranceProviderIDs, companyId));
        }

        public IList<FacilityMapping> GetOfficeMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<FacilityMapping>("OfficeMapping", Of(patientIDs, companyId));
        }

        public IList<ClinicianMapping> GetClinicianMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<ClinicianMapping>("ClinicianMapping", Of(patientIDs, companyId));
        }

        public IList<ClinicalAssistantMapping> GetClinicalAssistantMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<ClinicalAssistantMapping>("ClinicalAssistantMapping", Of(patientIDs, companyId));
        }

        public IList<UserMapping> GetUserMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<UserMapping>("UserMapping", Of(patientIDs, companyId));
        }

        public IList<PhysicianMapping> GetPhysicianMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<PhysicianMapping>("PhysicianMapping", Of(patientIDs, companyId));
        }

        public IList<FacilityMapping> GetSleepLabMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<FacilityMapping>("SleepLabMapping", Of(patientIDs, companyId));
        }

        public IList<FacilityMapping> GetInsuranceProviderMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<FacilityMapping>("InsuranceProviderMapping", Of(patientIDs, companyId));
        }

        public IList<PatientMapping> GetPatientMappingList(IList<int> patientIDs, int companyId)
        {
            return List<PatientMapping>("PatientMapping", Of(patientIDs, companyId));
        }

        public IList<AccessoryMapping> GetAccessoryMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return List<AccessoryMapping>("AccessoryMapping", Of(patientIDs, companyId));
        }

        public IDictionary<int, PatientDT> GetPatients(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return Rows("Patient", Of(companyId)).ToDictionary(r => r.Id, r => (PatientDT)r.Item);
        }

        public IDictionary<int, PatientDT> GetPatients(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion)
        {
            return Rows("Patient", Of(patientIDs)).ToDictionary(r => r.Id, r => (PatientDT)r.Item);
        }

        public IDictionary<int, IList<FOSQDT>> GetExpressFosqInteractions(int companyId)
        {
            return ByPatient<FOSQDT>("FOSQ", Of(companyId));
        }

        public IDictionary<int, IList<FOSQDT>> GetFosqInteractions(IList<int> patientIDs)
        {
            return ByPatient<FOSQDT>("FOSQ", Of(patientIDs));
        }

        public IDictionary<int, IList<ESSDT>> GetESSInteractions(int companyId)
        {
            return ByPatient<ESSDT>("ESS", Of(companyId));
        }

        public IDictionary<int, IList<ESSDT>> GetESSInteractions(IList<int> patientIDs)
        {
            return ByPatient<ESSDT>("ESS", Of(patientIDs));
        }

        public IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions(int companyId)
        {
            return ByPatient<ShortFOSQDT>("ShortFOSQ", Of(companyId));
        }

        public IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions(IList<int> patientIDs)
        {
            return ByPatient<ShortFOSQDT>("ShortFOSQ", Of(patientIDs));
        }

        public IDictionary<int, IList<PatientContactDT>> GetPatientContacts(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<PatientContactDT>("PatientContact", Of(companyId));
        }

        public IDictionary<int, IList<PatientContactDT>> GetPatientContacts(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<PatientContactDT>("PatientContact", Of(patientIDs));
        }

        public IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions(int companyId)
        {
            return ByPatient<PhoneInComplianceDT>("PhoneInCompliance", Of(companyId));
        }

        public IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions(IList<int> patientIDs)
        {
            return ByPatient<PhoneInComplianceDT>("PhoneInCompliance", Of(patientIDs));
        }

        public IDictionary<int, IList<ComplianceVICDT>> GetComplianceVICInteractions(int companyId)
        {
            return ByPatient<ComplianceVICDT>("ComplianceVIC", Of(companyId));
        }

        public IDictionary<int, IList<ComplianceVICDT>> GetComplianceVICInteractions(IList<int> patientIDs)
        {
            return ByPatient<ComplianceVICDT>("ComplianceVIC", Of(patientIDs));
        }

        public IDictionary<int, IList<ComplianceVIC90DT>> GetComplianceVIC90Interactions(int companyId)
        {
            return ByPatient<ComplianceVIC90DT>("ComplianceVIC90", Of(companyId));
        }

        public IDictionary<int, IList<ComplianceVIC90DT>> GetComplianceVIC90Interactions(IList<int> patientIDs)
        {
            return ByPatient<ComplianceVIC90DT>("ComplianceVIC90", Of(patientIDs));
        }

        public IDictionary<int, IList<ReminderDT>> GetReminders(int companyId)
        {
            return ByPatient<ReminderDT>("Reminder", Of(companyId));
        }

        public IDictionary<int, IList<ReminderDT>> GetReminders(IList<int> patientIDs)
        {
            return ByPatient<ReminderDT>("Reminder", Of(patientIDs));
        }

        public IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions(int companyId)
        {
            return ByPatient<ReminderInteractionDT>("ReminderInteraction", Of(companyId));
        }

        public IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions(IList<int> patientIDs)
        {
            return ByPatient<ReminderInteractionDT>("ReminderInteraction", Of(patientIDs));
        }

        public IDictionary<int, IList<DateTime>> GetComplianceInactiveDays(int companyId)
        {
            return ByPatient<DateTime>("InactiveDay", Of(companyId));
        }

        public IDictionary<int, IList<DateTime>> GetComplianceInactiveDays(IList<int> patientIDs)
        {
            return ByPatient<DateTime>("InactiveDay", Of(patientIDs));
        }

        public IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs(int companyId)
        {
            return ByPatient<InteractionBaseDT>("InteractionStub", Of(companyId));
        }

        public IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs(IList<int> patientIDs)
        {
            return ByPatient<InteractionBaseDT>("InteractionStub", Of(patientIDs));
        }

        public IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<InteractionBaseDT>("DevicePrescription", Of(companyId));
        }

        public IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<InteractionBaseDT>("DevicePrescription", Of(patientIDs));
        }

        public IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions_DataDrivenConversion(int patientID)
        {
            return ByPatient<InteractionBaseDT>("DevicePrescription", r => r.Id == patientID);
        }

        public IDictionary<int, IList<NoteDT>> GetNotes(int companyId)
        {
            return ByPatient<NoteDT>("Note", Of(companyId));
        }

        public IDictionary<int, IList<NoteDT>> GetNotes(IList<int> patientIDs)
        {
            return ByPatient<NoteDT>("Note", Of(patientIDs));
        }

        public IDictionary<int, IList<AccessoryPrescriptionDT>> GetEquipmentPrescriptions(int companyId, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<AccessoryPrescriptionDT>("AccessoryPrescription", Of(companyId));
        }

        public IDictionary<int, IList<AccessoryPrescriptionDT>> GetEquipmentPrescriptions(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion)
        {
            return ByPatient<AccessoryPrescriptionDT>("AccessoryPrescription", Of(patientIDs));
        }

        public IList<AccessoryPrescriptionDT> GetEquipmentPrescriptions_DataDrivenConversion(int patientID)
        {
            return List<AccessoryPrescriptionDT>("AccessoryPrescription", r => r.Id == patientID);
        }

        public IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetPatientDownloadPrescriptionLinks(int companyId)
        {
            return ByPatient<DownloadPrescriptionLinkDT>("DownloadRxLink", Of(companyId));
        }

        public IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetPatientDownloadPrescriptionLinks(IList<int> patientIDs, int companyId)
        {
            return ByPatient<DownloadPrescriptionLinkDT>("DownloadRxLink", Of(patientIDs, companyId));
        }

        public TherapyDownloadsDT GetPatientTherapyData(int patientID, int dbMajorVersion, int dbMinorVersion)
        {
            return new TherapyDownloadsDT { Downloads = List<TherapyDownload>("Download", r => r.Id == patientID) };
        }

        public IDictionary<int, IDictionary<uint, List<Channel>>> GetWaveFormData(int patientID, int dbMajorVersion, int dbMinorVersion)
        {
            IDictionary<int, IDictionary<uint, List<Channel>>> lookup = new Dictionary<int, IDictionary<uint, List<Channel>>>();
            foreach (var wave in List<Tuple<int, uint, Channel>>("Waveform", r => r.Id == patientID))
            {
                if (!lookup.ContainsKey(wave.Item1))
                {
                    lookup[wave.Item1] = new Dictionary<uint, List<Channel>>();
                }
                if (!lookup[wave.Item1].ContainsKey(wave.Item2))
                {
                    lookup[wave.Item1][wave.Item2] = new List<Channel>();
                }
                lookup[wave.Item1][wave.Item2].Add(wave.Item3);
            }
            return lookup;
        }

        public IList<AutoIQTrialStatusDT> GetAutoIQTrialStatusData()
        {
            return List<AutoIQTrialStatusDT>("TrialStatus", r => true);
        }

        public IList<DeviceStatusDT> GetDeviceStatusData()
        {
            return List<DeviceStatusDT>("DeviceStatus", r => true);
        }
    }
}
