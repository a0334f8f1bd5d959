using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Gives access to script execution and management.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ManagedScriptDefinition : DocumentNode
	{
		private readonly UndoableProperty<ScriptDefinition> scriptDefinition;

		/// <summary>
		/// Constructs a ManagedScriptDefinition with an empty script definition and no arguments.
		/// </summary>
		/// <param name="scriptDefinition">The script definition</param>
		public ManagedScriptDefinition(ScriptDefinition scriptDefinition)
		{
            Robustness.ValidateArgumentNotNull(nameof(scriptDefinition), scriptDefinition);
            this.CreateProperty(PropertyNames.ScriptDefinition, out this.scriptDefinition, scriptDefinition);
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ManagedScriptDefinition(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// In persistence serialization the definition is neither written nor read, so a loaded
			// node starts with a null ScriptDefinition. Every member guards against that null.
			if (context.IsPersistenceSerialization())
			{
				this.CreateProperty(PropertyNames.ScriptDefinition, out this.scriptDefinition, null);
				return;
			}

            this.DeserializeProperty(info, context, PropertyNames.ScriptDefinition, out this.scriptDefinition);
		}

		/// <summary>
		/// Get or set the script definition reference.
		/// </summary>
		public ScriptDefinition ScriptDefinition
		{
			get
			{
				return this.scriptDefinition.Value;
			}
			set
			{
				this.scriptDefinition.Value = value;
			}
		}

		/// <summary>
		/// Returns the value indicating whether the script definition is Approved or Trusted.
		/// </summary>
		/// <returns>True if script definition is Approved or Trusted,otherwise, false.</returns>
		public bool IsApprovedOrTrusted()
		{
			// A null definition counts as not approved, so scripts whose definition has not been
			// restored are treated as untrusted.
			if (ScriptDefinition == null)
			{
				return false;
			}

			var scriptService = Context.GetService<ScriptService>();
			var libraryManager = Context.GetService<InternalLibraryManager>();
			return scriptService.IsApprovedOrTrusted(ScriptDefinition, libraryManager);
		}

		/// <summary>
		///  Returns the value indicating whether the script definition is Trusted in the Library.
		/// </summary>
		/// <returns>True if script definition is Trusted in the Library,otherwise, false.</returns>
		public bool IsTrustedInLibrary()
		{
			if (ScriptDefinition == null)
			{
				return false;
			}

			var scriptService = Context.GetService<ScriptService>();
			var libraryManager = Context.GetService<InternalLibraryManager>();
			return scriptService.IsTrustedInLibrary(ScriptDefinition, libraryManager);
		}

		/// <summary>
		/// Determines whether the script authored by the current user is approved.
		/// </summary>
		/// <returns></returns>
		public bool IsApprovedByCurrentUser()
		{
			if (this.ScriptDefinition == null)
			{
				return false;
			}

			var scriptService = this.Context.GetService<ScriptService>();
			return scriptService.IsApprovedByCurrentUser(ScriptDefinition);
		}

		/// <summary>
		/// Serializes the object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// This must stay symmetric with the deserializing constructor, which skips the
			// property under persistence serialization. If only one side changes, the stream no
			// longer matches.
			if (!context.IsPersistenceSerialization())
			{
				this.SerializeProperty(info, context, this.scriptDefinition);
			}
		}

		// Property Sets

		/// <summary>
		/// Property set for content properties.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name for the ScriptDefinition property
			/// </summary>
			public static readonly PropertyName ScriptDefinition = CreatePropertyName("ScriptDefinition");
		}
	}
}
