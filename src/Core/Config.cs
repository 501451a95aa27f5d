using System;
using System.Configuration;
using Encore.DAL.Interface;
using Encore.DI;

namespace Encore.Utilities
{
    public static class Config
    {
        /// <summary>
        /// Returns the appSettings value of the key as an int, or the default when it is unset.
        /// </summary>
        public static int GetInt(string key, int defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return value == null ? defaultValue : Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// Reads the application's settings that the connected database holds.
    /// </summary>
    public class AppConfigFacade
    {
        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

        public string GetCurrentDatabaseVersion()
        {
            IAppConfigDataAccess dataAccess = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");
            return dataAccess.GetCurrentDatabaseVersion();
        }
    }
}
