using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Services;
using STSS = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// A transformation generating a distinct set of rows.
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	internal class DistinctTransformation : InformationLinkTransformation {
		/// <summary>
		/// Resolved once when the type is initialized, so every instance shows the same resource
		/// text.
		/// </summary>
		private static string DistinctDisplayName = Resources.InformationLinkDistinctTransformationDisplayName;

		/// <summary>
		/// Initializes this DistinctTransformation object.
		/// </summary>
		public DistinctTransformation() {
		}

		/// <summary>
		/// The transformation type of this transformation.
		/// </summary>
		public override TransformationType TransformationType {
			get { return TransformationType.Distinct; }
		}

		/// <summary>
		/// Gets the name of this transformation type.
		/// </summary>
		public override string TypeDisplayName {
			get { return DistinctDisplayName; }
		}

		/// <summary>
		/// Converts this transformation to the corresponding SOAP transformation object.
		/// </summary>
		/// <returns></returns>
		public override STSS.Transformation Convert() {
			// The SOAP object carries no settings because distinct rows need no parameters.
			return new STSS.DistinctTransformation();
		}

		/// <summary>
		/// Deserialization constructor; all state is restored by the base class.
		/// </summary>
		DistinctTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
	}
}
