using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Simple single value argument.
	/// </summary>
	internal sealed class ActionValueArgument : ActionArgument
	{
		/// <summary>
		/// The value in native form.
		/// </summary>
		public object Value { get; }

		/// <summary>
		/// Always return a string representation of the value.
		/// </summary>
		/// <returns></returns>
		public override string StringValue
		{
			get { return ToStringValue(Value); }
		}

		/// <summary>
		/// Always returns a string presentation of the parameter value.
		/// </summary>
		/// <param name="val"></param>
		public static string ToStringValue(object val)
		{
			// Strings pass through unquoted, while everything else is JSON serialized, so a number
			// 5 gives "5" and the string "a" gives a, not "\"a\"".
			if (val is string valAsString)
			{
				return valAsString;
			}
			return JsonSerializer.Serialize(val);
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="name">Name of the argument.</param>
		/// <param name="value">The value.</param>
		/// <param name="hasValue">True if its set.</param>
		public ActionValueArgument(string name, object value, bool hasValue = true)
			: base(name, hasValue)
		{
			Value = value;
		}

		/// <summary>
		/// Creates a dto object that is suitable to send to the client.
		/// </summary>
		/// <returns></returns>
		public override Argument ToUiDto()
		{
			// An unset argument is sent as EmptyValue, even when Value is not null.
			return new Argument(Name, HasValue ? ArgumentValueType.SimpleValue : ArgumentValueType.EmptyValue, Value?.ToString());
		}

		/// <summary>
		/// AddToBundle
		/// </summary>
		/// <param name="bundle"></param>
		public override void AddToBundle(JsonBundle bundle)
		{
			// The native value goes into the bundle, not StringValue.
			bundle.Add(Name, Value);
		}
	}
}
