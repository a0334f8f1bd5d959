/*
 * Base type for style expressions. Subclasses evaluate to an untyped object against an
 * environment. The typed overload then converts numeric results with Convert for int, long, float
 * and double, and casts any other type directly. If evaluation fails, it yields default(T) and
 * false.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Framework.Styles
{
  [ImmutableObject(true)]
  internal abstract class StyleExpression
  {
    public abstract bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value);

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "False alarm")]
    public bool TryGetValue<T>(StyleExpressionEnvironment environment, out T value)
    {
      object val;
      if (TryGetValue<T>(environment, out val)) {
        var targetType = typeof(T);
        if (targetType == typeof(int)) {
          value = (T)(object)Convert.ToInt32(val);
        } else if (targetType == typeof(long)) {
          value = (T)(object)Convert.ToInt64(val);
        } else if (targetType == typeof(float)) {
          value = (T)(object)Convert.ToSingle(val);
        } else if (targetType == typeof(double)) {
          value = (T)(object)Convert.ToDouble(val);
        } else {
          // A plain cast, so a boxed value of another type throws InvalidCastException instead of
          // being converted.
          value = (T)val;
        }
        return true;
      }
      value = default(T);
      return false;
    }
  }
}
