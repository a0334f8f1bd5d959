using System;
using System.Globalization;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache {
	/// <summary>Represents a candidate filter in the Information Designer.</summary>
	/// <remarks>Filters can be promptable since v10.0.</remarks>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class PromptableFilter {
		/// <summary>
		/// The column is taken from the reference once in the constructor, so later changes to the
		/// reference's element do not update this filter.
		/// </summary>
		private readonly CachedColumnElement column;
		private readonly MutableElementReference columnReference;
		private PromptDeviceFactoryBase promptType;
		private bool isMandatory;
		private int maxSelections;

		/// <summary>Creates a new instance of this class</summary>
		/// <param name="columnReference">The element reference that will reference the column referred to by the filter.</param>
		/// <param name="promptType">The filter's prompt type.</param>
		public PromptableFilter(MutableElementReference columnReference, PromptDeviceFactoryBase promptType) {
			column = columnReference.Element as CachedColumnElement;
			Robustness.Validate(column != null, "The element reference for a promptable filter has to refer to a column element");
			this.columnReference = columnReference;
			this.promptType = promptType;
			// A stored setting wins over the prompt type's default; a missing or unparsable value
			// falls back to DefaultMandatory.
			isMandatory = GetPromptSettingMandatory() ?? promptType.DefaultMandatory;
			maxSelections = GetPromptSettingMaxSelections();
		}
		
		/// <summary>Builds the Parameter that corresponds to this promptable filter.</summary>
		public Parameter Build() {
			return new Parameter { ElementId = column.Id, PromptType = promptType.PromptType };
		}
		
		/// <summary>Fired when the prompt type of the filter changes.</summary>
		public event EventHandler PromptTypeChanged;
		
		/// <summary>Gets or sets the prompt type of the filter.</summary>
		public PromptDeviceFactoryBase PromptType {
			get { return promptType; }
			set {
				if (promptType != value) {
					promptType = value;
					// Changing the prompt type resets the settings through the properties, so the
					// stored values on the reference are rewritten and their change events can
					// fire before PromptTypeChanged.
					IsMandatory = promptType.DefaultMandatory;
					MaxSelections = 0;
					if (PromptTypeChanged != null) PromptTypeChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>Gets the column of the filter.</summary>
		public CachedColumnElement Column {
			get { return column; }
		}
		
		/// <summary>Fired when <see cref="IsMandatory"/> changes.</summary>
		public event EventHandler IsMandatoryChanged;
		
		/// <summary>Gets or sets whether or not this element should be mandatory.</summary>
		public bool IsMandatory {
			get { return isMandatory; }
			set {
				if (isMandatory != value) {
					isMandatory = value;
					// The setting is stored on the column reference as Boolean.ToString, "True" or
					// "False", which Boolean.TryParse reads back when a filter is built again.
					columnReference.Properties[InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_Mandatory] = value.ToString();
					if (IsMandatoryChanged != null) IsMandatoryChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>Fired when <see cref="MaxSelections"/> changes.</summary>
		public event EventHandler MaxSelectionsChanged;

		/// <summary>Gets or sets the maximum number of selections allowed for this filter.</summary>
		/// <remarks>
		/// MaxSelections is only relevant for the legacy DateAndTimeRange prompt device. If MaxSelections
		/// equals 0 the number of selections is unlimited. If MaxSelections equals 1 the prompt device
		/// is a radio button, and if MaxSelections is greater than 1 the prompt device is a dual list.
		/// </remarks>
		public int MaxSelections {
			get { return maxSelections; }
			set {
				if (maxSelections != value) {
					maxSelections = value;
					// The invariant culture keeps the stored number readable by Int32.TryParse
					// regardless of the user's locale.
					columnReference.Properties[InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_MaxSelections] = maxSelections.ToString(CultureInfo.InvariantCulture.NumberFormat);
					if (MaxSelectionsChanged != null) MaxSelectionsChanged(this, new EventArgs());
				}
			}			
		}
		
		/// <summary>Removes all filter-related element reference properties from the given ElementReference.</summary>
		public static void CleanElementReferenceProperties(MutableElementReference r) {
			// Remove is called for both keys whether or not they are present on the reference.
			r.Properties.Remove(InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_Mandatory);
			r.Properties.Remove(InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_MaxSelections);
		}
		
		/// <summary>
		/// Returns null when the setting is absent or not a valid Boolean, so the caller can tell
		/// "unset" from false.
		/// </summary>
		private bool? GetPromptSettingMandatory() {
			string value = null;
			if (!columnReference.Properties.TryGetValue(InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_Mandatory, out value)) return null;
			bool result = false;
			if (Boolean.TryParse(value, out result)) return result;
			return null;
		}
		
		/// <summary>
		/// Zero, negative, absent or unparsable values all read as 0, the unlimited case; only a
		/// positive stored count is kept.
		/// </summary>
		private int GetPromptSettingMaxSelections() {
			string value = null;
			if (!columnReference.Properties.TryGetValue(InformationLinkElement.PropertyKeyPromptSettings_DXP2_0_MaxSelections, out value)) return 0;
			int result = 0;
			if (Int32.TryParse(value, out result) && result > 0) return result;
			return 0;
		}
	}
}
