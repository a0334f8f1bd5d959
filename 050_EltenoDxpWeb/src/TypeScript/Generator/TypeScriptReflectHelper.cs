/*
 * Finds which of the given open generic interface definitions a type is or implements, and builds
 * readable generic names; for example, Dictionary<string, List<int>> becomes
 * DictionaryOfStringAndListOfInt32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Web.TypeScript.Generator {
	internal static class TypeScriptReflectHelper {
		public static Type FindGenericInterface(this Type type, params Type[] candidates) {
			var candidateSet = candidates.ToHashSet();

			// The type itself is checked first, because GetInterfaces on an interface does not
			// include that interface.
			if (type.IsGenericType && type.IsInterface && candidateSet.Contains(type.GetGenericTypeDefinition())) {
				return type;
			}

			return type.GetInterfaces().FirstOrDefault(
				i => i.IsGenericType && candidateSet.Contains(i.GetGenericTypeDefinition())
			);
		}

		public static string EnglishifyGenerics(this Type t) {
			if (t.IsGenericType) {
				var baseName = Regex.Replace(t.Name, "`\\d+$", "");
				var genericName = string.Join("And", t.GetGenericArguments().Select(EnglishifyGenerics));
				return baseName + "Of" + genericName;
			} else {
				return t.Name;
			}
		}
	}
}
