/*
 * Immutable holder for a mod's id, name and version, set once by the constructor without
 * validation.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ModTrust
{

	// Holds the id, name and version of a mod.
	[FriendVisible(true)]
	internal sealed class ModsTrustMetaData
	{
		#region Construction

		public ModsTrustMetaData(string id, string name, Version version)
		{
			Id = id;
			Name = name;
			Version = version;
		}

		#endregion

		#region Public properties

		public string Id { get; private set; }

		public string Name { get; private set; }

		public Version Version { get; private set; }

		#endregion
	}
}
