/*
 * Extension helpers for public methods: one builds a display label from a method's name and
 * display name, and one checks whether a method name is in a fixed set of preprocessor names.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations
{
	internal static class PublicMethodExtensions
	{
		public static string GetDisplayName(this IPublicMethod method)
		{
			return GetDisplayName(method.Name, method.DisplayName);
		}

		public static bool IsPreprocessorMethod(this IPublicMethod method)
		{
			return preprocessorMethods.Contains(method.Name);
		}

		private static HashSet<string> preprocessorMethods = new HashSet<string>() {
			"$esc", "$map", "$csearch"
		};

		public static string GetDisplayName(string methodName, string methodDisplayName)
		{
			if (string.IsNullOrEmpty(methodDisplayName))
			{
				return methodName;
			}
			// A display name equal to the name once spaces are removed, ignoring case, adds
			// nothing. For example, "Std Dev" for StdDev returns just StdDev.
			if (methodName.Equals(methodDisplayName.ReplaceOrdinal(" ", string.Empty), StringComparison.CurrentCultureIgnoreCase))
			{
				return methodName;
			}
			return Localization.Format("{0} ({1})", methodName, methodDisplayName);
		}
	}
}
