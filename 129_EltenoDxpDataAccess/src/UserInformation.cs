using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A class holding the user's name, domain and groups.
	/// </summary>
	[DataAccessApi]
	public sealed class UserInformation
	{
		public UserInformation(string name, string domain, IList<string> groups)
		{
			Name = name;
			Domain = domain;
			// The wrapper does not copy the list, so changes to the caller's list still show
			// through; a null list throws.
			Groups = new ReadOnlyCollection<string>(groups);
		}

		public string Name { get; private set; }
		
		public string Domain { get; private set; }

		public IList<string> Groups { get; private set; }
	}
}
