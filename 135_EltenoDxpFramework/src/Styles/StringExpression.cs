/*
 * A quoted string literal that is stored after quote trimming and HTML sanitizing, and that
 * evaluates only as string.
 */
using Elteno.Dxp.Framework.Html;
using System;
using System.ComponentModel;
using log4net;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal sealed class StringExpression : StyleExpression
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(StringExpression));

        readonly string stringLiteral;

        public StringExpression(string stringLiteral)
        {
            // Trim removes every leading and trailing double quote, not just one pair.
            var raw = stringLiteral.Trim('"');
            var sanitationResult = HtmlSanitizer.SanitizeHtml(raw, null);
            var sanitized = sanitationResult.SanitizedHtml;
            // When the sanitizer reports messages, the raw and sanitized text are logged as a
            // warning; the sanitized text is what gets stored.
            if (sanitationResult.HasMessages)
            {
                Logger.WarnFormat("Offending HTML detected: '{0}' Using sanitized value: '{1}'", raw, sanitized);
            }
            this.stringLiteral = sanitized;
        }

        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            if (typeof(T) == typeof(string))
            {
                value = stringLiteral;
                return true;
            }

            value = null;
            return false;
        }
    }
}
