/*
 * Describes a style property by name, default value, inheritance flag and CSS unit, resolves its
 * value for a styled element from a StyleSheet, and writes it as a CSS declaration. Each instance
 * receives a process-wide integer id at construction and is registered in a static dictionary for
 * lookup by id. To resolve a value, the generic subclass checks an element override, then the
 * sheet's style expression, then the parent when the property is inherited, and finally falls back
 * to the default. The base class formats whatever object results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Class representing a name of a styled property. Used when looking up a styled
	/// property value.
	/// </summary>
	internal abstract class StyledPropertyName : PropertyName
	{
		private readonly int id;
		private readonly bool inherited;
		private readonly string unit;
		private static readonly ConcurrentDictionary<int, StyledPropertyName> instances =
			new ConcurrentDictionary<int, StyledPropertyName>();

		private static readonly ILog logger =
			LogManager.GetLogger(typeof(StyledPropertyName));

		protected StyledPropertyName(string name, bool inherited, string unit)
			: base(name)
		{
			this.inherited = inherited;
			this.unit = unit;
			// The shared counter is incremented atomically, so the first instance gets 1 and
			// concurrent constructions never receive the same id.
			this.id = Interlocked.Increment(ref nextId);
			instances[id] = this;
		}

		public bool Inherited
		{
			get
			{
				return inherited;
			}
		}


		public int Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for an id that no instance received.
		/// </summary>
		public static StyledPropertyName GetInstance(int id)
		{
			return instances[id];
		}

		public void AppendHtmlStyle(Action<string, string> appendDeclaration, StyleSheet styleSheet,
			IStyledElement styledElement)
		{
			object value = GetValueAsObject(styleSheet, styledElement);
			AppendHtmlStyle(appendDeclaration, value);
		}

		/// <summary>
		/// Unlike the style-sheet overload, this one consults no parent or default: a missing or
		/// unevaluable expression writes nothing and only logs a warning.
		/// </summary>
		public void AppendHtmlStyle(Action<string, string> appendDeclaration, StyleExpressionEnvironment environment)
		{
			if (TryGetValueAsObject(environment, out object value))
			{
				AppendHtmlStyle(appendDeclaration, value);
			}
			else
			{
				string warningMessage = "The property \"" + Internals.Name + "\" does not have a valid value.";
				if (logger.IsWarnEnabled) logger.Warn(warningMessage);
			}
		}

		public void AppendHtmlStyleDefaultValue(Action<string, string> appendDeclaration)
		{
			AppendHtmlStyle(appendDeclaration, DefaultValueAsObject);
		}

		/// <summary>
		/// A null value writes no declaration. The unit is appended only in the final branch: a
		/// float 1.5 with unit "em" gives "1.5em", while colors, images, paints and strings never
		/// get a unit.
		/// </summary>
		public void AppendHtmlStyle(Action<string, string> appendDeclaration, object value)
		{
			if (value == null)
				return;
			var builder = new System.Text.StringBuilder();
			if (value is ColorInfo info)
			{
				builder.Append(info.ToCssColor());
			}
			else if (value is BackgroundImage backgroundImage)
			{
				builder.Append(backgroundImage.ToHtmlCss());
			}
			else if (value is BackgroundRepeat backgroundRepeat)
			{
				builder.Append(backgroundRepeat.ToHtmlCss());
			}
			else if (value is BackgroundSize backgroundSize)
			{
				builder.Append(backgroundSize.ToHtmlCss());
			}
			else if (value is LineHeight lineHeight)
			{
				builder.Append(lineHeight.ToHtmlCss());
			}
			else if (value is BorderRadius borderRadius)
			{
				builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}px", borderRadius.X);
				// Equal radii collapse to a single value: X=4, Y=4 gives "4px", and X=4, Y=8 gives
				// "4px 8px".
				if (borderRadius.X != borderRadius.Y)
				{
					builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0}px", borderRadius.Y);
				}
			}
			else if (value is BoxShadow boxShadow)
			{
				builder.Append(boxShadow.ToHtmlCss());
			}
			else if (value is string)
			{
				builder.Append('"');
				builder.Append(value);
				builder.Append('"');
				// Strings are quoted, and font-family also gets a generic fallback, so Arial
				// becomes "Arial",sans-serif.
				if ("font-family".EqualsOrdinal(Internals.Name))
				{
					builder.Append(",sans-serif");
				}
			}
			else if (value is Paint)
			{
				Paint paint = (Paint)value;
				builder.Append(paint.ToHtmlCss());
			}
			else
			{
				if (value is float)
				{
					var floatString = ((float)value).ToString(Localization.InvariantCulture);
					builder.Append(floatString);
				}
				else if (value is int)
				{
					string str = ((int)value).ToString(Localization.InvariantCulture);
					builder.Append(str);
				}
				else
				{
					builder.Append(value);
				}

				if (!string.IsNullOrEmpty(unit))
				{
					builder.Append(unit);
				}
			}

			appendDeclaration(Internals.Name, builder.ToString());
		}

		public abstract object DefaultValueAsObject { get; }

		public abstract object GetValueAsObject(StyleSheet styleSheet, IStyledElement styledElement);

		public abstract System.Type GetValueType();

		public abstract bool TryGetValueAsObject(StyleExpressionEnvironment environment, out object value);

		private static int nextId;
	}

	/// <summary>
	/// Class representing a name of a styled property. Used
	/// when looking up a styled property value.
	/// </summary>
	/// <typeparam name="T">The type of the styled property.</typeparam>
	internal class StyledPropertyName<T> : StyledPropertyName
	{
		private readonly T defaultValue;

		public StyledPropertyName(string name, T defaultValue, bool inherited, string unit)
			: base(name, inherited, unit)
		{
			this.defaultValue = defaultValue;
		}

		public T DefaultValue
		{
			get { return this.defaultValue; }
		}

		public override object DefaultValueAsObject
		{
			get { return DefaultValue; }
		}

		/// <summary>
		/// The cache is keyed by property name, so one dictionary can serve many properties. A
		/// computed value, including the default, is stored and returned unchanged on later
		/// lookups.
		/// </summary>
		public T GetCachedValue(StyleSheet styleSheet, IStyledElement styledElement,
			IDictionary<string, object> propertyCache)
		{
			object result;
			if (propertyCache != null && propertyCache.TryGetValue(Internals.Name, out result))
			{
				return (T)result;
			}

			T value = GetValue(styleSheet, styledElement);
			if (propertyCache != null)
			{
				propertyCache[Internals.Name] = value;
			}

			return value;
		}

		public T GetValue(StyleSheet styleSheet, IStyledElement styledElement)
		{
			// Without a style sheet, the default wins even over an element override.
			if (styleSheet == null)
				return DefaultValue;

			if (styledElement is IStyledPropertyOverride propertyOverride && propertyOverride.TryGetValue(this, out T overrideValue))
			{
				return overrideValue;
			}

			StyleExpressionEnvironment environment = StyleExpressionEnvironment.Create(styleSheet, styledElement);
			if (environment.TryGetExpression(Internals.Name, out StyleExpression expression)
			    && expression.TryGetValue<T>(environment, out T t))
			{
				return t;
			}

			// Only inherited properties recurse to ancestors. The walk stops at the first ancestor
			// that yields a value, or at the root, where the default is returned.
			var parent = styledElement.Parent;
			if (Inherited && parent != null)
			{
				return GetValue(styleSheet, parent);
			}

			return DefaultValue;
		}

		public override object GetValueAsObject(StyleSheet styleSheet, IStyledElement styledElement)
		{
			return GetValue(styleSheet, styledElement);
		}

		public override System.Type GetValueType()
		{
			return typeof(T);
		}

		public override bool TryGetValueAsObject(StyleExpressionEnvironment environment, out object value)
		{
			if (TryGetValue(environment, out T result))
			{
				value = result;
				return true;
			}

			value = null;
			return false;
		}

		private bool TryGetValue(StyleExpressionEnvironment environment, out T result)
		{
			if (environment.TryGetExpression(Internals.Name, out StyleExpression expression))
			{
				return expression.TryGetValue(environment, out result);
			}

			result = default(T);
			return false;
		}
	}
}
