/*
 * Holds the display settings for one SAP BW hierarchy or level, keeping a private attribute
 * dictionary and a parsed ValueDisplayFormat in step. The constructor copies the incoming
 * attributes and parses any stored display option. The ValueDisplayFormat setter rewrites the
 * dictionary entry and raises OnAttributesChanged only when the value really changes. Attributes
 * wraps the dictionary for callers, and Validate re-parses the stored option to report errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// This class is used to specify a value display format for a particular hierarchy or level.
    /// </summary>
    internal sealed class SapBwDimensionSettingsPromptModel : DataAdapterSettingsPromptModel
    {
        public const string ValueDisplayOptionKey = "ValueDisplayOption";

        private readonly Dictionary<String, String> attributes;
        private ValueDisplayFormat valueDisplayFormat;

        public SapBwDimensionSettingsPromptModel(IDataSourceLinkExecutionContext dataSourceLink, String uniqueName, String caption, SapBwMetadata metadata, ReadOnlyAttributes attributes)
        {
            this.DataSourceLink = dataSourceLink;
            this.UniqueName = uniqueName;
            this.Caption = caption;
            Metadata = metadata;
            // Copying with the source comparer keeps the same key matching rules while letting
            // later edits leave the caller's attributes untouched.
            this.attributes = new Dictionary<String, String>(attributes, attributes.Comparer);

            if (this.attributes.TryGetValue(ValueDisplayOptionKey, out var valueDisplayValue))
            {
                // The parse error is discarded here; Validate reports it later.
                this.valueDisplayFormat = ValueDisplayFormat.Create(valueDisplayValue, metadata, null, false, out _);
            }
        }

        public IDataSourceLinkExecutionContext DataSourceLink { get; }

        /// <summary>
        /// Keeps properties whose hierarchy or level identifier equals UniqueName, sorted by
        /// caption, or by identifier when the caption is blank.
        /// </summary>
        public IEnumerable<MdolapMemberPropertyMetadata> MemberProperties => Metadata.MemberProperties
            .Where(attribute => attribute.HierarchyUniqueIdentifier == UniqueName || attribute.LevelUniqueIdentifier == UniqueName)
            .OrderBy(attribute => string.IsNullOrWhiteSpace(attribute.Caption) ? attribute.UniqueIdentifier : attribute.Caption);

        public String UniqueName { get; }
        public String Caption { get; }

        public SapBwMetadata Metadata { get; }

        public ValueDisplayFormat ValueDisplayFormat
        {
            get => this.valueDisplayFormat;
            set
            {
                if (value == null)
                {
                    if (this.valueDisplayFormat == null)
                    {
                        // Clearing a format that is already unset changes nothing, so no event is
                        // raised.
                        return;
                    }
                    this.attributes.Remove(ValueDisplayOptionKey);
                    this.valueDisplayFormat = null;
                    OnAttributesChanged(EventArgs.Empty);
                }
                else
                {
                    // Assigning an equal format raises no event; storing ExternalString lets
                    // Attributes and Validate see the same text the format came from.
                    if (this.valueDisplayFormat == null || !this.valueDisplayFormat.Equals(value))
                    {
                        this.attributes[ValueDisplayOptionKey] = value.ExternalString;
                        this.valueDisplayFormat = value;
                        OnAttributesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        public override NamedValues SelectedValues
        {
            get
            {
                // This model only carries display settings, so reading selected values always
                // throws.
                throw ExceptionHelper.InvalidOperation("SapBwDimensionSettingsPromptModel does not have selected values.");
            }
        }

        public override ReadOnlyAttributes Attributes => new ReadOnlyAttributes(this.attributes);

        public override DataAdapterSettingsValidationResult Validate()
        {
            if (!this.attributes.TryGetValue(ValueDisplayOptionKey, out var valueDisplayOption))
            {
                // With no display option stored there is nothing to check, and null is returned.
                return null;
            }

            ValueDisplayFormat.Create(valueDisplayOption, Metadata, null, false, out var error);
            // The option is valid only when parsing produced a null or empty error.
            return new DataAdapterSettingsValidationResult(string.IsNullOrEmpty(error), error);
        }
    }
}
