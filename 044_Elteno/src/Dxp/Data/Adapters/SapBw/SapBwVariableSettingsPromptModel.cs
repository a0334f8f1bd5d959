/*
 * Holds the state of a prompt for one SAP BW variable: the selected values and an editable copy of
 * the prompt attributes, of which ValueDisplayOption is interpreted here. Changes go through
 * SetSelectedValues and the ValueDisplayOption setter, which raise the base-class change
 * notifications.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	internal sealed class SapBwVariableSettingsPromptModel : DataAdapterSettingsPromptModel
	{
		public const string ValueDisplayOptionKey = "ValueDisplayOption";

		private readonly Dictionary<string, string> attributes;

		private NamedValues selectedValues;

		public SapBwVariableSettingsPromptModel(IDataSourceLinkExecutionContext dataSourceLink, SapBwVariableMetadata variable, NamedValues selectedValues, ReadOnlyAttributes attributes)
		{
			this.DataSourceLink = dataSourceLink;
			this.Variable = variable;
			this.selectedValues = selectedValues;
			// Copying with the caller's comparer keeps key matching unchanged while letting the
			// setter edit the copy without touching the input.
			this.attributes = new Dictionary<string, string>(attributes, attributes.Comparer);

			// The container comes from a cache scoped to the execution context under the key
			// "LoadedMembers", so prompts sharing that context reuse one container.
			ExecutionContextScopedCache cache = ((IDataAdapterExecutionContext)dataSourceLink).GetService<ExecutionContextScopedCache>();
			this.LoadedMembers = cache.Get("LoadedMembers", () => new VariableMembersContainer());
		}

		public IDataSourceLinkExecutionContext DataSourceLink { get; }

		public SapBwVariableMetadata Variable { get; }

		public VariableMembersContainer LoadedMembers { get; }

		public override NamedValues SelectedValues
		{
			get { return this.selectedValues; }
		}

		public override ReadOnlyAttributes Attributes
		{
			get { return new ReadOnlyAttributes(this.attributes); }
		}

		public ValueDisplayOption ValueDisplayOption
		{
			get
			{
				string option;
				if (!this.attributes.TryGetValue(ValueDisplayOptionKey, out option))
				{
					return ValueDisplayOption.Text;
				}

				// An unrecognized stored string makes Enum.Parse throw.
				return (ValueDisplayOption)Enum.Parse(typeof(ValueDisplayOption), option);
			}
			set
			{
				if (value == this.ValueDisplayOption)
				{
					return;
				}

				// Text is the default, so it is stored as the absence of the key; the getter then
				// returns Text again.
				if (value == ValueDisplayOption.Text)
				{
					this.attributes.Remove(ValueDisplayOptionKey);
				}
				else
				{
					this.attributes[ValueDisplayOptionKey] = value.ToString();
				}

				this.OnAttributesChanged(EventArgs.Empty);
			}
		}

		public void SetSelectedValues(VariableValueInput value)
		{
			// A null input clears the selection, and the change event is still raised.
			this.selectedValues = value?.ToNamedValues(this.Variable);
			this.OnSelectedValuesChanged(EventArgs.Empty);
		}
	}
}
