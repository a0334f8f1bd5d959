using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// A container for external action triggers
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class ActionTriggerCollection : DocumentNode, IEnumerable<ActionTrigger>
	{
		/// <summary>
		/// Undoable list, so adding, removing and reordering triggers can be undone.
		/// </summary>
		private readonly UndoableList<ActionTrigger> items;

		#region Constructor

		/// <summary>
		/// Only this assembly should construct collections, which then belong to a document.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ActionTriggerCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		#endregion

		#region PropertyNames
		/// <summary>
		/// Property names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Items
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private ActionTriggerCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The number of triggers in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a trigger to the collection
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public ActionTrigger Add(ActionTrigger item)
		{
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Removes all triggers from the collection.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Retrieves an enumerator for the triggers in the collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<ActionTrigger> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets the enumerable containing all external actions triggers of a particular display. In case where a the UX license for actions is not present, no triggers are returned.
		/// </summary>
		/// <param name="actionTriggerAccessPointDisplay"></param>
		public IEnumerable<ActionTrigger> GetTriggersWithLicensedExternalAction(ActionTriggerAccessPointDisplay actionTriggerAccessPointDisplay)
		{
			var licenseManager = Context.GetService<LicenseManager>();
			// Either the configure or the use license is enough; with neither, nothing is shown no
			// matter what the document contains.
			if (!licenseManager.IsEnabled(LicensedFeatures.ConfigureExternalActions) && !licenseManager.IsEnabled(LicensedFeatures.UseExternalActions))
			{
				return Array.Empty<ActionTrigger>();
			}
			// Lazy: the filter runs on enumeration, against the collection as it is then, while
			// the license was checked once at call time.
			return this.Where(trigger =>
				trigger.ExternalActionTriggerTarget?.ExternalActionReference != null
					&& trigger.AccessPoint.Display == actionTriggerAccessPointDisplay
			);
		}

		/// <summary>
		/// Remove a trigger.
		/// </summary>
		/// <param name="trigger"></param>
		/// <returns></returns>
		public void Remove(ActionTrigger trigger)
		{
			items.Remove(trigger);
		}

		/// <summary>
		/// Moves the item one step forwards. Has to be part of this collection.
		/// </summary>
		/// <param name="item"></param>
		public void MoveForwards(ActionTrigger item)
		{
			var index = items.IndexOf(item);
			// An item already first, or not in the collection (index -1), stays where it is.
			if (index > 0)
			{
				items.Move(index, index - 1);
			}
		}


		/// <summary>
		/// Moves the item one step backwards. Has to be part of this collection.
		/// </summary>
		/// <param name="item"></param>
		public void MoveBackwards(ActionTrigger item)
		{
			var index = items.IndexOf(item);
			// An item already last or not found stays where it is; for 3 items only indexes 0 and
			// 1 move.
			if (index >= 0 && index < items.Count - 1)
			{
				items.Move(index, index + 1);
			}
		}
		#endregion
	}
}
