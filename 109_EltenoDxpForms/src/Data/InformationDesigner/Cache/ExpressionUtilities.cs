using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal static class ExpressionUtilities
	{
		public const string ServerColumnAliasPrefix = "%";

		//the expression uses %n for the n:th input column; these need to be replaced by actual input column names
		public static string ConvertToNamedExpression(string expression, IList<string> names)
		{
			for (int i = 0; i < names.Count; i++)
			{
				// Each %n must be at the start of the text or follow a non-word character, and must
				// not be followed by another digit, so the pattern for %1 does not match the start
				// of "%10".
				expression = Regex.Replace(expression, @"(\W|^)" + ServerColumnAliasPrefix + (i + 1) + @"(?!\d)", @"$1" + names[i]);
			}
			return expression;
		}

		public static bool ValidateExpression(string expression, int numberOfColumns, bool validateColumnsUsedInExpression, out string error)
		{
			// An expression that is only whitespace is an error only when there are input columns;
			// with zero columns an empty expression passes.
			if (string.IsNullOrEmpty(expression.Trim()) && numberOfColumns > 0)
			{
				error = Resources.SourceColumnExpressionControl_EmptyValueError;
				return false;
			}

			if (validateColumnsUsedInExpression)
			{
				for (int i = 1; i <= numberOfColumns; i++)
				{
					string alias = ServerColumnAliasPrefix + i;

					// An alias followed by another digit is a higher alias, so "%10" is no use of %1.
					if (!Regex.IsMatch(expression, alias + @"(?!\d)"))
					{
						error = Localization.Format(Resources.InformationServicesNotAllColumnsInExpression, alias);
						return false;
					}
				}
			}

			error = string.Empty;
			return true;
		}
	}
}
