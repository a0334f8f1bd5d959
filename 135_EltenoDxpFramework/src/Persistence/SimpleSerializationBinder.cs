/*
 * Resolves types by exact lookup of a trimmed "type, assembly" key registered through AddBinding.
 * It returns null for unknown names, so a SerializationBinderChain can move on to its next binder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
	[DoNotUseOutsideAssembly]
	internal class SimpleSerializationBinder : SerializationBinder
	{
		private Dictionary<string, Type> map = new Dictionary<string, Type>();

		private static string BuildNormalizedFullTypeName(string assemblyName, string typeName)
		{
			// Only outer whitespace is trimmed: (" MyAsm ", "Ns.Foo ") yields "Ns.Foo, MyAsm".
			// Case and any version text must still match exactly.
			return String.Concat(typeName.Trim(), ", ", assemblyName.Trim());
		}

		public void AddBinding(string assemblyName, string typeName, Type targetType)
		{
			Robustness.ValidateArgumentNotNull("assemblyName", assemblyName);
			Robustness.ValidateArgumentNotNull("typeName", typeName);
			Robustness.ValidateArgumentNotNull("targetType", targetType);

			string fullTypeName = BuildNormalizedFullTypeName(assemblyName, typeName);
			// Registering the same normalized name twice throws from Dictionary.Add.
			map.Add(fullTypeName, targetType);
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			string fullTypeName = BuildNormalizedFullTypeName(assemblyName, typeName);
			Type type = null;
			map.TryGetValue(fullTypeName, out type);
			return type;
		}
	}
}
