/*
 * Maps projection identifiers and display names between the language-specific text that may appear
 * in saved data and fixed internal tokens. When an item is loaded, the stored identifier goes
 * through LocalToPredefinedIdentifier, so a localized "None" becomes NoneIdentifier and a
 * localized imported prefix becomes CustomIdentifierPrefix. Projection's deserializing constructor
 * and its identifier check use the same helpers. DisplayName works the other way and rebuilds
 * custom names from resources each time it is read. GetObjectData writes the stored name as it is,
 * except for versions older than 57, which get the localized prefix form.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    /// <summary>
    /// Defines an item that holds an identifier for a projection and a display name for a projection.
    /// </summary>
    [Serializable]
    [Immutable]
    [PersistenceVersion(57, 0)]
    [PersistenceCompatibilityTypeAdded(44, 0)]
    internal class ProjectionItem : ISerializable
    {
        /// <summary>
        /// Denotes the identifier for the 'None' option in the Identifier list.
        /// </summary>
        public const string NoneIdentifier = "NoneIdentifier";

        /// <summary>
        /// These are the localized spellings of None that LocalToPredefinedIdentifier maps to
        /// NoneIdentifier and that the three-argument constructor rejects as an identifier.
        /// </summary>
        private const string NoneEn = "None";
        private const string NoneDe = "Keine";
        private const string NoneEs = "Ninguno";
        private const string NoneFr = "Aucun";
        private const string NoneJp = "なし";
        private const string NoneKr = "없음";
        private const string NoneBr = "Nenhum";
        private const string NoneRu = "Нет";
        private const string NoneCn = "无";
        private const string NoneIt = "Nessuno";

        // This string is used for serialization to preserve compability.
        // Changing this will cause older files to fail to load when this
        // projection is used.
        internal const string CustomIdentifierPrefix = "CustomIdentifierPrefix";
        /// <summary>
        /// Splits a custom identifier into its prefix and the text after it, as in
        /// "CustomIdentifierPrefix:X".
        /// </summary>
        internal const string CustomIdentifierSeparator = ":";
        /// <summary>
        /// Separates the segments of a custom display name; the segment at index 1 is the one
        /// replaced with the localized projection name.
        /// </summary>
        internal const string CustomDisplayNameSeparator = " - ";

        /// <summary>
        /// IsLocalizedImported matches an identifier against these prefixes with StartsWith.
        /// </summary>
        private static Set<string> setOfLocalizedCustomProjectionPrefixes = new Set<string>(new[]
        {
            "Imported", "Importiert", "Importada", "Importé", "インポート済み", "가져옴", "Importado", "Импортировано", "已导入", "Importato"
        });

        private const string CustomProjectionPrefixDe = "Importiert";
        private const string CustomProjectionPrefixEn = "Imported";
        private const string CustomProjectionPrefixEs = "Importada";
        private const string CustomProjectionPrefixFr = "Importé";
        private const string CustomProjectionPrefixIt = "Importato";
        private const string CustomProjectionPrefixJp = "インポート済み";
        private const string CustomProjectionPrefixKr = "가져옴";
        private const string CustomProjectionPrefixBr = "Importado";
        private const string CustomProjectionPrefixRu = "Импортировано";
        private const string CustomProjectionPrefixCn = "已导入";

        private static Set<string> setOfLocalizedNone = new Set<string>(new[]
                                                                        {
                                                                            NoneEn, NoneDe, NoneEs, NoneFr, NoneJp,
                                                                            NoneKr, NoneBr, NoneRu, NoneCn, NoneIt
                                                                        });

        /// <summary>
        /// Holds the name as given or as read from saved data; DisplayName may rewrite it on read,
        /// and GetObjectData may rewrite it on write.
        /// </summary>
        private string displayName;

        public static ProjectionItem CreateNoneItem()
        {
            // NoneIdentifier is not in the localized None set, so the constructor's checks pass;
            // the None item has no Proj4 definition.
            return new ProjectionItem(NoneIdentifier, string.Empty, null);
        }

        /// <summary>
        /// Initializes a new instance of the ProjectionItem class.
        /// </summary>
        public ProjectionItem(string identifier, string displayName, string proj4)
        {
            // Rejecting localized None or Imported text keeps identifiers apart from the strings
            // that LocalToPredefinedIdentifier rewrites on load, so a saved identifier reads back
            // unchanged.
            Robustness.Validate(!IsLocalizedNone(identifier), "The identifier must not be the localized name of None.");
            Robustness.Validate(!IsLocalizedImported(identifier), "The identifier must not be the localized name of Imported.");
            
            Identifier = identifier;
            this.displayName = displayName;
            Proj4 = proj4;
        }

        /// <summary>
        /// Initializes a new instance of the ProjectionItem class.
        /// </summary>
        public ProjectionItem(string identifier, string displayName)
        {
            // Unlike the three-argument constructor, this one does no validation and leaves Proj4
            // null.
            Identifier = identifier;
            this.displayName = displayName;
        }

        /// <summary>
        /// Initializes a new instance of the ProjectionItem class based on serialization data.
        /// </summary>
        /// <param name="info">The serialization data.</param>
        /// <param name="context">The streaming context.</param>
        public ProjectionItem(SerializationInfo info, StreamingContext context)
        {
            var epsgIdentifier = (string)info.GetValue("Identifier", typeof(string));
            // Turns localized text in the stored identifier into the fixed tokens before any
            // comparison is made.
            Identifier = LocalToPredefinedIdentifier(epsgIdentifier);
            displayName = (string)info.GetValue("DisplayName", typeof(string));
            Proj4 = (string)info.GetValue("Proj4", typeof(string));
        }

        private static bool IsLocalizedImported(string identifier)
        {
            // Null or empty never counts; otherwise any identifier that starts with one of the
            // localized prefixes does, for example "Importiert:17".
            return !string.IsNullOrEmpty(identifier) && setOfLocalizedCustomProjectionPrefixes.Any(identifier.StartsWith);
        }

        private static string TranslateToCurrentLocale(string displayName)
        {
            // Two rewrites run in sequence: first the part before the first colon, then the
            // segment after the first " - ".
            string translatedDisplayName = ReplacePrefixWithLocalizedImported(displayName);
            return TranslateCustomProjectionNameToCurrentLocale(translatedDisplayName);
        }

        private static string ReplacePrefixWithLocalizedImported(string input)
        {
            // Split always returns at least one element, so index 0 exists; "Imported:abc" becomes
            // "<localized prefix>:abc", and text with no colon is replaced entirely.
            string[] splitString = input.Split(new[]{CustomIdentifierSeparator}, StringSplitOptions.None);
            splitString[0] = Elteno.Dxp.Application.Properties.Resources.MapChartFileGeneratedCustomProjectionId;
            return string.Join(CustomIdentifierSeparator, splitString);
        }

        private static string TranslateCustomProjectionNameToCurrentLocale(string displayName)
        {
            string[] splitString = displayName.Split(new[] { CustomDisplayNameSeparator }, StringSplitOptions.None);
            // For "A - B - C" this gives "A - <localized name> - C"; segments after index 1 are
            // kept.
            splitString[1] = Elteno.Dxp.Application.Properties.Resources.MapChartFileGeneratedCustomProjectionName;
            return string.Join(CustomDisplayNameSeparator, splitString);
        }

        private static bool IsLocalizedNone(string text)
        {
            return setOfLocalizedNone.Contains(text);
        }

        /// <summary>
        /// Uses an ordinal comparison, so case and culture never affect identifier matching; two
        /// nulls compare equal.
        /// </summary>
        private static bool AreEqual(string id1, string id2)
        {
            return string.CompareOrdinal(id1, id2) == 0;
        }

        internal static bool IsCustomProjection(string identifier)
        {
            // Only the fixed, non-localized prefix counts here; localized prefixes are recognized
            // by IsLocalizedImported and rewritten by LocalToPredefinedIdentifier.
            return !string.IsNullOrEmpty(identifier) && identifier.StartsWith(CustomIdentifierPrefix);
        }

        internal static string ConvertToIdentifierForDisplay(string identifier)
        {
            // Non-custom identifiers such as EPSG codes are shown unchanged.
            if (!IsCustomProjection(identifier))
            {
                return identifier;
            }
            return ReplacePrefixWithLocalizedImported(identifier);
        }

        internal static string LocalToPredefinedIdentifier(string identifier)
        {
            if (IsLocalizedNone(identifier))
            {
                return NoneIdentifier;
            }
             
            if (IsLocalizedImported(identifier))
            {
                // Only the text between the first and second colon survives, so
                // "Importado:abc:def" becomes "CustomIdentifierPrefix:abc".
                var splitString = identifier.Split(CustomIdentifierSeparator.ToCharArray());
                return CustomIdentifierPrefix + CustomIdentifierSeparator + splitString[1];
            }
            
            // Anything else, including identifiers that already use CustomIdentifierPrefix, is
            // returned unchanged.
            return identifier;
        }

        public bool IsNoneItem()
        {
            return AreEqual(Identifier, NoneIdentifier);
        }
        
        public bool IsEqualTo(ProjectionItem other)
        {
            if (other == null)
            {
                return false;
            }
            return AreEqual(Identifier, other.Identifier);
        }

        public bool IsEqualTo(Projection projection)
        {
            if (projection == null)
            {
                return false;
            }

            // Projection.None has an empty identifier while the None item uses NoneIdentifier, so
            // the ordinal comparison below could not match them; this case links the two.
            if (projection == Maps.Projection.None && IsNoneItem())
            {
                return true; // none <==> NoneIdentifier
            }

            return AreEqual(projection.Identifier, Identifier);
        }

        public string Identifier { get; }

        public string DisplayName
        {
            get
            {
                // The None item always shows the current resource text and ignores the stored
                // name.
                if (IsNoneItem())
                {
                    return Elteno.Dxp.Application.Properties.Resources.NoneCrsString;
                }

                if (IsCustomProjection(Identifier))
                {
                    // Custom names are localized again on every read, so the result follows the
                    // current resources rather than the language the name was saved in.
                    return TranslateToCurrentLocale(displayName);
                }
            
                return displayName;
            }
        }

        public string Proj4 { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Identifier", Identifier);
            // Versions older than 57 receive the name with its prefix already replaced by the
            // localized Imported text; newer versions get the stored name unchanged.
            var name = context.GetPersistingVersion().IsLessThan(57, 0) && IsCustomProjection(Identifier) ?
                ReplacePrefixWithLocalizedImported(displayName) : displayName;
            info.AddValue("DisplayName", name);
            info.AddValue("Proj4", Proj4);
        }
    }
}
