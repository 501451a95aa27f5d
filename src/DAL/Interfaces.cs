using System;
using System.Collections.Generic;
using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface
{
    public interface IDeviceDefinitionDataAccess
    {
        /// <summary>
        /// The devices that the user of the company may import or export.
        /// </summary>
        IList<ImportedDevice> GetImportedDevices(string userName, int companyId);
    }

    public interface IPatientDataAccess
    {
        /// <summary>
        /// The patient's ID in this database, or 0 when no patient has the GUID.
        /// </summary>
        int GetPatientIDByGuid(Guid patientGuid);
    }

    public interface IAppConfigDataAccess
    {
        /// <summary>
        /// The connected database's version, "major.minor".
        /// </summary>
        string GetCurrentDatabaseVersion();
    }
}
