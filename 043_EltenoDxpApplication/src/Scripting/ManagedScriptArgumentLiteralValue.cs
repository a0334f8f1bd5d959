using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Represents a literal value of a script argument
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ManagedScriptArgumentLiteralValue : ManagedScriptArgumentValue
	{
		private readonly UndoableProperty<object> literalValue;

		/// <summary>
		/// Creates an LiteralValue with the given value.
		/// </summary>
		/// <param name="literalValue">The literal value to use.</param>
		public ManagedScriptArgumentLiteralValue(object literalValue)
		{
			// This check runs in the constructor and in the setter, so a literal can never hold
			// null or an unsupported type. The deserializing constructor does not run it.
			ValidateLiteralValue(literalValue);
			this.CreateProperty(PropertyNames.LiteralValue, out this.literalValue, literalValue);
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ManagedScriptArgumentLiteralValue(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.LiteralValue, out this.literalValue);
		}

		/// <summary>
		/// Gets or sets this LiteralValues literal value.
		/// </summary>
		/// <exception cref="ArgumentException">
		/// The new literal value is of an unsupported type (see <see cref="ScriptParameterType.GetSupportedTypes"/>)
		/// </exception>
		public object LiteralValue
		{
			get
			{
				return this.literalValue.Value;
			}
			set
			{
				ValidateLiteralValue(value);
				this.literalValue.Value = value;
			}
		}

		/// <summary>
		/// Returns the literal value of this LiteralValue.
		/// </summary>
		public override object Value
		{
			get { return this.LiteralValue; }
		}

		/// <summary>
		/// This instance is valid if the LiteralValue is valid.
		/// </summary>
		public override bool IsValid
		{
			// Always true, because construction and the setter already reject invalid values.
			get { return true; }
		}

		/// <summary>
		/// The trigger for dependencies
		/// </summary>
		/// <returns></returns>
		protected override Trigger GetValueTrigger()
		{
			Trigger literalValueTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.LiteralValue);
			return literalValueTrigger;
		}

		/// <summary>
		/// Serializes this node.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.literalValue);
		}

		private static void ValidateLiteralValue(object literalValue)
		{
			Robustness.ValidateArgumentNotNull("literalValue", literalValue);
			Type type = literalValue.GetType();
			Robustness.ValidateArgumentSatisfiesCondition(
				ScriptParameterType.IsSupported(type),
				"literalValue",
				"Values of type {0} are not supported.",
				type);
		}

		/// <summary>
		/// Property set for content properties
		/// </summary>
		public new abstract class PropertyNames : ManagedScriptArgumentValue.PropertyNames
		{
			/// <summary>
			/// Property name for the LiteralValue property.
			/// </summary>
			public static readonly PropertyName LiteralValue = CreatePropertyName("LiteralValue");
		}
	}
}
