/*
 * Declares PatientDT and empty entity and mapping types for patients, clinicians, clinical
 * assistants, users and physicians. PatientDT's Interactions list is typed on InteractionBaseDT,
 * so it can hold any derived interaction. Inactive days, reminders, reminder interactions, notes
 * and download links each have their own typed list, matching the element types of the per-patient
 * queries.
 */
using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.EDI.DataContainers.Types.Reminder;

namespace Encore.EDI.DataContainers.Types.People
{
    public class PatientDT
    {
        public IList<InteractionBaseDT> Interactions { get; set; }
        public IList<DateTime> ComplianceInactiveDays { get; set; }
        public IList<ReminderInteractionDT> ReminderInteractions { get; set; }
        public IList<ReminderDT> Reminders { get; set; }
        public IList<NoteDT> Notes { get; set; }
        public IList<DownloadPrescriptionLinkDT> DownloadRxLinks { get; set; }
    }

    public class PatientMapping
    {
    }

    public class Clinician
    {
    }

    public class ClinicianMapping
    {
    }

    public class ClinicalAssistant
    {
    }

    public class ClinicalAssistantMapping
    {
    }

    public class User
    {
    }

    public class UserMapping
    {
    }

    public class Physician
    {
    }

    public class PhysicianMapping
    {
    }
}
