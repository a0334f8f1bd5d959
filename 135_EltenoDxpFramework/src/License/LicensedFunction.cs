using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License.Logging;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.License
{
	/// <summary>
	/// A function of a license, identified by its own id and the id of the license it belongs to.
	/// Whether it is enabled is decided by the <see cref="LicenseManager"/> from the licenses the
	/// server granted.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class LicensedFunction : ILicensedFeature
	{
		private readonly string id;
		private readonly string name;
		private readonly string description;
		private readonly string parentId;
		private readonly string parentName;

		internal LicensedFunction(string id, string name, string description, string parentId, string parentName)
		{
			Robustness.ValidateArgumentNotNull(nameof(id), id);
			Robustness.ValidateArgumentNotNull(nameof(parentId), parentId);
			this.id = id;
			this.name = name;
			this.description = description;
			this.parentId = parentId;
			this.parentName = parentName;
		}

		/// <summary>
		/// Gets the id of the function, unique within its license.
		/// </summary>
		[ApiVersion("2.0")]
		public string Id => id;

		/// <summary>
		/// Gets the display name of the function.
		/// </summary>
		[ApiVersion("2.0")]
		public string Name => name;

		/// <summary>
		/// Gets the description of the function.
		/// </summary>
		[ApiVersion("2.0")]
		public string Description => description;

		/// <summary>
		/// Gets the id of the license the function belongs to.
		/// </summary>
		[ApiVersion("2.0")]
		public string ParentId => parentId;

		/// <summary>
		/// Gets the display name of the license the function belongs to.
		/// </summary>
		internal string ParentName => parentName;

		/// <summary>
		/// Two functions are equal when both the license id and the function id match.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is LicensedFunction other
				&& string.Equals(id, other.id, StringComparison.Ordinal)
				&& string.Equals(parentId, other.parentId, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return (parentId, id).GetHashCode();
		}

		public override string ToString()
		{
			return parentId + "." + id;
		}

		#region ILicensedFeature Members

		bool ILicensedFeature.IsEnabled(LicenseManager licenseManager)
		{
			return licenseManager.IsEnabled(this);
		}

		string ILicensedFeature.GetDisplayString(LicenseManager licenseManager)
		{
			return string.IsNullOrEmpty(parentName) ? name : parentName + ": " + name;
		}

		void ILicensedFeature.LogUsage(params SupplementaryInfo[] supplementaryInfo)
		{
			var logger = AnalysisServices.GetServiceSafe<LicenseLogger>();
			if (logger == null)
				return;

			logger.LogPrimaryUsage(this);
			if (supplementaryInfo != null && supplementaryInfo.Length > 0)
				logger.LogSupplementaryUsage(this, supplementaryInfo);
		}

		void ILicensedFeature.LogSupplementaryUsage(params SupplementaryInfo[] info)
		{
			var logger = AnalysisServices.GetServiceSafe<LicenseLogger>();
			if (logger == null || info == null)
				return;

			logger.LogSupplementaryUsage(this, info);
		}

		#endregion
	}
}
