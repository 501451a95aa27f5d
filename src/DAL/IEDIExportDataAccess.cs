/*
 * Declares the read side of a bulk export as one interface. It covers patient selection and change
 * queries, the business units and people of a company, and patient-to-entity mappings. It also
 * covers per-patient interaction, reminder, note and prescription lookups, therapy downloads and
 * waveforms, and device status lists. Most queries come in pairs, one scoped by company and one by
 * an ID list, and both members of a pair share a result type. Entity and mapping queries return
 * flat lists, while per-patient queries return dictionaries from patient ID to that patient's
 * entries.
 */
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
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

namespace Encore.DAL.Interface.EPBulkExport
{
    /// <summary>
    /// The queries of a bulk export. A form that takes a company ID reads that company's rows; a
    /// form that takes ID lists reads the rows of those IDs. Per-patient results are keyed by
    /// patient ID. The version numbers tell which columns the connected database has.
    /// </summary>
    public interface IEDIExportDataAccess
    {
        /// <summary>
        /// Selection takes a company and a date filter, while the delta form below takes an export
        /// time and no company at all.
        /// </summary>
        IList<PatientSelection> GetPatientSelection(int companyId, DateTime patientInteractionDateFilter);
        IList<PatientSelection> GetPatientDelta(DateTime exportTime, DateTime patientInteractionDateFilter);
        /// <summary>
        /// Returns a count for the company rather than rows.
        /// </summary>
        int GetExpressMappingPatientCount(int companyId);

