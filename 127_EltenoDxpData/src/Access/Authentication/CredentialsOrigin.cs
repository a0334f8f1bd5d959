/*
 * Says whether credentials came from the user or from the system. The enum is serializable and
 * persisted with implicit values 0 and 1, so reordering the members would change what is stored.
 */
using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Authentication
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal enum CredentialsOrigin
	{
		User,
		System
	}
}
