/*
 * Holds the messages and extra key-to-values data gathered while data was loaded, as an immutable,
 * persistable value. The Create factories sort the items of a PartialDataLoadReport by category
 * into errors, warnings and informations. They also copy its additional information, wrapping each
 * string in a one-item list. The private constructor turns everything into immutable collections.
 * The serialization constructor and GetObjectData convert the additional information between the
 * list-valued form of persistence version 33 and the single-string form of earlier versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// The additional information field is declared removed and re-added under a new value type at
    /// version 33, matching the two branches in the serialization constructor and in GetObjectData.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(33)]
    [Framework.Persistence.PersistenceCompatibilityTypeAdded(30)]
    [Framework.Persistence.PersistenceCompatibilityFieldRemovedAttribute(33, 0, "additionalInformationDictionary", typeof(ImmutableDictionary<string, string>))]                                         //Version 33
    [Framework.Persistence.PersistenceCompatibilityFieldAddedAttribute(33, 0, "additionalInformationDictionary", typeof(ImmutableDictionary<string, Framework.ImmutableCollections.ImmutableList<string>>))] //Version 33

    [global::Elteno.Dxp.Framework.DocumentModel.Immutable]
    internal class DataExecutionInfo : ISerializable
    {
        ///Constructor for deserialization from persistence
        private DataExecutionInfo(SerializationInfo info, StreamingContext context)
        {
            errors = info.GetValue<ImmutableList<string>>("errors");
            warnings = info.GetValue<ImmutableList<string>>("warnings");
            informations = info.GetValue<ImmutableList<string>>("informations");

            // Documents written before version 33 store one string per key, and each becomes a
            // one-element list. A value saved as "a, b" is therefore read back as the single item
            // "a, b", not as two items.
            if (context.GetPersistedVersion(info, typeof(DataExecutionInfo)).IsLessThan(33))
            {
                var seriKey = info.GetValue<ImmutableDictionary<string, string>>("additionalInformationDictionary");

                var ibuilder = new ImmutableDictionaryBuilder<string, Framework.ImmutableCollections.ImmutableList<string>>();

                foreach (var pair in seriKey)
                {
                    ibuilder.Add(pair.Key, new ImmutableList<string>(new List<string>() { pair.Value }));
                }
                this.additionalInformationDictionary = ibuilder.Build();
            }
            else

            {
                additionalInformationDictionary = info.GetValue<ImmutableDictionary<string, Framework.ImmutableCollections.ImmutableList<string>>>("additionalInformationDictionary");
            }
        }

        /// <summary>
        /// Builds the immutable collections from the given sequences; each value list of the
        /// dictionary becomes its own ImmutableList under the same key. Only the three message
        /// sequences go through the null validation.
        /// </summary>
        private DataExecutionInfo(IEnumerable<string> errors, IEnumerable<string> warnings, IEnumerable<string> informations, IDictionary<string, IList<string>> additionalInformationDictionary)
        {
            Robustness.ValidateArgumentNotNull("errors", errors);
            Robustness.ValidateArgumentNotNull("warnings", warnings);
            Robustness.ValidateArgumentNotNull("informations", informations);

            this.errors = new ImmutableList<string>(errors);
            this.warnings = new ImmutableList<string>(warnings);
            this.informations = new ImmutableList<string>(informations);

            var ibuilder = new ImmutableDictionaryBuilder<string, Framework.ImmutableCollections.ImmutableList<string>>();

            foreach (var pair in additionalInformationDictionary)
            {
                ibuilder.Add(pair.Key, new ImmutableList<string>(pair.Value));
            }
            this.additionalInformationDictionary = ibuilder.Build();
        }

        internal ImmutableList<string> Errors { get { return errors; } }
        internal ImmutableList<string> Warnings { get { return warnings; } }
        internal ImmutableList<string> Informations { get { return informations; } }
        internal ImmutableDictionary<string, ImmutableList<string>> AdditionalInformationDictionary
        {
            get { return additionalInformationDictionary; }
        }

        private readonly ImmutableList<string> errors;
        private readonly ImmutableList<string> warnings;
        private readonly ImmutableList<string> informations;
        private readonly ImmutableDictionary<string, ImmutableList<string>> additionalInformationDictionary;

        internal const string AddedColumnsKey = "addedColumnNames";

        /// <summary>
        /// True when at least one error, warning or information message exists. The additional
        /// information dictionary is not considered, so an instance holding only added column names
        /// reports no notifications.
        /// </summary>
        internal bool HasNotifications()
        {
            return Errors.Count > 0 || Warnings.Count > 0 || Informations.Count > 0;
        }

        internal static DataExecutionInfo Create(PartialDataLoadReport loadReport)
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            var informations = new List<string>();

            // Items are routed by exact, case-sensitive category text; an item whose category is
            // none of "Error", "Warning" or "Notice" is dropped.
            foreach (var item in loadReport.Items)
            {
                switch (item.Category)
                {
                    case "Error":
                        errors.Add(item.Message);
                        break;
                    case "Warning":
                        warnings.Add(item.Message);
                        break;
                    case "Notice":
                        informations.Add(item.Message);
                        break;
                }
            }

            var additionalInformationDictionary = new Dictionary<string, IList<string>>();
            // Each single string from the load report becomes a one-item list to fit the
            // list-valued dictionary type.
            foreach (var idx in loadReport.AdditionalInformationDictionary)
            {
                additionalInformationDictionary.Add(idx.Key, new List<string>() { idx.Value });
            }

            return new DataExecutionInfo(errors, warnings, informations, additionalInformationDictionary);
        }

        /// <summary>
        /// Same sorting and copying as the overload above, plus the added column names stored under
        /// AddedColumnsKey.
        /// </summary>
        public static DataExecutionInfo Create(PartialDataLoadReport loadReport, IEnumerable<string> addedColumnNames)
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            var informations = new List<string>();

            foreach (var item in loadReport.Items)
            {
                switch (item.Category)
                {
                    case "Error":
                        errors.Add(item.Message);
                        break;
                    case "Warning":
                        warnings.Add(item.Message);
                        break;
                    case "Notice":
                        informations.Add(item.Message);
                        break;
                }
            }
            var additionalInformationDictionary = new Dictionary<string, IList<string>>();
            foreach (var idx in loadReport.AdditionalInformationDictionary)
            {
                additionalInformationDictionary.Add(idx.Key, new List<string>() { idx.Value });
            }
            // Dictionary.Add throws ArgumentException if the load report already supplied a key
            // equal to AddedColumnsKey. The names are enumerated once here by ToList.
            additionalInformationDictionary.Add(AddedColumnsKey, addedColumnNames.ToList());

            return new DataExecutionInfo(errors, warnings, informations, additionalInformationDictionary);
        }

        /// <summary>
        /// Produces an instance with no messages and no additional information, so HasNotifications
        /// returns false for it.
        /// </summary>
        internal static DataExecutionInfo CreateEmpty()
        {
            return new DataExecutionInfo(new string[] {  }, new string[] {  }, new string[] {  }, new Dictionary<string, IList<string>>() {});
        }

        /// <summary>
        /// Puts the one message in the informations list, so HasNotifications returns true even
        /// though there are no errors or warnings.
        /// </summary>
        internal static DataExecutionInfo CreateInfo(string infoMessage)
        {
            return new DataExecutionInfo(new string[] { }, new string[] { }, new string[] { infoMessage }, new Dictionary<string, IList<string>>() { });
        }
        
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("errors", errors);
            info.AddValue("warnings", warnings);
            info.AddValue("informations", informations);

            // Targets at version 33 or later get the list-valued dictionary as it is. Older
            // targets get each list joined with ", ", so a list of "a" and "b" is stored as the
            // one string "a, b".
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33))
            {
                info.AddValue("additionalInformationDictionary", additionalInformationDictionary);
            }
            else
            {
                var seriKey = new ImmutableDictionaryBuilder<string, string>();

                foreach (var pair in additionalInformationDictionary)
                {
                    var seri = string.Join(", ", pair.Value.AsEnumerable().ToArray());
                    seriKey.Add(pair.Key, seri);
                }
                info.AddValue("additionalInformationDictionary", seriKey.Build());
            }
        }
    }

}
