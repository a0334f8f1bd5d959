using System.ComponentModel.Design;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Represents a prompt device that outputs a value that is to be inserted into
	/// a filter expression.
	/// </summary>
	internal class SingleValuePromptDevice : PromptDeviceBase
	{
		internal const string PromptTypeString = "Value";
		private object value;

		/// <summary>
		/// Initializes a new instance of the SingleValuePromptDevice class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SingleValuePromptDevice(PromptDeviceFactoryBase factory)
			: base(factory)
		{
		}


		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				// An empty string is stored as null.
				if (value is string && ((string)value).Length == 0)
				{
					this.value = null;
				}
				else
				{
					this.value = value;
				}
				SetDataChanged(false);
			}
		}

		public override string Title
		{
			get { return Elteno.Dxp.Data.Properties.Resources.ValuePrompt_DisplayName; }
		}

		public override string PromptType
		{
			get { return PromptTypeString; }
		}


		public override bool IsFilterPrompt
		{
			get { return false; }
		}

		public override bool IsValid
		{
			get
			{
				// A non-nullable definition requires a value even when the device is not marked
				// mandatory.
				if (Mandatory || !Definition.Nullable)
				{
					if (value == null)
					{
						return false;
					}
				}
				return true;
			}
		}


		protected override void Initialize()
		{
			Value = Definition.Value;
		}

		public override void Refresh()
		{
		}

		public override Parameter GetResult()
		{
			// The shared Definition is overwritten with the current value.
			Definition.Value = value;
			return Definition;
		}
	}

	/// <summary>
	/// Represents a prompt device that can output a value that is inserted directly into
	/// a filter expression.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SingleValuePromptDeviceFactory : PromptDeviceFactoryBase
	{
		public override PromptDeviceBase NewPromptDevice()
		{
			return new SingleValuePromptDevice(this);
		}

		/// <summary>
		/// Determines if this prompt device can be used to create results with
		/// the specified type name.
		/// </summary>
		/// <param name="dataType">The type name as defined by the InformationDesigner API.</param>
		/// <returns>True if this device supports the specified data type.</returns>
		/// <seealso cref="ExternalDataType"/>
		public override bool SupportsDataType(string dataType)
		{
			if (dataType == "Blob" || dataType == "Clob")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the identifier which corresponds to the identifier in the InformationDesigner API.
		/// </summary>
		public override string PromptType
		{
			get { return SingleValuePromptDevice.PromptTypeString; }
		}

		public override string PromptTypeTitle
		{
			get { return Elteno.Dxp.Data.Properties.Resources.ValuePrompt_DisplayName; }
		}

		public override bool IsFilterPrompt
		{
			get { return false; }
		}
	}
}
