/*
 * Resolves a type by asking each chained SerializationBinder in the order it was added and
 * returning the first non-null result; Chain skips null binders, and null is returned when no
 * binder resolves the name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	[DoNotUseOutsideAssembly]
	internal class SerializationBinderChain : SerializationBinder
	{
		private List<SerializationBinder> chain = new List<SerializationBinder>();

		public void Chain(SerializationBinder binder)
		{
			if (binder != null)
			{
				chain.Add(binder);
			}
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach (SerializationBinder binder in chain)
			{
				Type type = binder.BindToType(assemblyName, typeName);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
