/*
 * Identifies an entity kind by a string identifier, with value equality, so instances built from
 * the same string compare equal to the shared static instances.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Provides a way compare entity types.
    /// </summary>
    internal sealed class EntityType
    {
        public EntityType(string typeIdentifier)
        {
            this.typeIdentifier = typeIdentifier;
        }

        public string TypeIdentifier
        {
            get
            {
                return typeIdentifier;
            }
        }

        /// <summary>
        /// Compares identifiers ordinally, so new EntityType("action_mod") equals ActionMod, but
        /// "Action_Mod" does not.
        /// </summary>
        public override bool Equals(object? obj)
        {
            EntityType? other = obj as EntityType;

            return other != null &&
                this.typeIdentifier.EqualsOrdinal(other.typeIdentifier);
        }

        /// <summary>
        /// The default string hash is ordinal, which keeps it consistent with the ordinal
        /// comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.typeIdentifier.GetHashCode();
        }

        public static readonly EntityType VisualizationMod = new EntityType("visualization_mod");
        public static readonly EntityType ActionMod = new EntityType("action_mod");
        public static readonly EntityType InformationFlow = new EntityType("external_action");

        readonly string typeIdentifier;
    }
}
