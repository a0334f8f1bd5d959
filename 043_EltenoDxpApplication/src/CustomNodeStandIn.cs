using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a stand-in for a custom node that could not be loaded.
	/// </summary>
	[Serializable]
	[ExtensionStandIn]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]		// It turns out that this class doesn't have to be internal
	// to fullfill the requirements of extenstion standins,
	// but for now we keep it internal until the API is
	// deemed appropriate.
	sealed class CustomNodeStandIn : CustomNode, IExplicitlyClonable
	{
		/// <summary>
		/// Holds the persisted data of the add-on that could not be loaded, so it can be written
		/// back unchanged.
		/// </summary>
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Gets the name of the types that could not be loaded.
		/// </summary>
		internal string MissingExtensionName
		{
			get { return missingExtension.MissingExtensionName; }
		}

		#region Persistence

		private CustomNodeStandIn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Passes the base serializer so the helper can capture the missing element's data
			// alongside the base state.
			missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Writes the captured data back, so saving a document without the add-on does not lose
			// the element.
			StandInHelper.Serialize(info, context, missingExtension);
		}

		#endregion

		#region IExplicitlyClonable Members

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			// Cloning goes through the helper so the copy keeps the captured add-on data.
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// References inside the captured data are redirected to the cloned objects.
			missingExtension.UpdateReferences(dict);
		}

		#endregion
	}
}
