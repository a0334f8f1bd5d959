using System.Collections.Generic;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// This class serves as the ancestor for a tool, and defines the most fundamental
	/// inner workings of a tool. For practical purposes, do not inherit this class
	/// directly, but make use of the Tool{TContext} derived class.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class Tool
	{
		#region Fields

		/// <summary>
		/// Shared by every tool type; priorities are handed out from 100 upward in call order.
		/// </summary>
		private static ushort nextToolPriority = 100;

		private readonly MenuCategory category;
		private readonly System.Type contextType;
		private readonly ILicensedFeature requiredLicense;

		#endregion

		#region Internal Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="contextType">The type of context of this tool.</param>
		/// <param name="requiredLicense">The license that is required to run this tool.</param>
		/// <param name="category">The MenuCategory that this tool should be assigned to.</param>
		[Protected]
		internal Tool(System.Type contextType, ILicensedFeature requiredLicense, MenuCategory category)
		{
			Robustness.ValidateArgumentNotNull("contextType", contextType);
			Robustness.ValidateArgumentNotNull("category", category);
			this.contextType = contextType;
			// A null licence means the tool is always enabled, so RequiredLicense is never null.
			this.requiredLicense = requiredLicense ?? Framework.License.License.Functions.AlwaysEnabled;
			this.category = category;
		}

		#endregion

		#region Internal Properties

		internal MenuCategory Category => category;

		internal System.Type ContextType => contextType;

		internal virtual SfImage MenuImage => null;

		/// <summary>
		/// The highest ushort value, so tools without an explicit priority sort after all assigned
		/// ones.
		/// </summary>
		internal virtual ushort MenuPriority => 65535;

		internal virtual string MenuText => GetType().Name;

		internal virtual string MenuTooltipText => string.Empty;

		internal virtual string ProgressDescription => string.Empty;

		internal virtual string ProgressTitle => MenuText;

		/// <summary>
		/// Gets the license that is required to run this tool.
		/// </summary>
		internal ILicensedFeature RequiredLicense => requiredLicense;

		internal virtual int ShortcutKey => 0;

		internal virtual bool SupportsProgress => true;

		internal virtual bool SupportsPrompting => false;

		#endregion

		#region Protected Methods

		/// <summary>
		/// Gets the next tool priority. Each call returns a priority one higher than the previous call.
		/// </summary>
		/// <returns>A tool priority.</returns>
		[Protected]
		internal static ushort GetNextPriority()
		{
			var result = nextToolPriority;
			// Not locked and not checked for overflow; past 65535 the ushort wraps back to 0.
			nextToolPriority++;
			return result;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Creates a ToolMenuItem instance for this tool, based on this tool's properties.
		/// </summary>
		/// <returns>A new ToolMenuItem instance.</returns>
		internal ToolMenuItem CreateMenuItem()
		{
			// A null tooltip becomes empty, since FixToolTip cannot handle null.
			return new ToolMenuItem(MenuText, MenuImage, FixToolTip(MenuTooltipText ?? string.Empty), MenuPriority);
		}

		/// <summary>
		/// Determines whether this tool has a valid license.
		/// </summary>
		/// <param name="licenceManager">A licence manager.</param>
		/// <returns>True if this tool has a valid license.</returns>
		internal virtual bool IsLicensed(LicenseManager licenceManager)
		{
			return licenceManager.IsEnabled(RequiredLicense);
		}

		internal abstract IEnumerable<object> InternalExecute(object context);

		[ApiVersion("10.8.0")]
		public virtual string GetToolbarIdCore()
		{
			return GetType().Name;
		}

		/// <summary>
		/// Preferences store toolbar shortcuts by this id, so renaming a tool type changes its id
		/// unless GetToolbarIdCore is overridden.
		/// </summary>
		internal PreferenceIds.InternalId ToolbarId => PreferenceIds.InternalId.FromInternalString(GetToolbarIdCore());

		internal abstract bool InternalIsEnabled(object context);

		internal virtual bool IsCheckboxChecked(object context)
		{
			return false;
		}

		internal abstract bool InternalIsVisible(object context);

		private static string FixToolTip(string text)
		{
			// Tooltips drop access-key markers and ellipses; for example "Open..." becomes "Open".
			text = text.StripAccessKeys();
			text = text.ReplaceOrdinal("...", string.Empty);
			text = text.ReplaceOrdinal("…", string.Empty);
			return text;
		}

		#endregion
	}
}
