namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// A list of commonly used persistence behaviour properties.
    /// </summary>
    [System.Obsolete]
    internal sealed class PersistenceBehaviourProviderProperties
    {
        /// <summary>
        /// Specifies the ranking used to sort serialization binders for the persistence behaviour.
        /// </summary>
        public const string SerializationBinderRanking = "SerializationBinderRanking";

        /// <summary>
        /// Specifies the ranking used to sort serialization surrogate selectors for the persistence behaviour.
        /// </summary>
        public const string SerializationSurrogateSelectorRanking = "SerializationSurrogateSelectorRanking";

        /// <summary>
        /// Specifies the ranking used to sort deserialization surrogate selectors for the persistence behaviour.
        /// </summary>
        public const string DeserializationSurrogateSelectorRanking = "DeserializationSurrogateSelectorRanking";
    }
}
