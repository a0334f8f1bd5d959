/*
 * Builds property monitors, each pairing a trigger with a function that computes the current
 * value. One factory looks up a mutable property on a node and monitors it through a property
 * trigger made on demand; the other wraps a caller-supplied trigger and computer as given. Values
 * are recomputed on every read and never cached.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Static class providing methods for creating PropertyMonitors. Exists in
	/// DocumentModel namespace because PropertyMonitor instances are derived
	/// from the DocumentModel's Trigger class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class PropertyMonitor {

		public static IPropertyMonitor<T> CreatePropertyMonitor<T>(DocumentNode node, PropertyName propertyName) {
			Robustness.ValidateArgumentNotNull("node", node);

			Robustness.ValidateArgumentNotNull("propertyName", propertyName);

			// The looked-up property is captured by the closure, so each later read of
			// PropertyValue calls its GetValue.
			IMutableProperty<T> property = node.DocumentNodeInternals.GetMutableProperty<T>(propertyName);
			if(property == null) {
				throw new ArgumentException(Localization.Format("The property '{0}' could not be found on the node of type '{1}'.", propertyName.Internals.Name, node.GetType().Name), "propertyName");
			}

			return new Monitor2<T>(node, propertyName, () => property.GetValue());
		}

		public static IPropertyMonitor<T> CreatePropertyMonitor<T>(Trigger trigger, PropertyComputer<T> propertyComputer) {
			Robustness.ValidateArgumentNotNull("trigger", trigger);

			Robustness.ValidateArgumentNotNull("propertyComputer", propertyComputer);

			return new Monitor<T>(trigger, propertyComputer);
		}

		#region Monitor<T>

		/// <summary>
		/// Holds a fixed trigger supplied by the caller; both arguments are checked again here even
		/// though the factory already checked them.
		/// </summary>
		private class Monitor<T> : IPropertyMonitor<T> {

			private Trigger trigger;
			private PropertyComputer<T> propertyComputer;

			#region Methods

			internal Monitor(Trigger trigger, PropertyComputer<T> propertyComputer) {
				Robustness.ValidateArgumentNotNull("trigger", trigger);
				Robustness.ValidateArgumentNotNull("propertyComputer", propertyComputer);

				this.trigger = trigger;
				this.propertyComputer = propertyComputer;
			}
			#endregion


			#region IPropertyRuntime Members

			public Trigger PropertyTrigger {
				get { return this.trigger; }
			}

			public T PropertyValue {
				get { return this.propertyComputer(); }
			}

			#endregion

		}

		#endregion

		#region Monitor2<T>

		/// <summary>
		/// Monitors one named property of a node and derives its trigger from the node and name
		/// rather than storing one.
		/// </summary>
		private class Monitor2<T> : IPropertyMonitor<T> {

			#region Fields

			private DocumentNode node;
			private PropertyName propertyName;
			private PropertyComputer<T> propertyComputer;

			#endregion

			#region Methods

			internal Monitor2(DocumentNode node, PropertyName propertyName, PropertyComputer<T> propertyComputer) {
				Robustness.ValidateArgumentNotNull("node", node);

				Robustness.ValidateArgumentNotNull("propertyName", propertyName);

				Robustness.ValidateArgumentNotNull("propertyComputer", propertyComputer);


				this.node = node;
				this.propertyName = propertyName;
				this.propertyComputer = propertyComputer;
			}
			#endregion


			#region IPropertyRuntime Members

			public Trigger PropertyTrigger {
				get {
					// A new property trigger is created on each read, and only while the node is
					// still attached; after detaching, reading the trigger throws while
					// PropertyValue still calls the computer.
					if(!node.IsAttached) {
						throw ExceptionHelper.InvalidOperation("The ambient property's owner node is no longer attached.");
					}
					return Trigger.CreatePropertyTrigger(node, propertyName);
				}
			}

			public T PropertyValue {
				get { return propertyComputer(); }
			}

			#endregion

		}

		#endregion
	}
}
