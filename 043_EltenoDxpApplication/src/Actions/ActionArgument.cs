using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Base class for values that can be used as arguments to external actions.
	/// </summary>
	abstract class ActionArgument
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="hasValue">True if the value is set.</param>
		protected ActionArgument(string name, bool hasValue)
		{
			// Name must never be null, because ActionArguments looks arguments up by comparing
			// Name.
			Robustness.ValidateArgumentNotNull(nameof(name), name);
			Name = name;
			// HasValue is fixed at construction and is separate from whether the value itself is
			// null.
			HasValue = hasValue;
		}

		/// <summary>
		/// The name of the parameter.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// True if the argument was set.
		/// </summary>
		public bool HasValue { get; }

		/// <summary>
		/// Always return a string value. Mainly to make some fallback logic easier.
		/// </summary>
		/// <returns>A string representation of the value.</returns>
		public abstract string StringValue { get; }

		/// <summary>
		/// Creates a UiDto argument object.
		/// </summary>
		/// <returns>An argument dto object.</returns>
		public abstract Argument ToUiDto();

		/// <summary>
		/// Adds the data to a json bundle.
		/// </summary>
		/// <param name="bundle"></param>
		public abstract void AddToBundle(JsonBundle bundle);
	}
}
