/*
 * Reads clinical, equipment and therapy records out of the source database for bulk export. Most
 * queries are scoped to the company of the current thread's EncoreIdentity and carry the database
 * major and minor version, so the data layer can choose which columns to read. The constructor
 * parses that version once into two fields, and every later version-dependent call reuses them.
 * Reference data such as offices, clinicians, users and insurers comes straight from the data
 * access layer, for the whole company or for given IDs. Patient export loads one per-patient
 * lookup per record kind, then walks the demographics lookup and folds each patient's entries into
 * that patient's container.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Encore.DAL.Interface;
using Encore.DAL.Interface.EPBulkExport;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.EDI.DataContainers.EDIClient;
using Encore.DI;
using Encore.CoreExceptions;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Types;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.Reminder;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Channel = Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic.Channel;

namespace Encore.BL.EDIBulkExport
{
    /// <summary>
    /// Apart from the two version numbers it holds no state. Company scope is read from
    /// Thread.CurrentPrincipal on each call, so one instance answers for whichever identity is on
    /// the calling thread at that moment. Creating an instance queries the database version, so
    /// construction itself can throw when that version cannot be parsed.
    /// </summary>
    public class EDIBulkExporter 
    {
        // These  variables store the current version of the database. This tell what
        // columns are available to us to query and what data to collect. If a new column is 
        // added in a future release of the database, when trying to export data from an earlier
        // version we will still be able to extract data without even knowing the new column exists. 
        // We simply do not look for it.
        private int _dbMajorVersion;
        /// <summary>
        /// Set only in the constructor. A version string of "2.4" gives major 2 and minor 4, and
        /// these are the numbers the private-label and trial-status gates below compare against.
        /// </summary>
        private int _dbMinorVersion;
        
        /// <summary>
        /// Initializes the class and stores the current version of the database
        /// that is being accessed. 
        /// </summary>
        public EDIBulkExporter()
        {
            // Runs before any query can be made, so every method can rely on both fields holding
            // parsed numbers. A version with fewer than two parts throws an EncoreException here,
            // and a non-numeric part throws from Convert.ToInt32, so an instance never exists with
            // an unparsed version.
            GetEncoreDataBaseVersion(out _dbMajorVersion, out _dbMinorVersion);
        }

        /// <summary>
        /// Scoped by the caller's company and the interaction date cutoff, with the filtering done
        /// in the data access layer. No version numbers are passed, so this result does not depend
        /// on the fields.
        /// </summary>
        public IList<PatientSelection> GetPatientSelection(DateTime patientInteractionDateFilter)
        {
            // The as cast yields null when the thread's identity is not an EncoreIdentity, and
            // reading CompanyId two lines down then throws a NullReferenceException. Every method
            // here that reads identity has the same precondition: an EncoreIdentity must be on the
            // current principal.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            // Resolved by name from the DI context on each call rather than held in a field. The
            // explicit cast throws InvalidCastException if the object registered under this name
            // does not implement IEDIExportDataAccess.
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientSelection(identity.CompanyId, patientInteractionDateFilter);
        }

        /// <summary>
        /// Unlike its neighbours, this reads no identity and passes no company ID or version
        /// numbers. The delta is whatever the data layer returns for the export time and date
        /// filter alone.
        /// </summary>
        public IList<PatientSelection> GetPatientDelta(DateTime exportTime, DateTime patientInteractionDateFilter)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientDelta(exportTime, patientInteractionDateFilter);
            
        }

        /// <summary>
        /// All equipment for the caller's company. The version pair lets the data layer leave out
        /// columns that the connected database does not have.
        /// </summary>
        public IList<Equipment> GetAllEquipmentDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllEquipmentDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
                       
        }

        /// <summary>
        /// Accessory mappings for the listed patients within the caller's company. The ID list is
        /// handed to the data layer unchanged, so the result for an empty list depends on that
        /// layer.
        /// </summary>
        public IList<AccessoryMapping> GetAccessoryMappingList(IList<int> patientIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAccessoryMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Returns private-label devices for the caller's company, or an empty list on databases
        /// older than 2.4.
        /// </summary>
        public IList<PrivateLabelDeviceDT> GetAllPrivateLabelDeviceDataContainers()
        {
            // Starts empty, so an older database, or a newer one with no imported devices, yields
            // an empty list rather than null.
            IList<PrivateLabelDeviceDT> containerList = new List<PrivateLabelDeviceDT>();

            // if import/export feature does not exist in database version then return an empty list
            if ((_dbMajorVersion > 2) || (_dbMajorVersion == 2 && _dbMinorVersion >= 4))
            {
                // since private label devices aren't supported by the EDI database (on premise only) there isn't a data access call to get the devices
                // instead the private label devices are obtained using the same function used to populate the import/export of a facility
                // which will pull back the private label devices available for export by the facility.
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                // Reached only for version 2.4 or later. Version 2.3 skips the block, while 2.4
                // and 3.0 both enter it, because any major version above 2 passes regardless of
                // minor. This data access object is resolved under a different name from the
                // export one.
                IDeviceDefinitionDataAccess dataAccess = (IDeviceDefinitionDataAccess)DIContext.GetObject("DeviceDefinitionDataAccess");
                // The device-definition lookup takes the user name as well as the company ID,
                // unlike the export queries, which take only the company.
                IList<ImportedDevice> importedDevices = dataAccess.GetImportedDevices(identity.Name, identity.CompanyId);

                // Builds one PrivateLabelDeviceDT per imported device, in the order returned. Only
                // DeviceCode and DeviceFile are copied across; no other ImportedDevice data
                // reaches the export.
                foreach (var importedDevice in importedDevices)
                {
                    containerList.Add(new PrivateLabelDeviceDT()
                    {
                        DeviceCode = importedDevice.DeviceCode,
                        DeviceFile = importedDevice.DeviceFile
                    });
                }
            }
            
            // Returns the list built here in both branches, never null.
            return containerList;
        }

        /// <summary>
        /// Gets the list of office mappings for the given patientId
        /// </summary>
        public IList<FacilityMapping> GetOfficeMappingList(IList<int> patientIDs)
        {
            // Returns FacilityMapping entries, the same type that the sleep-lab and
            // insurance-provider mapping lists return. Callers can tell them apart only by which
            // method produced them.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            // Company ID and version pair accompany the patient IDs, as in every mapping list
            // except the patient one.
            return dataAccess.GetOfficeMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }
       
        /// <summary>
        /// Whole-company office list. The ID-filtered overload below also passes the company ID, so
        /// both are restricted to the caller's company.
        /// </summary>
        public IList<Office> GetAllOfficeDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            // Same argument shape as the other whole-company reference queries: company ID
            // followed by major and minor version.
            return dataAccess.GetAllOfficeDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);                        
        }

        /// <summary>
        /// Passes the company ID alongside the explicit office IDs, so the query is scoped by both
        /// rather than by the IDs alone.
        /// </summary>
        public IList<Office> GetOfficeDataContainers(IList<int> officeIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetOfficeDataContainers(officeIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Each reference kind comes as a trio of mapping list, whole-company list and by-ID list.
        /// All three read identity and forward the version fields in the same way.
        /// </summary>
        public IList<ClinicianMapping> GetClinicianMappingList(IList<int> patientIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetClinicianMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Every clinician for the company, with the version pair deciding which columns are read.
        /// </summary>
        public IList<Clinician> GetAllClinicianDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllClinicianDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Clinicians limited to the given IDs and the caller's company.
        /// </summary>
        public IList<Clinician> GetClinicianDataContainers(IList<int> clinicianIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetClinicianDataContainers(clinicianIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Gets the list of clinical assistant mappings for the given patientId
        /// </summary>
        public IList<ClinicalAssistantMapping> GetClinicalAssistantMappingList(IList<int> patientIDs)
        {
            // Clinical assistant mappings follow the same shape as the clinician ones: patient
            // IDs, company ID, then the version pair.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetClinicalAssistantMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Whole-company clinical assistants.
        /// </summary>
        public IList<ClinicalAssistant> GetAllClinicalAssistantDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllClinicalAssistantDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Clinical assistants for the given IDs within the caller's company.
        /// </summary>
        public IList<ClinicalAssistant> GetClinicalAssistantDataContainers(IList<int> clinicalAssistantIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetClinicalAssistantDataContainers(clinicalAssistantIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Gets the list of user mappings for the given patientId
        /// </summary>
        public IList<UserMapping> GetUserMappingList(IList<int> patientIDs)
        {
            // User mappings for the listed patients, scoped to the caller's company and read
            // according to the database version.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetUserMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// All users for the company.
        /// </summary>
        public IList<User> GetAllUserDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllUserDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Users for the given IDs, still restricted to the caller's company.
        /// </summary>
        public IList<User> GetUserDataContainers(IList<int> userIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetUserDataContainers(userIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Gets the list of physician mappings for the given patientId
        /// </summary>
        public IList<PhysicianMapping> GetPhysicianMappingList(IList<int> patientIDs)
        {
            // Physician mappings for the listed patients in the caller's company.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPhysicianMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Whole-company physicians.
        /// </summary>
        public IList<Physician> GetAllPhysicianDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllPhysicianDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Physicians for the given IDs within the company.
        /// </summary>
        public IList<Physician> GetPhysicianDataContainers(IList<int> physicianIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPhysicianDataContainers(physicianIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Gets the list of sleep lab mappings for the given patientId
        /// </summary>
        public IList<FacilityMapping> GetSleepLabMappingList(IList<int> patientIDs)
        {
            // Returns FacilityMapping, like the office and insurance-provider mapping lists.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetSleepLabMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }
        
        /// <summary>
        /// All sleep labs for the company.
        /// </summary>
        public IList<SleepLab> GetAllSleepLabDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllSleepLabDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);                        
        }

        /// <summary>
        /// Sleep labs for the given IDs, scoped to the company.
        /// </summary>
        public IList<SleepLab> GetSleepLabDataContainers(IList<int> sleepLabIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetSleepLabDataContainers(sleepLabIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Insurance-provider mappings also come back as FacilityMapping entries.
        /// </summary>
        public IList<FacilityMapping> GetInsuranceProviderMappingList(IList<int> patientIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetInsuranceProviderMappingList(patientIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }
        
        /// <summary>
        /// Whole-company insurance providers.
        /// </summary>
        public IList<InsuranceProvider> GetAllInsuranceProviderDataContainers()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetAllInsuranceProviderDataContainers(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);                        
        }

        /// <summary>
        /// Insurance providers for the given IDs within the company.
        /// </summary>
        public IList<InsuranceProvider> GetInsuranceProviderDataContainers(IList<int> insuranceProviderIDs)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetInsuranceProviderDataContainers(insuranceProviderIDs, identity.CompanyId, _dbMajorVersion, _dbMinorVersion);                        
        }

        /// <summary>
        /// Gets the list of patient mappings for the given patientId
        /// </summary>
        public IList<PatientMapping> GetPatientMappingList(IList<int> patientIDs)
        {
            // Unlike the other mapping lists, this passes neither version number, so patient
            // mappings do not vary with the database version at this layer.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientMappingList(patientIDs, identity.CompanyId);
        }

        /// <summary>
        /// Count of Express-mapped patients, scoped by company only, with no version pair.
        /// </summary>
        public int GetExpressMappingPatientCount()
        {
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            var dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetExpressMappingPatientCount(identity.CompanyId);
        }


        /// <summary>
        /// Full-company patient export. It issues every bulk query up front, each returning a
        /// dictionary keyed by patient ID. It then visits each demographic record once and attaches
        /// that patient's entries from every other lookup.
        /// </summary>
        public IList<PatientDT> GetPatients()
        {
            // This lookup drives the loop below. A patient with interactions but no demographic
            // entry is never emitted, and the output order follows this dictionary's enumeration.
            var demographicLookup = GetPatientsDemographics(_dbMajorVersion, _dbMinorVersion);
            // The full export calls the Express FOSQ query, while the ID-filtered overload calls
            // GetFosqInteractions. These are separate data access methods.
            var fosqList = GetExpressFosqInteractions();
            var essList = GetESSInteractions();
            var shortFosqList = GetShortFosqInteractions();
            // The contacts helper passes the version fields, so contact columns are read according
            // to the database version.
            var patientContactLookup = GetPatientContacts();
            var phoneInComplianceLookup = GetPhoneInComplianceInteractions();
            var complianceVicLookup = GetComplainceVICInteractions();
            var complianceVic90Lookup = GetComplainceVIC90Interactions();
            var reminderLookup = GetReminders();
            var reminderInteractionLookup = GetReminderInteractions();
            var complianceInactiveDaysLookup = GetComplianceInactiveDays();
            // Starts as an empty dictionary rather than null. When TransferCompliance is off,
            // every lookup in the loop simply misses and no stubs are added, with no separate null
            // check on the dictionary.
            IDictionary<int, IList<InteractionBaseDT>> interactionStubsLookup = new Dictionary<int, IList<InteractionBaseDT>>();
            // Device prescriptions receive the version pair as arguments. Demographics, contacts
            // and accessory prescriptions also depend on the version.
            var devicePrescriptions = GetDevicePrescriptions(_dbMajorVersion, _dbMinorVersion);
            var downloadRxLinkLookup = GetDownloadPrescriptionLinks();

            // The setting defaults to 1 when absent, so stubs are loaded unless it is set to
            // something other than 1. Values of 0 and 2 both skip the query.
            if (Config.GetInt("TransferCompliance", 1) == 1)
            {
                interactionStubsLookup = GetInteractionStubs();
            }

            var notesLookup = GetNotes();
            // Filled from the equipment-prescription query, and its entries end up in the
            // patient's Interactions list.
            var accessoryPrescriptionLookup = GetAccessoryPrescriptions();

            // Holds one container per demographic record, in loop order.
            IList<PatientDT> pList = new List<PatientDT>();

            foreach (var kvpDemographic in demographicLookup)
            {
                // The same integer ID keys every lookup, so a patient's records from different
                // queries meet here.
                var patientId = kvpDemographic.Key;
                // Demographic container that the remaining data is attached to. It is passed by
                // ref to the Assign helpers, which never replace it.
                var pDT = kvpDemographic.Value;

                // These allocations are thrown away. TryGetValue must assign its out argument, and
                // with the standard dictionary a missing key leaves it null. The null checks below
                // rely on that to skip record kinds the patient has none of.
                IList<FOSQDT> fodtList = new List<FOSQDT>();
                IList<ESSDT> esdtList = new List<ESSDT>();
                IList<ShortFOSQDT> sdtList = new List<ShortFOSQDT>();
                IList<PatientContactDT> pcDTList = new List<PatientContactDT>();
                IList<PhoneInComplianceDT> phicDTList = new List<PhoneInComplianceDT>();
                IList<ComplianceVICDT> vicDTList = new List<ComplianceVICDT>();
                IList<ComplianceVIC90DT> vic90DTList = new List<ComplianceVIC90DT>();
                IList<ReminderDT> rDTList = new List<ReminderDT>();
                IList<ReminderInteractionDT> riDTList = new List<ReminderInteractionDT>();
                IList<DateTime> ciaDTList = new List<DateTime>();
                IList<InteractionBaseDT> isList = new List<InteractionBaseDT>();
                IList<InteractionBaseDT> devicePrescriptionList = new List<InteractionBaseDT>();
                IList<NoteDT> notes = new List<NoteDT>();
                IList<AccessoryPrescriptionDT> accessoryPrescriptionList = new List<AccessoryPrescriptionDT>();
                IList<DownloadPrescriptionLinkDT> downloadPrescriptionLinksList = new List<DownloadPrescriptionLinkDT>(); 

                // find the values for patient id key and assign to value
                fosqList.TryGetValue(patientId, out fodtList);
                essList.TryGetValue(patientId, out esdtList);
                shortFosqList.TryGetValue(patientId, out sdtList);
                patientContactLookup.TryGetValue(patientId, out pcDTList);
                phoneInComplianceLookup.TryGetValue(patientId, out phicDTList);
                complianceVicLookup.TryGetValue(patientId, out vicDTList);
                complianceVic90Lookup.TryGetValue(patientId, out vic90DTList);
                reminderLookup.TryGetValue(patientId, out rDTList);
                reminderInteractionLookup.TryGetValue(patientId, out riDTList);
                complianceInactiveDaysLookup.TryGetValue(patientId, out ciaDTList);
                // With TransferCompliance off this lookup is empty, so isList is null for every
                // patient and nothing is assigned.
                interactionStubsLookup.TryGetValue(patientId, out isList);
                devicePrescriptions.TryGetValue(patientId, out devicePrescriptionList);
                notesLookup.TryGetValue(patientId, out notes);
                accessoryPrescriptionLookup.TryGetValue(patientId, out accessoryPrescriptionList);
                downloadRxLinkLookup.TryGetValue(patientId, out downloadPrescriptionLinksList);

                // Initialize 
                pDT.Interactions = new List<InteractionBaseDT>();
                // These assignments, together with Interactions on the line above, replace
                // whatever collections the demographics query set. Every list starts empty, so the
                // Assign helpers can add to them without null checks and no entries from earlier
                // are kept.
                pDT.ComplianceInactiveDays = new List<DateTime>();
                pDT.ReminderInteractions = new List<ReminderInteractionDT>();
                pDT.Reminders = new List<ReminderDT>();
                pDT.Notes = new List<NoteDT>();
                pDT.DownloadRxLinks = new List<DownloadPrescriptionLinkDT>();
                                
                // Interactions is filled in a fixed order: FOSQ, ESS, short FOSQ, contacts,
                // phone-in compliance, VIC, VIC90, interaction stubs, device prescriptions, then
                // accessory prescriptions. Reminders, reminder interactions, inactive days, notes
                // and download links each go to their own list.
                if (fodtList != null)
                {
                    // Assign it to patient data container
                    AssignFosq(ref pDT, fodtList);
                }
                if (esdtList != null)
                {
                    // Assign it to patient data container
                    AssignESS(ref pDT, esdtList);
                }
                if (sdtList != null)
                {
                    // Assign it to patient data container
                    AssignShortFosq(ref pDT, sdtList);
                }
                if (pcDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientContacts(ref pDT, pcDTList);
                }
                if (phicDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientPHIC(ref pDT, phicDTList);
                }
                if (vicDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientComplianceVIC(ref pDT, vicDTList);
                }
                if (vic90DTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientComplianceVIC90(ref pDT, vic90DTList);
                }
                if (rDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientReminders(ref pDT, rDTList);
                }
                if (riDTList != null)
                {
                    // Assign it to patient data container
                    AssignReminderInteraction(ref pDT, riDTList);
                }
                // Inactive days are plain DateTime values and go to ComplianceInactiveDays, not
                // Interactions.
                if (ciaDTList != null)
                {
                    // Assign it to patient data container
                    AssignComplianceInactiveDays(ref pDT, ciaDTList);
                }
                // Stubs share Interactions with the fully typed interactions above them.
                if (isList != null)
                {
                    // Assign it to patient data container
                    AssignInteractionStubs(ref pDT, isList);
                }
                // Device prescriptions arrive already as InteractionBaseDT, so they are appended
                // as they are.
                if (devicePrescriptionList != null)
                {
                    AssignDevicePrescription(ref pDT, devicePrescriptionList);
                }

                if (notes != null)
                {
                    AssignNotes(ref pDT, notes);
                }
                
                // Accessory prescriptions are appended after device prescriptions, so they are the
                // last entries in Interactions.
                if (accessoryPrescriptionList != null)
                {
                    AssignAccessoryPrecription(ref pDT, accessoryPrescriptionList);
                }

                if (downloadPrescriptionLinksList != null)
                {
                    AssignDownloadPrescriptionLinks(ref pDT, downloadPrescriptionLinksList);
                }

                // Added after all assignments, so each returned container already holds every
                // list.
                pList.Add(pDT);
            }

            return pList;
        }

        /// <summary>
        /// Mirrors the full export step for step, but each lookup is queried by the given patient
        /// IDs instead of the company. The download-link lookup is the only one here that also
        /// passes the company ID.
        /// </summary>
        public IList<PatientDT> GetPatients(IList<int> patientIDS)
        {
            // Only IDs that this query returns appear in the output. An ID with no demographic
            // record is dropped even if other lookups hold data for it.
            var demographicLookup = GetPatientsDemographics(patientIDS, _dbMajorVersion, _dbMinorVersion);
            // Calls GetFosqInteractions, where the full export uses the Express FOSQ query.
            var fosqList = GetFosqInteractions(patientIDS);
            var essList = GetESSInteractions(patientIDS);
            var shortFosqList = GetShortFosqInteractions(patientIDS);
            var patientContactLookup = GetPatientContacts(patientIDS);
            var phoneInComplianceLookup = GetPhoneInComplianceInteractions(patientIDS);
            var complianceVicLookup = GetComplainceVICInteractions(patientIDS);
            var complianceVic90Lookup = GetComplainceVIC90Interactions(patientIDS);
            var reminderLookup = GetReminders(patientIDS);
            var reminderInteractionLookup = GetReminderInteractions(patientIDS);
            var complianceInactiveDaysLookup = GetComplianceInactiveDays(patientIDS);
            // Empty-dictionary default for the same reason as in the full export: when the setting
            // is not 1, every patient simply misses the lookup.
            IDictionary<int, IList<InteractionBaseDT>> interactionStubsLookup = new Dictionary<int, IList<InteractionBaseDT>>();
            // The ID-based device-prescription query still takes the version pair.
            var devicePrescriptions = GetDevicePrescriptions(patientIDS, _dbMajorVersion, _dbMinorVersion);
            var downloadRxLinkLookup = GetDownloadPrescriptionLinks(patientIDS);
            // Same TransferCompliance test and default of 1 as the full export.
            if(Config.GetInt("TransferCompliance", 1) == 1)
            {
                interactionStubsLookup = GetInteractionStubs(patientIDS);
            }
            var notesLookup = GetNotes(patientIDS);
            var accessoryPrescriptionLookup = GetAccessoryPrescriptions(patientIDS);
            IList<PatientDT> pList = new List<PatientDT>();

            foreach (var kvpDemographic in demographicLookup)
            {
                var patientId = kvpDemographic.Key;
                var pDT = kvpDemographic.Value;

                // As in the full export, these lists are overwritten by TryGetValue, which leaves
                // null for a patient with no entries.
                IList<FOSQDT> fodtList = new List<FOSQDT>();
                IList<ESSDT> esdtList = new List<ESSDT>();
                IList<ShortFOSQDT> sdtList = new List<ShortFOSQDT>();
                IList<PatientContactDT> pcDTList = new List<PatientContactDT>();
                IList<PhoneInComplianceDT> phicDTList = new List<PhoneInComplianceDT>();
                IList<ComplianceVICDT> vicDTList = new List<ComplianceVICDT>();
                IList<ComplianceVIC90DT> vic90DTList = new List<ComplianceVIC90DT>();
                IList<ReminderDT> rDTList = new List<ReminderDT>();
                IList<ReminderInteractionDT> riDTList = new List<ReminderInteractionDT>();
                IList<DateTime> ciaDTList = new List<DateTime>();
                IList<InteractionBaseDT> isList = new List<InteractionBaseDT>();
                IList<InteractionBaseDT> devicePrescriptionList = new List<InteractionBaseDT>();
                IList<NoteDT> notes = new List<NoteDT>();
                IList<AccessoryPrescriptionDT> accessoryPrescriptionList = new List<AccessoryPrescriptionDT>();
                IList<DownloadPrescriptionLinkDT> downloadPrescriptionLinksList = new List<DownloadPrescriptionLinkDT>(); 

                // find the values for patient id key and assign to value
                fosqList.TryGetValue(patientId, out fodtList);
                essList.TryGetValue(patientId, out esdtList);
                shortFosqList.TryGetValue(patientId, out sdtList);
                patientContactLookup.TryGetValue(patientId, out pcDTList);
                phoneInComplianceLookup.TryGetValue(patientId, out phicDTList);
                complianceVicLookup.TryGetValue(patientId, out vicDTList);
                complianceVic90Lookup.TryGetValue(patientId, out vic90DTList);
                reminderLookup.TryGetValue(patientId, out rDTList);
                reminderInteractionLookup.TryGetValue(patientId, out riDTList);
                complianceInactiveDaysLookup.TryGetValue(patientId, out ciaDTList);
                interactionStubsLookup.TryGetValue(patientId, out isList);
                devicePrescriptions.TryGetValue(patientId, out devicePrescriptionList);
                notesLookup.TryGetValue(patientId, out notes);
                accessoryPrescriptionLookup.TryGetValue(patientId, out accessoryPrescriptionList);
                downloadRxLinkLookup.TryGetValue(patientId, out downloadPrescriptionLinksList);

                // Initialize 
                pDT.Interactions = new List<InteractionBaseDT>();
                // Resets the collections so data from the demographics query is not mixed in.
                // Interactions is reset on the line before.
                pDT.ComplianceInactiveDays = new List<DateTime>();
                pDT.ReminderInteractions = new List<ReminderInteractionDT>();
                pDT.Reminders = new List<ReminderDT>();
                pDT.Notes = new List<NoteDT>();
                pDT.DownloadRxLinks = new List<DownloadPrescriptionLinkDT>();

                // Same append order into Interactions as the full export, so both overloads
                // produce containers laid out the same way.
                if (fodtList != null)
                {
                    // Assign it to patient data container
                    AssignFosq(ref pDT, fodtList);
                }
                if (esdtList != null)
                {
                    // Assign it to patient data container
                    AssignESS(ref pDT, esdtList);
                }
                if (sdtList != null)
                {
                    // Assign it to patient data container
                    AssignShortFosq(ref pDT, sdtList);
                }
                if (pcDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientContacts(ref pDT, pcDTList);
                }
                if (phicDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientPHIC(ref pDT, phicDTList);
                }
                if (vicDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientComplianceVIC(ref pDT, vicDTList);
                }
                if (vic90DTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientComplianceVIC90(ref pDT, vic90DTList);
                }
                if (rDTList != null)
                {
                    // Assign it to patient data container
                    AssignPatientReminders(ref pDT, rDTList);
                }
                if (riDTList != null)
                {
                    // Assign it to patient data container
                    AssignReminderInteraction(ref pDT, riDTList);
                }
                if (ciaDTList != null)
                {
                    // Assign it to patient data container
                    AssignComplianceInactiveDays(ref pDT, ciaDTList);
                }
                if (isList != null)
                {
                    // Assign it to patient data container
                    AssignInteractionStubs(ref pDT, isList);
                }
                if (devicePrescriptionList != null)
                {
                    AssignDevicePrescription(ref pDT, devicePrescriptionList);
                }
                if (notes != null)
                {
                    AssignNotes(ref pDT, notes);
                }
                if(accessoryPrescriptionList != null)
                {
                    AssignAccessoryPrecription(ref pDT, accessoryPrescriptionList);
                }
                // Download links are the one lookup here also scoped by company.
                if (downloadPrescriptionLinksList != null)
                {
                    AssignDownloadPrescriptionLinks(ref pDT, downloadPrescriptionLinksList);
                }

                // One container is added per demographic record returned for the requested IDs.
                pList.Add(pDT);
            }

            return pList;
        }

        /// <summary>
        /// Loads one patient's therapy downloads, then attaches waveform channels to each download
        /// by matching its DownloadInteractionID against the waveform lookup.
        /// </summary>
        public TherapyDownloadsDT GetPatientTherapyData(int patientID)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            // The version pair lets the therapy query read only columns that exist in this
            // database version.
            TherapyDownloadsDT patientData = dataAccess.GetPatientTherapyData(patientID, _dbMajorVersion, _dbMinorVersion);

            // Keyed by download interaction ID. Each value maps a uint key to that download's list
            // of channels.
            var downloadChannelLookup = GetWaveFormData(patientID, _dbMajorVersion, _dbMinorVersion);

            IDictionary<uint, List<Channel>> channelLookup = null;
            bool found;

            foreach (var download in patientData.Downloads)
            {
                // Reset on each pass, although TryGetValue assigns it in any case. A download with
                // no waveform entry keeps whatever Channels value the therapy query gave it.
                channelLookup = null;

                // find the values for patient id key and assign to value
                found = downloadChannelLookup.TryGetValue(download.DownloadInteractionID, out channelLookup);
                if (found)
                {
                    // Stores the reference from the lookup, so the download and the lookup share
                    // the same dictionary instance.
                    download.Channels = channelLookup;
                }
            }

            return patientData;
        }

        /// <summary>
        /// Maps the patient's guid to the source database's integer ID, then defers to the integer
        /// overload.
        /// </summary>
        public TherapyDownloadsDT GetPatientTherapyData(Guid patientGuid)
        {
            IPatientDataAccess patientDataAccess = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            // Any ID of zero or below counts as not found and leads to an EncoreException naming
            // the guid.
            var patientID = patientDataAccess.GetPatientIDByGuid(patientGuid);

            // If a patient ID was found then - othewise we will throw an exception
            if (patientID > 0)
                return GetPatientTherapyData(patientID);
            else
                throw new EncoreException("Could not get patientID in source database for patintGUID: " + patientGuid.ToString());
        }

        /// <summary>
        /// Returns trial status data only for the database versions that have it, and an empty list
        /// otherwise.
        /// </summary>
        public IList<AutoIQTrialStatusDT> GetDeviceTrialStatusData()
        {
            // Returned unchanged for any version outside the gate.
            IList<AutoIQTrialStatusDT> trialStatusList = new List<AutoIQTrialStatusDT>();

            // if trial feature does not exist in database version then return an empty list
            if (_dbMajorVersion == 2 && (_dbMinorVersion >= 5 && _dbMinorVersion <= 22))
            {
                // Entered only for major version 2 with minor 5 through 22 inclusive. So 2.4 and
                // 2.23 return empty, 2.5 and 2.22 query, and every other major version, 3.x
                // included, returns empty. The call takes no company ID.
                IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
                trialStatusList = dataAccess.GetAutoIQTrialStatusData();
            }

            return trialStatusList;
        }

        /// <summary>
        /// No version gate and no company scope. The result is whatever the data layer returns.
        /// </summary>
        public IList<DeviceStatusDT> GetDeviceStatusData()
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetDeviceStatusData();
        }

        /// <summary>
        /// Each Assign helper appends items in source order to a list the caller has just
        /// initialised. The patient is passed by ref but never reassigned, so only list contents
        /// change. Adding to Interactions compiles only because AccessoryPrescriptionDT is
        /// assignable to InteractionBaseDT.
        /// </summary>
        private void AssignAccessoryPrecription(ref PatientDT patient, IList<AccessoryPrescriptionDT> accessoryPrecriptions)
        {
            foreach(AccessoryPrescriptionDT accessoryPrecription in accessoryPrecriptions)
            {
                patient.Interactions.Add(accessoryPrecription);
            }
        }

        /// <summary>
        /// Notes go to their own list, not Interactions.
        /// </summary>
        private void AssignNotes(ref PatientDT patient, IList<NoteDT> notes)
        {
            foreach (var note in notes)
            {
                patient.Notes.Add(note);
            }
        }

        /// <summary>
        /// Device prescriptions are added to Interactions unchanged.
        /// </summary>
        private void AssignDevicePrescription(ref PatientDT patient, IList<InteractionBaseDT> prescriptions)
        {
            foreach (var prescription in prescriptions)
            {
                patient.Interactions.Add(prescription);
            }
        }

        /// <summary>
        /// Interaction stubs share Interactions with the fully typed interactions.
        /// </summary>
        private void AssignInteractionStubs(ref PatientDT patient, IList<InteractionBaseDT> interactionStubs)
        {
            foreach (var interactionStub in interactionStubs)
            {
                patient.Interactions.Add(interactionStub);
            }
        }

        /// <summary>
        /// Copies each date into ComplianceInactiveDays. Repeated dates are kept, since nothing
        /// here removes duplicates.
        /// </summary>
        private void AssignComplianceInactiveDays(ref PatientDT patient, IList<DateTime> inactiveDays)
        {
            foreach (var day in inactiveDays)
            {
                patient.ComplianceInactiveDays.Add(day);
            }
        }


        /// <summary>
        /// Reminder interactions are kept apart from Interactions.
        /// </summary>
        private void AssignReminderInteraction(ref PatientDT patient, IList<ReminderInteractionDT> reminderInteractionList)
        {
            foreach (var reminderInteraction in reminderInteractionList)
            {
                patient.ReminderInteractions.Add(reminderInteraction);
            }
        }

        /// <summary>
        /// Reminders go to their own list.
        /// </summary>
        private void AssignPatientReminders(ref PatientDT patient, IList<ReminderDT> reminderList)
        {
            foreach (var reminder in reminderList)
            {
                patient.Reminders.Add(reminder);
            }
        }

        /// <summary>
        /// VIC entries are added to the shared Interactions list.
        /// </summary>
        private void AssignPatientComplianceVIC(ref PatientDT patient, IList<ComplianceVICDT> complianceVICList)
        {
            foreach (var complianceVIC in complianceVICList)
            {
                patient.Interactions.Add(complianceVIC);
            }
        }
        
        /// <summary>
        /// VIC90 entries are added to the shared Interactions list.
        /// </summary>
        private void AssignPatientComplianceVIC90(ref PatientDT patient, IList<ComplianceVIC90DT> complianceVIC90List)
        {
            foreach (var complianceVIC90 in complianceVIC90List)
            {
                patient.Interactions.Add(complianceVIC90);
            }
        }

        /// <summary>
        /// Phone-in compliance entries are added to Interactions.
        /// </summary>
        private void AssignPatientPHIC(ref PatientDT patient, IList<PhoneInComplianceDT> phoneInComplianceList)
        {
            foreach (var phic in phoneInComplianceList)
            {
                patient.Interactions.Add(phic);
            }
        }

        /// <summary>
        /// FOSQ entries are the first ones added to Interactions.
        /// </summary>
        private void AssignFosq(ref PatientDT patient, IList<FOSQDT> fosqList)
        {
            foreach (var fosq in fosqList)
            {
                patient.Interactions.Add(fosq);
            }
        }

        /// <summary>
        /// ESS entries follow FOSQ in Interactions.
        /// </summary>
        private void AssignESS(ref PatientDT patient, IList<ESSDT> essList)
        {
            foreach (var ess in essList)
            {
                patient.Interactions.Add(ess);
            }
        }

        /// <summary>
        /// Short FOSQ entries follow ESS in Interactions.
        /// </summary>
        private void AssignShortFosq(ref PatientDT patient, IList<ShortFOSQDT> shortFosqList)
        {
            foreach (var shortfosq in shortFosqList)
            {
                patient.Interactions.Add(shortfosq);
            }
        }
        
        /// <summary>
        /// Patient contacts are also stored as interactions.
        /// </summary>
        private void AssignPatientContacts(ref PatientDT patient, IList<PatientContactDT> patientContacts)
        {
            foreach (var contact in patientContacts)
            {
                patient.Interactions.Add(contact);
            }
        }

        /// <summary>
        /// Download links go to DownloadRxLinks.
        /// </summary>
        private void AssignDownloadPrescriptionLinks(ref PatientDT patient, IList<DownloadPrescriptionLinkDT> downloadPrescriptionLinks)
        {
            foreach (var downloadRxLink in downloadPrescriptionLinks)
            {
                patient.DownloadRxLinks.Add(downloadRxLink);
            }
        }

        /// <summary>
        /// ID-based demographics with no company argument; the IDs alone select the patients.
        /// </summary>
        private IDictionary<int, PatientDT> GetPatientsDemographics(IList<int> patientIDS, int dbMajorVersion, int dbMinorVersion)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatients(patientIDS, dbMajorVersion, dbMinorVersion);
        }

        /// <summary>
        /// Company-wide demographics, keyed by patient ID, the dictionary that drives the full
        /// export loop.
        /// </summary>
        private IDictionary<int, PatientDT> GetPatientsDemographics(int dbMajorVersion, int dbMinorVersion)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatients(identity.CompanyId, dbMajorVersion, dbMinorVersion);
        }

        /// <summary>
        /// Express FOSQ for the whole company, with no version pair.
        /// </summary>
        private IDictionary<int, IList<FOSQDT>> GetExpressFosqInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetExpressFosqInteractions(identity.CompanyId);
        }

        /// <summary>
        /// FOSQ for the given patients, queried by ID only.
        /// </summary>
        private IDictionary<int, IList<FOSQDT>> GetFosqInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetFosqInteractions(patientIDS);
        }

        /// <summary>
        /// Company-wide ESS interactions.
        /// </summary>
        private IDictionary<int, IList<ESSDT>> GetESSInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetESSInteractions(identity.CompanyId);
        }

        /// <summary>
        /// ESS interactions for the given patients.
        /// </summary>
        private IDictionary<int, IList<ESSDT>> GetESSInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetESSInteractions(patientIDS);
        }

        /// <summary>
        /// Short FOSQ for the given patients.
        /// </summary>
        private IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetShortFosqInteractions(patientIDS);
        }
        
        /// <summary>
        /// Company-wide short FOSQ.
        /// </summary>
        private IDictionary<int, IList<ShortFOSQDT>> GetShortFosqInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetShortFosqInteractions(identity.CompanyId);
        }

        /// <summary>
        /// Company-wide contacts, with the version pair taken from the fields.
        /// </summary>
        private IDictionary<int, IList<PatientContactDT>> GetPatientContacts()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientContacts(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Contacts for the given IDs, with the version pair but no company ID.
        /// </summary>
        private IDictionary<int, IList<PatientContactDT>> GetPatientContacts(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientContacts(patientIDS, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Company-wide phone-in compliance interactions.
        /// </summary>
        private IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPhoneInComplianceInteractions(identity.CompanyId);
        }

        /// <summary>
        /// Phone-in compliance for the given patients.
        /// </summary>
        private IDictionary<int, IList<PhoneInComplianceDT>> GetPhoneInComplianceInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPhoneInComplianceInteractions(patientIDS);
        }

        /// <summary>
        /// Company-wide VIC interactions.
        /// </summary>
        private IDictionary<int, IList<ComplianceVICDT>> GetComplainceVICInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceVICInteractions(identity.CompanyId);
        }

        /// <summary>
        /// VIC interactions for the given patients.
        /// </summary>
        private IDictionary<int, IList<ComplianceVICDT>> GetComplainceVICInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceVICInteractions(patientIDS);
        }

        /// <summary>
        /// Company-wide VIC90 interactions.
        /// </summary>
        private IDictionary<int, IList<ComplianceVIC90DT>> GetComplainceVIC90Interactions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceVIC90Interactions(identity.CompanyId);
        }

        /// <summary>
        /// VIC90 interactions for the given patients.
        /// </summary>
        private IDictionary<int, IList<ComplianceVIC90DT>> GetComplainceVIC90Interactions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceVIC90Interactions(patientIDS);
        }

        /// <summary>
        /// Company-wide reminders.
        /// </summary>
        private IDictionary<int, IList<ReminderDT>> GetReminders()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetReminders(identity.CompanyId);
        }

        /// <summary>
        /// Reminders for the given patients.
        /// </summary>
        private IDictionary<int, IList<ReminderDT>> GetReminders(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetReminders(patientIDS);
        }
        
        /// <summary>
        /// Company-wide reminder interactions.
        /// </summary>
        private IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetReminderInteractions(identity.CompanyId);
        }

        /// <summary>
        /// Reminder interactions for the given patients.
        /// </summary>
        private IDictionary<int, IList<ReminderInteractionDT>> GetReminderInteractions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetReminderInteractions(patientIDS);
        }

        /// <summary>
        /// Company-wide inactive compliance days, each patient mapped to a list of dates.
        /// </summary>
        private IDictionary<int, IList<DateTime>> GetComplianceInactiveDays()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceInactiveDays(identity.CompanyId);
        }

        /// <summary>
        /// Inactive compliance days for the given patients.
        /// </summary>
        private IDictionary<int, IList<DateTime>> GetComplianceInactiveDays(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetComplianceInactiveDays(patientIDS);
        }

        /// <summary>
        /// Company-wide interaction stubs. Called only when TransferCompliance is 1.
        /// </summary>
        private IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetInteractionStubs(identity.CompanyId);
        }

        /// <summary>
        /// Interaction stubs for the given patients. Called only when TransferCompliance is 1.
        /// </summary>
        private IDictionary<int, IList<InteractionBaseDT>> GetInteractionStubs(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetInteractionStubs(patientIDS);
        }

        /// <summary>
        /// Takes the version as parameters rather than reading the fields, though both callers pass
        /// the fields.
        /// </summary>
        private IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(int dbMajorVersion, int dbMinorVersion)
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetDevicePrescriptions(identity.CompanyId, dbMajorVersion, dbMinorVersion);
        }

        /// <summary>
        /// ID-based device prescriptions, with version but no company.
        /// </summary>
        private IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions(IList<int> patientIDS,int dbMajorVersion,int dbMinorVersion)
        {            
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetDevicePrescriptions(patientIDS, dbMajorVersion, dbMinorVersion);
        }

        /// <summary>
        /// Public single-patient query with neither company nor version arguments. It is not used
        /// by either GetPatients overload.
        /// </summary>
        public IDictionary<int, IList<InteractionBaseDT>> GetDevicePrescriptions_DataDrivenConversion(int patientID)
        {            
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetDevicePrescriptions_DataDrivenConversion(patientID);
        }

        /// <summary>
        /// Company-wide notes.
        /// </summary>
        private IDictionary<int, IList<NoteDT>> GetNotes()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetNotes(identity.CompanyId);
        }

        /// <summary>
        /// Notes for the given patients.
        /// </summary>
        private IDictionary<int, IList<NoteDT>> GetNotes(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetNotes(patientIDS);
        }
        

        /// <summary>
        /// Calls GetEquipmentPrescriptions, with company and version from the fields; its results
        /// become accessory prescriptions in Interactions.
        /// </summary>
        private IDictionary<int, IList<AccessoryPrescriptionDT>> GetAccessoryPrescriptions()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetEquipmentPrescriptions(identity.CompanyId, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Public single-patient equipment-prescription query with no company or version. It is not
        /// used by the patient exports.
        /// </summary>
        public IList<AccessoryPrescriptionDT> GetAccessoryPrescriptions_DataDrivenConversion(int patientID)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetEquipmentPrescriptions_DataDrivenConversion(patientID);
        }


        /// <summary>
        /// Equipment prescriptions for the given IDs, with the version pair but no company.
        /// </summary>
        private IDictionary<int, IList<AccessoryPrescriptionDT>> GetAccessoryPrescriptions(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetEquipmentPrescriptions(patientIDS, _dbMajorVersion, _dbMinorVersion);
        }

        /// <summary>
        /// Waveform channels for one patient, keyed by download interaction ID. The caller uses it
        /// to attach Channels to each download.
        /// </summary>
        private IDictionary<int, IDictionary<uint, List<Channel>>> GetWaveFormData(int patientID, int dbMajorVersion, int dbMinorVersion)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetWaveFormData(patientID, dbMajorVersion, dbMinorVersion);
        }

        /// <summary>
        /// Company-wide download prescription links.
        /// </summary>
        private IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetDownloadPrescriptionLinks()
        {
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            return dataAccess.GetPatientDownloadPrescriptionLinks(identity.CompanyId);
        }

        /// <summary>
        /// The only ID-based loader that also passes the company ID, so links are scoped by both.
        /// </summary>
        private IDictionary<int, IList<DownloadPrescriptionLinkDT>> GetDownloadPrescriptionLinks(IList<int> patientIDS)
        {
            IEDIExportDataAccess dataAccess = (IEDIExportDataAccess)DIContext.GetObject("EDIExportDataAccess");
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            return dataAccess.GetPatientDownloadPrescriptionLinks(patientIDS, identity.CompanyId);
        }        

        /// <summary>
        /// Splits the configured version string on dots without trimming or parsing. "2.4.1" yields
        /// three parts, of which the caller uses only the first two.
        /// </summary>
        private string[] GetEncoreDataBaseVersion()
        {
            // The version comes from the application configuration facade rather than the export
            // data access object.
            var configFacade = AppConfigFacade.Factory();
            var dbVersion = configFacade.GetCurrentDatabaseVersion();

            return dbVersion.Split('.');
        }

        /// <summary>
        /// Public, so callers can read the parsed version through the out parameters. Calling it
        /// again does not update the fields unless the fields themselves are passed.
        /// </summary>
        public void GetEncoreDataBaseVersion(out int major, out int minor)
        {
            string[] version = GetEncoreDataBaseVersion();

            // At least two parts are required. "2" alone throws the EncoreException below, while
            // "2.4" and "2.4.1" both give major 2 and minor 4.
            if (version.Length >= 2)
            {
                // Convert.ToInt32 throws FormatException for a part such as "2a" and
                // OverflowException beyond int range, instead of the EncoreException below. A part
                // of "02" parses as 2.
                major = Convert.ToInt32(version[0]);//Major version
                minor = Convert.ToInt32(version[1]);//Minor version
            }
            else
            {
                // Raised only when the split produced fewer than two parts.
                throw new EncoreException("Invalid Version retrieved from the Database.");
            }
        }
    }
}
