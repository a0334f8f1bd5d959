/*
 * Holds a fixed identity for a user-directory principal: an id and name, plus an optional domain,
 * composite name, display name and email. A subclass constructor sets them once, and read-only
 * properties expose them.
 */
namespace Elteno.Dxp.Framework.UserDirectory
{
    internal abstract class ServerPrincipal
    {
        private readonly string _id;
        private readonly string _name;
        private readonly string _domainName;
        private readonly string _compositeName;
        private readonly string _displayName;
        private readonly string _email;

        /// <summary>
        /// In this short form CompositeName and DisplayName both become name, while DomainName and
        /// Email stay null.
        /// </summary>
        protected ServerPrincipal(string id, string name)
        {
            _id = id;
            _name = name;
            _compositeName = name;
            _displayName = name;
        }

        protected ServerPrincipal(string id, string name, string domainName, string compositeName, string displayName, string email)
        {
            _id = id;
            _name = name;
            _domainName = domainName;
            // Only null falls back to name; an empty string is kept as given.
            _compositeName = compositeName ?? name;
            _displayName = displayName ?? name;
            _email = email;
        }

        public string Email
        {
            get { return _email; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string CompositeName
        {
            get { return _compositeName; }
        }

        public string DomainName
        {
            get { return _domainName; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public override int GetHashCode()
        {
            return (_id + _name).GetHashCode();
        }

        public override string ToString()
        {
            // Null parts print as empty text, so id "7" with name "ann" gives "ann[7]".
            return _name + "[" + _id + "]";
        }
    }
}
