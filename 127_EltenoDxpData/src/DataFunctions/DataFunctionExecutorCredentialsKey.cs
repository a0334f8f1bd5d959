/*
 * Identifies a prompted execution service by its executor type identifier and service location.
 * Two keys are equal when both parts match, and the location goes through the ordinal string
 * helpers in both Equals and GetHashCode so that equal keys hash alike.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// A key by which a prompted execution service can be identified.
	/// </summary>
	internal sealed class DataFunctionExecutorCredentialsKey
	{
		private readonly TypeIdentifier executorTypeIdentifier;
		private readonly string serviceLocation;

		public DataFunctionExecutorCredentialsKey(TypeIdentifier executorTypeIdentifier, string serviceLocation)
		{
			// Both parts must be non-null, which lets Equals and GetHashCode use them without null
			// checks.
			Robustness.ValidateArgumentNotNull("executorTypeIdentifier", executorTypeIdentifier);
			Robustness.ValidateArgumentNotNull("serviceLocation", serviceLocation);

			this.executorTypeIdentifier = executorTypeIdentifier;
			this.serviceLocation = serviceLocation;
		}

		public TypeIdentifier TypeId
		{
			get
			{
				return this.executorTypeIdentifier;
			}
		}

		public string ServiceLocation
		{
			get
			{
				return this.serviceLocation;
			}
		}

		public override bool Equals(object obj)
		{
			DataFunctionExecutorCredentialsKey other = obj as DataFunctionExecutorCredentialsKey;
			if (other == null)
			{
				return false;
			}
			else
			{
				return this.executorTypeIdentifier.Equals(other.executorTypeIdentifier) &&
				       this.serviceLocation.EqualsOrdinal(other.serviceLocation);
			}
		}

		public override int GetHashCode()
		{
			// For part hashes 1 and 2 this gives 37*17+1 = 630, then 630*17+2 = 10712.
			int hash = 37;
			hash = hash * 17 + this.executorTypeIdentifier.GetHashCode();
			hash = hash * 17 + this.serviceLocation.GetHashCodeOrdinal();
			return hash;
		}
	}
}
