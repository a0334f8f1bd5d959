using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Base class for script values.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class ManagedScriptArgumentValue : DocumentNode
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		public abstract object Value { get; }

		/// <summary>
		/// Gets if the value is valid or not.
		/// </summary>
		public abstract bool IsValid { get; }

		/// <summary>
		/// The trigger for dependencies
		/// </summary>
		/// <returns></returns>
		protected abstract Trigger GetValueTrigger();

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public ManagedScriptArgumentValue()
			: base()
		{
			// Both constructors set up the relay, so instances created directly and instances
			// loaded from a file both raise Value changes.
			this.InitEventRelays();
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public ManagedScriptArgumentValue(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.InitEventRelays();
		}

		/// <summary>
		/// Serializes the object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		// Dependencies
		static readonly StatelessDependencyDeclarer ValueTrigger = new StatelessDependencyDeclarer(ValueTrigger_);
		static Trigger ValueTrigger_(DocumentNode node)
		{
			// Each subclass declares what its Value depends on through GetValueTrigger. The
			// declarer is static and has no state, and is shared by all instances.
			return (node as ManagedScriptArgumentValue).GetValueTrigger();
		}

		private void InitEventRelays()
		{
			this.CreateEventRelay(PropertyNames.Value, ValueTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		/// <summary>
		/// Property set for content properties
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name for the Value property.
			/// </summary>
			public static readonly PropertyName Value = CreatePropertyName("Value");
		}
	}
}
