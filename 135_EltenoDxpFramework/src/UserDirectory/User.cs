/*
 * User principal built like Group, with the same Id-and-Name equality rule and base-class hashing.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.UserDirectory
{
    internal class User : ServerPrincipal
    {
        public User(string id, string name) : base(id, name)
        {
        }

        public User(string id, string name, string domainName, string compositeName, string displayName, string email) : base(id, name, domainName, compositeName, displayName, email)
        {
        }

        public override bool Equals(object obj)
        {
            // A Group or any other non-User object becomes null here, so it never equals a User.
            return Equals(obj as User);
        }

        public bool Equals(User user)
        {
            if (user == null)
            {
                return false;
            }

            if (user == this)
            {
                return true;
            }

            // Two users with equal Id and Name but different emails or display names still compare
            // equal.
            return Id.Equals(user.Id) && Name.Equals(user.Name);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
