using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Gives access to script execution and management.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ManagedScript : DocumentNode
	{
		/// <summary>
		/// This is a cross reference, not ownership. The definition lives in the ScriptManager, and
		/// if it is removed the reference reads as null, which HasErrors reports.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ManagedScriptDefinition> scriptReference;
		private readonly UndoableDictionary<string, ManagedScriptArgumentValue> scriptArguments;

		/// <summary>
		/// Constructs a ManagedScript with an empty script reference and no arguments.
		/// </summary>
		public ManagedScript()
		{
			this.CreateProperty(PropertyNames.ScriptReference, out this.scriptReference, null);
			this.CreateProperty(PropertyNames.ScriptArguments, out this.scriptArguments);
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ManagedScript(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.ScriptReference, out this.scriptReference);
			this.DeserializeProperty(info, context, PropertyNames.ScriptArguments, out this.scriptArguments);
		}

		/// <summary>
		/// Get or set the script reference.
		/// </summary>
		public ManagedScriptDefinition ManagedScriptReference
		{
			get { return this.scriptReference.Value; }
			set { this.scriptReference.Value = value; }
		}

		/// <summary>
		/// Get the collection of script arguments.
		/// </summary>
		public IDictionary<string, ManagedScriptArgumentValue> GetArguments()
		{
			return this.scriptArguments;
		}

		/// <summary>
		/// Check if the script has an argument <paramref name="name"/>.
		/// </summary>
		public bool HasArgument(string name)
		{
			return this.scriptArguments.ContainsKey(name);
		}

		/// <summary>
		/// Add an argument <paramref name="value"/> by the name of <paramref name="name"/>.
		/// </summary>
		public void AddArgument(string name, ManagedScriptArgumentValue value)
		{
			this.scriptArguments.Add(name, value);
		}

		/// <summary>
		/// Execute the script with the stored arguments.
		/// </summary>
		public void Execute()
		{
			this.Execute(null);
		}

		/// <summary>
		/// Executes the script with the stored arguments, with environment context
		/// <paramref name="environment"/>.
		/// </summary>
		public void Execute(Dictionary<string, object> environment)
		{
			// A null reference means the definition was removed, so running would have no script
			// to execute.
			if (this.ManagedScriptReference == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to execute a script with broken script reference.");
			}
			// Environment entries are copied first, and then the script arguments are written over
			// them by indexer. An argument with the same name as an environment entry replaces it
			// instead of throwing.
			var variables = new Dictionary<string, object>();
			if (environment != null)
			{
				foreach (var kv in environment)
				{
					variables.Add(kv.Key, kv.Value);
				}
			}

			foreach (var kv in this.scriptArguments)
			{
				variables[kv.Key] = kv.Value.Value;
			}
			var document = this.Context.GetService<Document>();
			document.ScriptManager.ExecuteScript(this.ManagedScriptReference.ScriptDefinition, variables);
		}

		/// <summary>
		/// The trigger for dependencies
		/// </summary>
		/// <returns></returns>
		public Trigger GetTrigger()
		{
			// Dependents are refreshed when the referenced definition changes or when any argument
			// value in the subtree changes.
			Trigger scriptReferenceTrigger = Trigger.CreateMutablePropertyTrigger<ManagedScriptDefinition>(this, PropertyNames.ScriptReference, ManagedScriptDefinition.PropertyNames.ScriptDefinition);

			Trigger scriptArgumentValueTrigger =
					Trigger.CreateSubTreeTrigger(this, typeof(ManagedScriptArgumentValue), ManagedScriptArgumentValue.PropertyNames.Value);

			return
                Trigger.CreateCompositeTrigger(scriptReferenceTrigger, scriptArgumentValueTrigger);
		}

		/// <summary>
		/// Checks if the script has errors. <paramref name="localizedErrorMessage"/> is set to the
		/// localized error message.
		/// <returns>Whether the script has errors or not.</returns>
		/// </summary>
		public bool HasErrors(out string localizedErrorMessage)
		{
			ManagedScriptDefinition scriptReference = this.ManagedScriptReference;
			if (scriptReference == null)
			{
				localizedErrorMessage = Resources.TheScriptHasBeenRemoved;
				return true;
			}

			var scriptService = this.Context.GetService<ScriptService>();
			var language = scriptReference.ScriptDefinition.Language;
			// JavaScript is not checked against the ScriptService, because it is run by the HTML
			// text area rather than by a script engine.
			if (!language.Equals(ScriptLanguage.JavaScript) && !scriptService.CanExecute(language))
			{
				localizedErrorMessage = Localization.Format(Resources.ScriptSupportIsNotinstalled, language.GetDisplayString());
				return true;
			}

			foreach (ScriptParameter scriptParameter in scriptReference.ScriptDefinition.Parameters)
			{
				ManagedScriptArgumentValue argument;
				// If the parameter is missing, TryGetValue leaves argument null, so a missing
				// argument and an invalid one give the same error. Extra arguments with no
				// matching parameter are not checked.
				this.scriptArguments.TryGetValue(scriptParameter.Name, out argument);
				if (argument == null || !argument.IsValid)
				{
					localizedErrorMessage = Resources.TheScriptRequiresMoreArgumentsThanSupplied;
					return true;
				}
			}

			localizedErrorMessage = null;
			return false;
		}

		/// <summary>
		/// Serializes the object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.scriptReference);
			this.SerializeProperty(info, context, this.scriptArguments);
		}

		// Property Sets

		/// <summary>
		/// Property set for content properties.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name for the ScriptReference property
			/// </summary>
			public static readonly PropertyName ScriptReference = CreatePropertyName("ScriptReference");

			/// <summary>
			/// Property name for the ScriptArguments property.
			/// </summary>
			public static readonly PropertyName ScriptArguments = CreatePropertyName("ScriptArguments");
		}
	}
}
