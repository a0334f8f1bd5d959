/*
 * Abstract factories create embedded controls for one type identifier and configure them after
 * they are added. The generic subclass narrows both steps to a single control type T.
 */
using System;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	internal abstract class HtmlTextAreaControlFactory {
		private readonly Type controlType;
		private readonly TypeIdentifier typeIdentifier;

		/// <summary>
		/// Both values are stored as given; the registry compares factories by TypeId.
		/// </summary>
		protected HtmlTextAreaControlFactory(Type controlType, TypeIdentifier typeIdentifier) {
			this.controlType = controlType;
			this.typeIdentifier = typeIdentifier;
		}

		public Type ControlType {
			get { return controlType; }
		}

		public TypeIdentifier TypeId {
			get { return typeIdentifier; }
		}

		public abstract HtmlTextAreaControl Create(string label);

		public abstract void Configure(HtmlTextAreaControl control);
	}

	internal abstract class HtmlTextAreaControlFactory<T> : HtmlTextAreaControlFactory where T : HtmlTextAreaControl {
		public HtmlTextAreaControlFactory(Type controlType, TypeIdentifier typeIdentifier) : base(controlType, typeIdentifier) { }

		public abstract T CreateControlCore(string label);

		/// <summary>
		/// Because this method is sealed, every call passes the type check: controls that are not T
		/// are skipped silently, so ConfigureCore only ever receives a T.
		/// </summary>
		public sealed override void Configure(HtmlTextAreaControl control) {
			T typedControl = control as T;
			if (typedControl != null) {
				ConfigureCore(typedControl);
			}
		}

		public override HtmlTextAreaControl Create(string label) {
			return CreateControlCore(label);
		}

		protected virtual void ConfigureCore(T control) { }
	}
}
