/*
 * Group principal whose constructors pass every field straight to ServerPrincipal; two groups
 * count as equal when their Id and Name match, while hashing is left to the base class.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.UserDirectory
{
    internal class Group : ServerPrincipal
    {
        public Group(string id, string name) : base(id, name)
        {
        }

        public Group(string id, string name, string domainName, string compositeName, string displayName, string email) : base(id, name, domainName, compositeName, displayName, email)
        {
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for anything that is not a Group, even a User with the same
            // Id and Name, so the typed overload returns false for it.
            return Equals(obj as Group);
        }

        public bool Equals(Group group)
        {
            if (group == null)
            {
                return false;
            }

            if (group == this)
            {
                return true;
            }

            // Only Id and Name decide equality; domain, composite and display names and email are
            // ignored.
            return Id.Equals(group.Id) && Name.Equals(group.Name);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
