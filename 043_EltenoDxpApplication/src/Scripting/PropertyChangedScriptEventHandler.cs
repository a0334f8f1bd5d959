/*
 * Runs an attached script whenever the Value of a referenced data property changes. The
 * constructor stores the data property as an undoable cross reference and wraps the script
 * definition in a ManagedScript. The deserialization constructor and GetObjectData read and write
 * the same two properties under the same property names. DeclareInternalEventHandlers registers a
 * handler on a trigger that watches the referenced property's Value. The handler does not run the
 * script at once: it queues one callback for when the current transaction completes, and that
 * callback restores the DocumentView that was current when the change was seen.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.DataProperties;



namespace Elteno.Dxp.Application.Scripting

{
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal sealed class PropertyChangedScriptEventHandler : DocumentNode
	{
		#region declarations

		/// <summary>
		/// Cross reference to the watched property; when it becomes null, the callback below does
		/// nothing.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ManagedDataProperty> dataPropertyReference;
		private readonly UndoableProperty<ManagedScript> scriptApplication;

		#endregion

		#region constructors

		public PropertyChangedScriptEventHandler(ManagedDataProperty dataProperty, ManagedScriptDefinition scriptDefinition)
		{
			CreateProperty(PropertyNames.DataPropertyReference, out dataPropertyReference, dataProperty);
			// The definition is wrapped in a new ManagedScript, so Script returns that wrapper,
			// not the definition passed in.
			CreateProperty(PropertyNames.ScriptReference, out scriptApplication, new ManagedScript {ManagedScriptReference = scriptDefinition});
		}

		// Required by persistence
		public PropertyChangedScriptEventHandler(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These property names must match the ones used in the main constructor and in
			// GetObjectData, or restored handlers lose their property or script.
			DeserializeProperty(info, context, PropertyNames.DataPropertyReference, out dataPropertyReference);
			DeserializeProperty(info, context, PropertyNames.ScriptReference, out scriptApplication);
		}

		#endregion

		#region properties

		public ManagedDataProperty DataProperty
		{
			get { return dataPropertyReference.Value; }
		}

		public ManagedScript Script
		{
			get { return scriptApplication.Value; }
		}

		#endregion

		#region protected methods

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			//the callback that first executes the script
			Executor callback = () =>
			{
				// Nothing runs if the property reference is null or the script has no definition.
				if (DataProperty == null)
				{
					return;
				}
				if (Script.ManagedScriptReference == null)
				{
					return;
				}

				// With the toggle on, only ScriptExecutionException is caught and shown as an
				// error notification, and only if the context provides a NotificationService.
				// Other exceptions, and every exception when the toggle is off, propagate to the
				// transaction-completing code.
				if (FeatureToggles.CatchErrorsInPropertyChangedScripts)
				{
					try
					{
						Script.Execute();
					}
					catch (ScriptExecutionException ex)
					{
						Context.GetService<NotificationService>()?.AddErrorNotification(ExceptionHelper.GetUserMessage(ex), ex);
					}
				}
				else
				{					
					Script.Execute();
				}
			};

			//the trigger which starts an execution of the callback
			Trigger trigger = Trigger.CreateMutablePropertyTrigger<ManagedDataProperty>(this, PropertyNames.DataPropertyReference, ManagedDataProperty.PropertyNames.Value);

			//whether the call back is added to the transaction callbacks or not (wanted to add only once per trigger)
			bool callbackAdded = false;

			// The flag is shared by this handler and the queued callback. Several changes within
			// one transaction therefore queue a single script run.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView,
				(DocumentNode node, PropertyName name) =>
					{
						if (callbackAdded)
						{
							return;
						}

						// The view is captured now because the completing callback runs later.
						// BeginUse makes it current again while the script executes.
						DocumentView documentView = DocumentView.Current;

						//add the trigger to the transaction callbacks
						AddTransactionCompletingCallback(() =>
							{
								// The flag is cleared before the script runs, so any later change
								// can queue a new run.
								callbackAdded = false;

								using (DocumentView.BeginUse(documentView))
								{
									callback();
								}
							});

						callbackAdded = true;
					}, trigger);
		}

		/// <summary>
		/// Writes the two properties that the deserialization constructor reads back.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dataPropertyReference);
			SerializeProperty(info, context, scriptApplication);
		}

		#endregion

		#region property names

		/// <summary>
		/// Property names that serve both as keys for the undoable properties and as the trigger's
		/// path into the referenced property.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }
			public static readonly PropertyName DataPropertyReference = CreatePropertyName("DataPropertyReference");
			public static readonly PropertyName ScriptReference = CreatePropertyName("ScriptReference");
		}
		#endregion
	}
}
