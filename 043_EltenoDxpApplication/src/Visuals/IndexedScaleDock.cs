using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An indexed property used for the Scale Dock for a Scale object.
	/// </summary>
	[ApiVersion("2.1.0")]
	public class IndexedScaleDock
	{
		/// <summary>
		/// Reads come from the scale's ScaleDockAssignment.Mapping, but writes go to
		/// scale.UserSetScaleDock, so a value written here need not be the value read back.
		/// </summary>
		private Scale scale;

		internal IndexedScaleDock(Scale scale)
		{
			this.scale = scale;
		}

		private ScaleDockAssignment ScaleDockAssignment
		{
			get { return scale.ScaleDockAssignment; }
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ScaleDock this[params object[] keys]
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Looks up the assigned mapping, not the user-set values.
				return IndexedProperty<ScaleDock>.GetValue(ScaleDockAssignment.Mapping, keys);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// Writes the user-set dictionary; the getters read the mapping, so they may not
				// return this value.
				IndexedProperty<ScaleDock>.SetValue(value, scale.UserSetScaleDock, keys);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ScaleDock this[CategoryKey key]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return IndexedProperty<ScaleDock>.GetValue(ScaleDockAssignment.Mapping, key);
			}
			[ApiVersion("2.1.0")]
			set
			{
				IndexedProperty<ScaleDock>.SetValue(value, scale.UserSetScaleDock, key);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		internal ScaleDock this[ICategoryKey key]
		{
			get
			{
				return IndexedProperty<ScaleDock>.GetValue(ScaleDockAssignment.Mapping, key);
			}
			set
			{
				IndexedProperty<ScaleDock>.SetValue(value, scale.UserSetScaleDock, key);
			}
		}

		/// <summary>
		/// The root value for the property. When using categorized values, the root value is used as the default value when no specific category is found.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ScaleDock RootValue
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Unlike the indexers, this reads the user-set root, not the mapping.
				return IndexedProperty<ScaleDock>.GetRootValue(scale.UserSetScaleDock);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// The root change and the reset of the automatic assignment happen in one
				// transaction, so one undo reverts both.
				scale.Transactions.ExecuteTransaction(delegate
				{
					IndexedProperty<ScaleDock>.SetRootValue(value, scale.UserSetScaleDock);

					// Reset altered status
					scale.AutomaticScaleDockAssignment = new AutomaticScaleDockAssignment();
					scale.IgnoreAutomaticScaleDockAssignment = false;
				});
			}
		}

		/// <summary>
		/// Clear all specific values of the property (this operation does not change the root value).
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Clear()
		{
			// Clearing the user overrides also resets the automatic assignment, in the same
			// transaction.
			scale.Transactions.ExecuteTransaction(delegate
			{
				IndexedProperty<ScaleDock>.Clear(scale.UserSetScaleDock);

				// Reset altered status
				scale.AutomaticScaleDockAssignment = new AutomaticScaleDockAssignment();
				scale.IgnoreAutomaticScaleDockAssignment = false;
			});
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(params object[] keys)
		{
			// Checks the assigned mapping, so it can report keys that were never set by the user.
			return IndexedProperty<ScaleDock>.Contains(ScaleDockAssignment.Mapping, keys);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(CategoryKey key)
		{
			return IndexedProperty<ScaleDock>.Contains(ScaleDockAssignment.Mapping, key);
		}

		/// <summary>
		/// Looks only at user-set values; the mapping is not consulted.
		/// </summary>
		internal bool ContainsSameUserAssignedValue()
		{
			var rootValue = IndexedProperty<ScaleDock>.GetRootValue(scale.UserSetScaleDock);
			foreach (var t in scale.UserSetScaleDock.Values)
			{
				if (rootValue != t)
				{
					return false;
				}
			}
			return true;
		}
	}
}
