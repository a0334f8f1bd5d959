using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// An abstract base class for all undoable nodes.
	/// </summary>
	[Serializable]
	[NotPersisted]
	[EltenoInternal]
	public abstract class UndoableNodeBase : Node, IUndoableNodeBase
	{
		// NOTE: PropertyName does not implement ISerialiable, but the PropertyName class is serializable
		// and so this attribute prevents it from warning
		[NonSerialized]
        private PropertyName propertyName;

		#region IUndoableNodeBase implementation

		internal abstract void ClearChangedFlagCore();

        internal abstract bool GetChangedCore(bool allViews);
        
        [DoNotUseOutsideAssembly]
		internal virtual IList<DocumentNode> GetRemovedDocumentNodesCore(object state)
		{
			// The default reports no removed nodes as null rather than an empty list, so callers
			// must check for null.
			return null;
		}

        [DoNotUseOutsideAssembly]
        [Protected]
		internal abstract void SetPropertyStateCore(object state, bool allViews);

        [DoNotUseOutsideAssembly]
        [Protected]
        internal abstract object GetPropertyStateCore(bool allViews);
        
        internal UndoableNodeBase(PropertyName propertyName)
		{
			// Null is refused only here. The PropertyName setter on the interface assigns without
			// a check.
			Robustness.ValidateArgumentNotNull("propertyName", propertyName);
			this.propertyName = propertyName;
		}

		#region Serialization

		/// <summary>
		/// Secondary constructor. For use in serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected UndoableNodeBase(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// propertyName is not serialized, and the serialization constructor does not restore it.
		/// After deserialization, Name throws until the PropertyName setter assigns a value.
		/// </summary>
		internal string Name
		{
			get
			{
				return this.propertyName.Internals.Name;
			}
		}

		/// <summary>
		/// This method checks whether an element type is allowed in a MutableNode.
		/// The type must be immutable. IDisposable transient types are not allowed.
		/// </summary>
		/// <typeparam name="T">The type</typeparam>
		/// <exception cref="System.ArgumentException">Thrown if the types is not acceptable. </exception>
		[DoNotUseOutsideAssembly]
		void IUndoableNodeBase.ValidateElementType<T>()
		{
			// Checks run in this order: Type itself is refused first, then non-interface types
			// that are not serializable, then anything assignable to IDisposable. Interfaces are
			// exempt from the serializable check, since IsSerializable is false for any interface
			// type. An interface that extends IDisposable is still refused.
			Type typeOfElement = typeof(T);
			if (typeOfElement == typeof (Type))
			{
				throw new ArgumentException(Localization.Format("The type '{0}' is not allowed as element type in a MutableNode.", typeOfElement));
			}
			else if (!typeOfElement.IsInterface && !typeOfElement.IsSerializable)
			{
				throw new ArgumentException(Localization.Format("The type '{0}' must be serializable for usage in a MutableNode.", typeOfElement));
			}
			else if (typeof(IDisposable).IsAssignableFrom(typeOfElement))
			{
                // We want to add support for dispose values in MutableNode shortly so we are able to support
                // more .Net than Microsoft not exposing any any interfaces. But for now we make an exception
                // to make Font work, as we are exposing Font from a public API.
                if (typeOfElement == typeof(Font))
				{
					return;
				}
				throw new ArgumentException(Localization.Format("Attempt to use an IDisposable object ('{0}') in a MutableNode. The objects used in a MutableNode must be immutable and may thus not implement IDisposable.", typeOfElement));
			}
		}

		/// <summary>
		/// For internal use only. Use <see cref="PropertyName"/> instead.
		/// Direct use of this property is not allowed.
		/// </summary>
		[DoNotUseOutsideAssembly]
		PropertyName IUndoableNodeBase.PropertyName { get { return this.propertyName; } set { this.propertyName = value; } }

		/// <summary>
		/// For internal use only. Use <see cref="UndoableNodeBaseInternals"/> instead.
		/// Direct use of this property is not allowed.
		/// </summary>
		internal IUndoableNodeBase UndoableNodeBaseInternals { get { return this; } }

		void IUndoableNodeBase.ClearChangedFlag()
		{
            this.ClearChangedFlagCore();
        }

		bool IUndoableNodeBase.GetChanged(bool allViews)
		{
			return this.GetChangedCore(allViews);
        }
		
		IList<DocumentNode> IUndoableNodeBase.GetRemovedDocumentNodes(object state)
		{
     		return this.GetRemovedDocumentNodesCore(state);
        }

		void IUndoableNodeBase.SetPropertyState(object state, bool allViews)
		{
            SetPropertyStateCore(state, allViews);
        }

		object IUndoableNodeBase.GetPropertyState(bool allViews)
		{
			return this.GetPropertyStateCore(allViews);
        }

		#endregion
	}
}