        /// <summary>
        /// Each business-unit and people type has an All form per company. Every type except
        /// Equipment also has an ID-list form that still takes the company ID alongside the IDs.
        /// </summary>
        IList<Equipment> GetAllEquipmentDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Office> GetAllOfficeDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Office> GetOfficeDataContainers(IList<int> officeIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Clinician> GetAllClinicianDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Clinician> GetClinicianDataContainers(IList<int> clinicianIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<ClinicalAssistant> GetAllClinicalAssistantDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<ClinicalAssistant> GetClinicalAssistantDataContainers(IList<int> clinicalAssistantIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<User> GetAllUserDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<User> GetUserDataContainers(IList<int> userIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Physician> GetAllPhysicianDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<Physician> GetPhysicianDataContainers(IList<int> physicianIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<SleepLab> GetAllSleepLabDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<SleepLab> GetSleepLabDataContainers(IList<int> sleepLabIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<InsuranceProvider> GetAllInsuranceProviderDataContainers(int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<InsuranceProvider> GetInsuranceProviderDataContainers(IList<int> insuranceProviderIDs, int companyId, int dbMajorVersion, int dbMinorVersion);

        /// <summary>
        /// Mapping queries take patient IDs plus the company. Offices, sleep labs and insurance
        /// providers all share the FacilityMapping type, so a mapping's kind is known only from
        /// which method returned it.
        /// </summary>
        IList<FacilityMapping> GetOfficeMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<ClinicianMapping> GetClinicianMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<ClinicalAssistantMapping> GetClinicalAssistantMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<UserMapping> GetUserMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<PhysicianMapping> GetPhysicianMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<FacilityMapping> GetSleepLabMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        IList<FacilityMapping> GetInsuranceProviderMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);
        /// <summary>
        /// This is the only mapping query that takes no version numbers.
        /// </summary>
        IList<PatientMapping> GetPatientMappingList(IList<int> patientIDs, int companyId);
        IList<AccessoryMapping> GetAccessoryMappingList(IList<int> patientIDs, int companyId, int dbMajorVersion, int dbMinorVersion);

        /// <summary>
        /// Unlike the business-unit ID-list forms, the ID-list form here takes no company ID, so
        /// the patient IDs alone choose the rows.
        /// </summary>
        IDictionary<int, PatientDT> GetPatients(int companyId, int dbMajorVersion, int dbMinorVersion);
        IDictionary<int, PatientDT> GetPatients(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion);
        /// <summary>
        /// Unlike the other pairs, the FOSQ pair has two different names, with the company form
        /// named Express; both forms return the same dictionary type.
        /// </summary>
        IDictionary<int, IList<FOSQDT>> GetExpressFosqInteractions(int companyId);
        IDictionary<int, IList<FOSQDT>> GetFosqInteractions(IList<int> patientIDs);
        IDictionary<int, IList<ESSDT>> GetESSInteractions(int companyId);
        IDictionary<int, IList<ESSDT>> GetESSInteractions(IList<int> patientIDs);
        IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions(int companyId);
        IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions(IList<int> patientIDs);
        /// <summary>
        /// Among the per-patient pairs, only patients, contacts, device prescriptions and equipment
        /// prescriptions take version numbers.
        /// </summary>
        IDictionary<int, IList<PatientContactDT>> GetPatientContacts(int companyId, int dbMajorVersion, int dbMinorVersion);
        IDictionary<int, IList<PatientContactDT>> GetPatientContacts(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion);
        IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions(int companyId);
        IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions(IList<int> patientIDs);
        IDictionary<int, IList<ComplianceVICDT>> GetComplianceVICInteractions(int companyId);
        IDictionary<int, IList<ComplianceVICDT>> GetComplianceVICInteractions(IList<int> patientIDs);
        IDictionary<int, IList<ComplianceVIC90DT>> GetComplianceVIC90Interactions(int companyId);
        IDictionary<int, IList<ComplianceVIC90DT>> GetComplianceVIC90Interactions(IList<int> patientIDs);
        IDictionary<int, IList<ReminderDT>> GetReminders(int companyId);
        IDictionary<int, IList<ReminderDT>> GetReminders(IList<int> patientIDs);
        IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions(int companyId);
        IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions(IList<int> patientIDs);
        /// <summary>
        /// Inactive days come back as plain dates rather than data containers.
        /// </summary>
        IDictionary<int, IList<DateTime>> GetComplianceInactiveDays(int companyId);
        IDictionary<int, IList<DateTime>> GetComplianceInactiveDays(IList<int> patientIDs);
        /// <summary>
        /// Interaction stubs and device prescriptions are both typed on InteractionBaseDT, so their
        /// entries can be of any class derived from it.
        /// </summary>
        IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs(int companyId);
        IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs(IList<int> patientIDs);
        IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(int companyId, int dbMajorVersion, int dbMinorVersion);
        IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion);
        /// <summary>
        /// This single-patient form still returns a dictionary keyed by patient ID, while its
        /// equipment counterpart below returns a plain list for that patient.
        /// </summary>
        IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions_DataDrivenConversion(int patientID);
        IDictionary<int, IList<NoteDT>> GetNotes(int companyId);
        IDictionary<int, IList<NoteDT>> GetNotes(IList<int> patientIDs);
        IDictionary<int, IList<AccessoryPrescriptionDT>> GetEquipmentPrescriptions(int companyId, int dbMajorVersion, int dbMinorVersion);
        IDictionary<int, IList<AccessoryPrescriptionDT>> GetEquipmentPrescriptions(IList<int> patientIDs, int dbMajorVersion, int dbMinorVersion);
        IList<AccessoryPrescriptionDT> GetEquipmentPrescriptions_DataDrivenConversion(int patientID);
        /// <summary>
        /// Download links are the only per-patient query whose ID-list form also takes the company
        /// ID.
        /// </summary>
        IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetPatientDownloadPrescriptionLinks(int companyId);
        IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetPatientDownloadPrescriptionLinks(IList<int> patientIDs, int companyId);

        /// <summary>
        /// The patient's therapy downloads; Downloads is never null.
        /// </summary>
        TherapyDownloadsDT GetPatientTherapyData(int patientID, int dbMajorVersion, int dbMinorVersion);

        /// <summary>
        /// The patient's waveform channels, keyed by download interaction ID, then by channel number.
        /// </summary>
        IDictionary<int, IDictionary<uint, List<Channel>>> GetWaveFormData(int patientID, int dbMajorVersion, int dbMinorVersion);

        /// <summary>
        /// Neither status query takes a company, patient or version argument.
        /// </summary>
        IList<AutoIQTrialStatusDT> GetAutoIQTrialStatusData();
        IList<DeviceStatusDT> GetDeviceStatusData();
    }
}
