using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Preferences related to <see cref="TransformationDefinition"/> and <see cref="TransformationDefinitionRegistry"/>.
	/// This class is not intended to be used directly by clients.
	/// </summary>
	[PersistenceVersion(3, 0)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class TransformationsPreference : PreferenceBase
	{
		private readonly PreferenceProperty<TypeIdentifier> previousTransformation; 
		/// <summary>
		/// This constructor is called automatically by the framework.
        /// <remarks>This constructor should not be called directly.</remarks>
		/// </summary>
		public TransformationsPreference()
		{
			// Stored per user under key "previousTransformation" with its own version string
			// "1.0", separate from the class persistence version.
			previousTransformation = AddPreference(new PreferenceProperty<TypeIdentifier>("previousTransformation", "1.0", PreferencePersistenceScope.Server));
		}

		/// <summary> Gets the category. </summary>
		public override string Category
		{
			get { return "Transformations"; }
		}

		/// <summary> Gets the subcategory. </summary>
		public override string SubCategory
		{
			get { return "General"; }
		}

		/// <summary>Gets or sets the last used transformation</summary>
		public TypeIdentifier PreviousTransformation
		{
			get
			{
				// Reads and writes go straight to the stored preference, so a new value is kept
				// under the user-level scope.
				return previousTransformation.Value;
			}
			set
			{
				previousTransformation.Value = value;
			}
		}
	}
}
