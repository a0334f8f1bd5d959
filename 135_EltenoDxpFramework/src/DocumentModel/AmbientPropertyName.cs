using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Ambient property names are predefined constants used to look up ambient properties in the document.
	/// </summary>
    internal sealed class AmbientPropertyName
    {
        [DoNotUseOutsideAssembly]
        internal static AmbientPropertyName InternalCreate(string name)
        {
            return new AmbientPropertyName(name);
        }

        /// <summary>
        /// Private, so instances come only from InternalCreate. Equals is not overridden, so two
        /// calls with the same name give unequal objects.
        /// </summary>
        private AmbientPropertyName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the string representation of this object.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        public override string ToString()
        {
            // Display text only; compare instances, not this string.
            return Elteno.Dxp.Internal.Utilities.Localization.Format("AmbientPropertyName:{0}", name);
        }

        private string name;
    }
}
