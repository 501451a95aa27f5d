using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The identity that a caller runs under: its user name and the company that it works for.
    /// </summary>
    public class EncoreIdentity : IIdentity
    {
        public EncoreIdentity(string name, int companyId)
        {
            Name = name;
            CompanyId = companyId;
        }

        public string Name { get; private set; }
        public int CompanyId { get; private set; }

        public string AuthenticationType
        {
            get { return "Encore"; }
        }

        public bool IsAuthenticated
        {
            get { return true; }
        }
    }
}
