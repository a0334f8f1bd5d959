using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using log4net;

namespace Elteno.Dxp.Internal.Xml
{
	/// <summary>
	/// Reads typed values from the nodes an XPath expression selects in a document. A node that is
	/// missing or empty gives the default; a value that can't be read gives the default too and is
	/// logged as a warning under the reading class.
	/// </summary>
	internal sealed class XPathParser
	{
		private readonly XPathNavigator navigator;

		private readonly ILog log;

		/// <summary>
		/// Creates a parser of the document under <paramref name="navigator"/>.
		/// </summary>
		/// <param name="navigator">Where the expressions are evaluated.</param>
		/// <param name="callerType">The reading class, whose logger reports unreadable values.</param>
		internal XPathParser(XPathNavigator navigator, Type callerType)
		{
			this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
			this.log = LogManager.GetLogger(callerType ?? typeof(XPathParser));
		}

		/// <summary>
		/// Reads the trimmed text of the selected node.
		/// </summary>
		internal string ReadString(XPathExpression expression, string defaultValue)
		{
			return ReadText(expression) ?? defaultValue;
		}

		/// <summary>
		/// Reads a version such as "10.3.0".
		/// </summary>
		internal Version ReadVersion(XPathExpression expression, Version defaultValue)
		{
			return Read(expression, defaultValue, text => Version.Parse(text));
		}

		/// <summary>
		/// Reads a URI of the given kind.
		/// </summary>
		internal Uri ReadUri(XPathExpression expression, UriKind kind, Uri defaultValue)
		{
			return Read(expression, defaultValue, text => new Uri(text, kind));
		}

		/// <summary>
		/// Reads a boolean written as "true"/"false" (any case) or "1"/"0".
		/// </summary>
		internal bool ReadBool(XPathExpression expression, bool defaultValue)
		{
			return Read(expression, defaultValue, text => XmlConvert.ToBoolean(text.ToLowerInvariant()));
		}

		/// <summary>
		/// Reads an integer written in the invariant culture.
		/// </summary>
		internal int ReadInt(XPathExpression expression, int defaultValue)
		{
			return Read(expression, defaultValue, text => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads a long integer written in the invariant culture.
		/// </summary>
		internal long ReadLong(XPathExpression expression, long defaultValue)
		{
			return Read(expression, defaultValue, text => long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads a value of <typeparamref name="T"/> by its name (any case).
		/// </summary>
		internal T ReadEnum<T>(XPathExpression expression, T defaultValue) where T : struct
		{
			return Read(expression, defaultValue, text =>
			{
				if (!Enum.TryParse(text, true, out T value) || !Enum.IsDefined(typeof(T), value))
				{
					throw new FormatException("No " + typeof(T).Name + " value is named '" + text + "'.");
				}
				return value;
			});
		}

		private string ReadText(XPathExpression expression)
		{
			XPathNavigator node = this.navigator.SelectSingleNode(expression);
			if (node == null)
			{
				return null;
			}

			string text = node.Value.Trim();
			return text.Length == 0 ? null : text;
		}

		private T Read<T>(XPathExpression expression, T defaultValue, Func<string, T> parse)
		{
			string text = ReadText(expression);
			if (text == null)
			{
				return defaultValue;
			}

			try
			{
				return parse(text);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is UriFormatException)
			{
				this.log.Warn(string.Format(CultureInfo.InvariantCulture, "Could not read '{0}' at {1}; using {2}.", text, expression.Expression, defaultValue), e);
				return defaultValue;
			}
		}
	}
}
