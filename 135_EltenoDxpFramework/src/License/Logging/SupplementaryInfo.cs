/*
 * Immutable value describing one supplementary use of a licensed function: an operation, a target
 * and optional extra info, turned into a JSON entry.
 */
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.License.Logging
{
	internal class SupplementaryInfo
	{
		private readonly Operation operation;
		private readonly string info;
		private readonly Target target;

		public SupplementaryInfo(Operation operation, Target target, string info = null)
		{
			this.operation = operation;
			this.info = info;
			this.target = target;
		}

		/// <summary>
		/// Value equality over all three fields lets LicenseLogger's set drop repeated identical
		/// usages; the tuple hash stays consistent with it.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SupplementaryInfo other))
				return false;

			return operation == other.operation &&
			       target == other.target &&
			       info == other.info;
		}

		public override int GetHashCode()
		{
			return (operation, target, info).GetHashCode();
		}

		internal JsonBundle ToBundle()
		{
			return new JsonBundle()
				.Add(LicenseLogger.OperationId, operation.ToString())
				.Add("target", target.ToString())
				.Add("info", info);
		}

		public override string ToString()
		{
			return $"Operation: {operation}, Target: {target}, Info: {info ?? "null"}";
		}
	}
}
