using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>A set of methods that a Mods trust-backend must implement to store and query mod trust.</summary>
	[FriendVisible(false)]
	internal abstract class ModsTrustServerBase
	{
		private readonly object syncRoot = new object();

		/// <summary>Marks the given author as trusted.</summary>
		/// <param name="author">The author to trust.</param>
		/// <remarks>This method is guaranteed to never run in parallel with any other writing method on the same instance of this class.</remarks>
		protected abstract void AddModAuthorTrustCore(ModsTrustSignerIdentity author);

		/// <summary>Marks the given author as no longer trusted.</summary>
		/// <param name="author">The author to distrust.</param>
		/// <remarks>This method is guaranteed to never run in parallel with any other writing method on the same instance of this class.</remarks>
		protected abstract void RevokeModAuthorTrustCore(ModsTrustSignerIdentity author);

		/// <summary>Marks the given hashes as trusted to perform the given action.</summary>
		/// <param name="hashes">Hashes to be trusted including attribution info.</param>
		/// <remarks>This method is guaranteed to never run in parallel with any other writing method on the same instance of this class.</remarks>
		protected abstract void AddModTrustCore(Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo> hashes);

		/// <summary>Marks the given hashes as no longer trusted.</summary>
		/// <param name="hashes">Hashes of the mod to distrust.</param>
		/// <remarks>This method is guaranteed to never run in parallel with any other writing method on the same instance of this class.</remarks>
		protected abstract void RevokeModTrustCore(Set<ModsTrustHash> hashes);

		/// <summary>Gets trust information for the given query. The result should include exactly the given authors and hashes.</summary>
		/// <param name="trustQuery">A list of hashes and authors whose trust state to query.</param>
		/// <returns>Information about which authors and hashes are trusted. Exactly all the queried authors and hashes should be included.</returns>
		/// <remarks>This method is guaranteed to never run in parallel with any other writing method on the same instance of this class.</remarks>
		protected abstract TrustedEntities QueryTrustCore(TrustQuery trustQuery);

		/// <summary>Marks the given author as trusted.</summary>
		/// <param name="author">The author to trust.</param>
		public void AddModAuthorTrust(ModsTrustSignerIdentity author)
		{
			// The public wrappers only forward to the Core methods; any shared checks belong here
			// so that every backend inherits them.
			lock (syncRoot)
			{
				AddModAuthorTrustCore(author);
			}
		}

		/// <summary>Marks the given author as no longer trusted.</summary>
		/// <param name="author">The author to distrust.</param>
		public void RevokeModAuthorTrust(ModsTrustSignerIdentity author)
		{
			lock (syncRoot)
			{
				RevokeModAuthorTrustCore(author);
			}
		}

		/// <summary>Marks the given hashes as trusted to perform the given action.</summary>
		/// <param name="hashes">Hashes to be trusted including attribution info.</param>
		public void AddModTrust(Dictionary<ModsTrustHash, ModsTrustAddHashTrustInfo> hashes)
		{
			lock (syncRoot)
			{
				AddModTrustCore(hashes);
			}
		}

		/// <summary>Marks the given hashes as no longer trusted.</summary>
		/// <param name="hashes">Hashes of the mod to distrust.</param>
		public void RevokeModTrust(Set<ModsTrustHash> hashes)
		{
			lock (syncRoot)
			{
				RevokeModTrustCore(hashes);
			}
		}

		/// <summary>Gets trust information for the given query.</summary>
		/// <param name="trustQuery">A list of hashes and authors whose trust state to query.</param>
		/// <returns>Information about which authors and hashes are trusted.</returns>
		public TrustedEntities QueryTrust(TrustQuery trustQuery)
		{
			// An empty query short-circuits here, so QueryTrustCore implementations never see an
			// empty query and need no empty-input handling.
			if (trustQuery.IsEmpty())
			{
				return TrustedEntities.CreateEmpty();
			}
			lock (syncRoot)
			{
				return QueryTrustCore(trustQuery);
			}
		}
	}
}
