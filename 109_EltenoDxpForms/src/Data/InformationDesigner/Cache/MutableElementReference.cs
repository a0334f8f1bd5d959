/*
 * Wraps a reference to a cached model element together with the per-reference settings stored with
 * it: a hidden flag, a prompt group and string properties. Both constructors attach the caller's
 * removedHandler to the reference's ItemChanged; DeregisterEventHandler detaches it and Dispose
 * disposes only the reference. Build turns the current element and settings into an
 * ElementReference.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// An element reference for the Information Designer cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MutableElementReference : IDisposable
	{
		private readonly CachedItemReference<CachedModelElement> element;
		private bool hidden;
		private int promptGroup;
		private readonly Dictionary<string, string> properties;

		internal MutableElementReference(CachedModelElement element, EventHandler<CachedItemChangedEventArgs> removedHandler)
		{
			hidden = false;
			promptGroup = 0;
			this.element = new CachedItemReference<CachedModelElement>(element);
			this.element.ItemChanged += removedHandler;
			this.properties = new Dictionary<string, string>();
		}

		internal MutableElementReference(CachedModelElement element, ElementReference r, EventHandler<CachedItemChangedEventArgs> removedHandler)
		{
			this.element = new CachedItemReference<CachedModelElement>(element);
			this.element.ItemChanged += removedHandler;
			hidden = r.IsHidden;
			promptGroup = r.PromptGroup;
			// The stored properties are copied into a new dictionary, so edits through Properties
			// do not change r.
			this.properties = new Dictionary<string, string>(r.Properties);
		}

		internal ElementReference Build()
		{
			// Reads Element.Id, so the referenced element must still be set when building.
			return new ElementReference(Element.Id, hidden, promptGroup, Properties);
		}

		internal void DeregisterEventHandler(EventHandler<CachedItemChangedEventArgs> removedHandler)
		{
			this.element.ItemChanged -= removedHandler;
		}

		public bool Hidden
		{
			get
			{
				return hidden;
			}
			set
			{
				if (hidden != value)
				{
					hidden = value;
					// HiddenChanged fires only when the value actually changes.
					if (HiddenChanged != null) HiddenChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler HiddenChanged;

		public int PromptGroup
		{
			get
			{
				return promptGroup;
			}
			set
			{
				if (promptGroup != value)
				{
					promptGroup = value;
				}
			}
		}

		public IDictionary<string, string> Properties
		{
			get
			{
				return this.properties;
			}
		}

		public CachedModelElement Element
		{
			get
			{
				return element.Value;
			}
		}

		public void Dispose()
		{
			element.Dispose();
		}
	}
}
