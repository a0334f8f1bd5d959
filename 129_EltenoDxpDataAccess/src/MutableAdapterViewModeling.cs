/*
 * Mutable builder for one view modeling, holding an id, names, allowed import modes and prompt
 * definitions, which AsImmutable turns into an AdapterViewModeling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents a visualization with prompts and mutable properties.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableAdapterViewModeling
    {
        /// <summary>
        /// Each new instance gets its own random Id and allows every import mode until a caller
        /// narrows it.
        /// </summary>
        public MutableAdapterViewModeling()
        {
            Id = Guid.NewGuid();
            PromptDefinitions = new List<MutablePromptDefinition>();
            AllowedImportModes = AllowedImportModes.All;
        }

        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public string TableName { get; set; }

        public AllowedImportModes AllowedImportModes { get; set; }

        public IList<MutablePromptDefinition> PromptDefinitions { get; private set; }

        /// <summary>
        /// Prompt definitions are converted in list order; TableName is passed before DisplayName.
        /// </summary>
        public AdapterViewModeling AsImmutable()
        {
            return new AdapterViewModeling(
                Id,
                TableName,
                DisplayName,
                AllowedImportModes,
                PromptDefinitions.Select(p => p.AsImmutable()).ToArray());
        }
    }
}
