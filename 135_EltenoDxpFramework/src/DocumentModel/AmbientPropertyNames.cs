namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Available ambient properties. 
    /// </summary>
    internal abstract class AmbientPropertyNames
    {
        /// <summary>
        /// Creates an ambient property name with the given string.
        /// </summary>
        /// <param name="name">String to initialize the name with.</param>
        /// <returns>An ambient property name.</returns>
        protected static AmbientPropertyName CreateAmbientPropertyName(string name)
        {
            return AmbientPropertyName.InternalCreate(name);
        }
    }
}
