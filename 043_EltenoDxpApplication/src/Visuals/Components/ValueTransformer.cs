/*
 * Maps axis transform settings to value transformers: the factory returns null when no transform
 * is wanted, or a base-10 logarithm transformer that converts single values both ways and can also
 * add the same log step to a cursor expression.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using System;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Defines a value transformer to apply a Log10 transform to its input values.
	/// </summary>
	internal sealed class ValueLog10Transformer : IValueTransformer
	{
		public bool TryTransform(double value, out double transformedValue)
		{
			// Zero and negative values have no logarithm, so they are rejected with
			// transformedValue set to 0.
			if (value > 0)
			{
				transformedValue = Math.Log10(value);
				return !double.IsInfinity(value);
			}

			transformedValue = 0;
			return false;
		}

		public bool TryInverseTransform(double transformedValue, out double value)
		{
			// Powers beyond the double range, for example transformedValue 400, become infinity
			// and are reported as a failed conversion.
			value = Math.Pow(10, transformedValue);
			return !double.IsInfinity(value);
		}

		public ExpressionCursorBuilder<double> Transform(ExpressionCursorBuilder<double> input)
		{
			return ExpressionCursorBuilder.Log10(input);
		}
	}

	internal static class ValueTransformerFactory
	{
		public static IValueTransformer CreateTransformer(AxisTransformType transformType)
		{
			switch (transformType)
			{
				case AxisTransformType.None:
					return null;

				case AxisTransformType.Log10:
					return new ValueLog10Transformer();
			}

			throw ExceptionHelper.Argument("Unsupported enum value");
		}
	}
}
