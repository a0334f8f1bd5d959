/*
 * Keeps the registered control factories, at most one per type identifier, and looks them up by
 * that identifier.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	internal sealed class HtmlTextAreaControlRegistry : ExtensionRegistry {
		private readonly List<HtmlTextAreaControlFactory> factories = new List<HtmlTextAreaControlFactory>();

		/// <summary>
		/// A factory whose TypeId equals an already registered one causes an exception and leaves
		/// the list unchanged.
		/// </summary>
		public void Register(HtmlTextAreaControlFactory factory) {
			this.ValidateModificationAllowed();

			foreach (var existingFactory in this.factories) {
				if (existingFactory.TypeId == factory.TypeId) {
					throw ExceptionHelper.Argument(@"""{0}"" has already been registered.", existingFactory.TypeId);
				}
			}

			this.factories.Add(factory);
		}

		/// <summary>
		/// Returns null when no registered factory has an equal TypeId.
		/// </summary>
		public HtmlTextAreaControlFactory FindFactory(TypeIdentifier typeIdentifier) {
			this.ValidateReadingAllowed();

			foreach (var factory in this.factories) {
				if (factory.TypeId == typeIdentifier) {
					return factory;
				}
			}

			return null;
		}

		/// <summary>
		/// Because this is an iterator, the read check runs when enumeration starts, not when the
		/// method is called.
		/// </summary>
		public IEnumerable<HtmlTextAreaControlFactory> GetRegisteredFactories() {
			this.ValidateReadingAllowed();

			foreach (var factory in this.factories) {
				yield return factory;
			}
		}
	}
}
