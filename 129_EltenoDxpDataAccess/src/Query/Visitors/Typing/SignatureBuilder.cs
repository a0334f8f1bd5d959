/*
 * Fluent helper that turns short type descriptions into FunctionType signatures and registers them
 * under one function or operator name in a Signatures container. The flag given at construction
 * decides, for every signature this builder registers, whether it goes to RegisterOperator or
 * RegisterFunction. Every public method returns the same builder, so calls can be chained, and
 * each registration appends. Registering the same shape twice therefore adds a duplicate
 * candidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DataAccessApi]
	public sealed class SignatureBuilder
	{
		private readonly Signatures signatures;
		private readonly string name;
		private readonly bool operatorSignature;

		internal SignatureBuilder(Signatures container, string name, bool operatorSignature)
		{
			this.signatures = container;
			this.name = name;
			this.operatorSignature = operatorSignature;
		}

		/// <summary>
		/// Same type for both parameters and the result: passing int registers (int, int) -&gt;
		/// int.
		/// </summary>
		public SignatureBuilder BinaryFunction(ExternalTypeInfo type)
		{
			Register(new FunctionType(new List<ExternalTypeInfo>{type, type}, type));
			return this;
		}

		public SignatureBuilder BinaryFunctions(IEnumerable<ExternalTypeInfo> types)
		{
			foreach (ExternalTypeInfo type in types)
			{
				BinaryFunction(type);
			}
			return this;
		}

		public SignatureBuilder BinaryFunctions(params ExternalTypeInfo[] types)
		{
			return BinaryFunctions((IEnumerable<ExternalTypeInfo>)types);
		}

		/// <summary>
		/// Both parameters share argumentType, while the result may differ, as for comparisons:
		/// (int, int) -&gt; bool.
		/// </summary>
		public SignatureBuilder BinaryOverload(ExternalTypeInfo resultType, ExternalTypeInfo argumentType)
		{
			Register(new FunctionType(new List<ExternalTypeInfo> {argumentType, argumentType}, resultType));
			return this;
		}

		public SignatureBuilder BinaryOverload(ExternalTypeInfo resultType, ExternalTypeInfo argumentType1, ExternalTypeInfo argumentType2)
		{
			Register(new FunctionType(new List<ExternalTypeInfo> {argumentType1, argumentType2}, resultType));
			return this;
		}

		public SignatureBuilder BinaryOverloads(ExternalTypeInfo resultType, IEnumerable<ExternalTypeInfo> argumentTypes)
		{
			foreach (ExternalTypeInfo type in argumentTypes)
			{
				BinaryOverload(resultType, type);
			}
			return this;
		}

		public SignatureBuilder BinaryOverloads(ExternalTypeInfo resultType, params ExternalTypeInfo[] argumentTypes)
		{
			return BinaryOverloads(resultType, (IEnumerable<ExternalTypeInfo>)argumentTypes);
		}

		/// <summary>
		/// Registers the cross product of both lists. Two left types and three right types give six
		/// signatures. The second list is materialized once so that a lazy sequence is not
		/// re-enumerated for every left type.
		/// </summary>
		public SignatureBuilder BinaryOverloads(ExternalTypeInfo resultType, IEnumerable<ExternalTypeInfo> argumentTypes1, IEnumerable<ExternalTypeInfo> argumentTypes2)
		{
			var list = argumentTypes2.ToList();
			foreach (ExternalTypeInfo type1 in argumentTypes1)
			{
				foreach (ExternalTypeInfo type2 in list)
				{
					BinaryOverload(resultType, type1, type2);
				}
			}

			return this;
		}

		public SignatureBuilder BinaryOverloads(ExternalTypeInfo resultType, ExternalTypeInfo argumentType1, IEnumerable<ExternalTypeInfo> argumentTypes2)
		{
			foreach (ExternalTypeInfo type2 in argumentTypes2)
			{
				BinaryOverload(resultType, argumentType1, type2);
			}

			return this;
		}

		public SignatureBuilder UnaryFunction(ExternalTypeInfo type)
		{
			Register(new FunctionType(new List<ExternalTypeInfo>{type}, type));
			return this;
		}

		public SignatureBuilder UnaryFunctions(IEnumerable<ExternalTypeInfo> types)
		{
			foreach (ExternalTypeInfo type in types)
			{
				UnaryFunction(type);
			}
			return this;
		}

		public SignatureBuilder UnaryFunctions(params ExternalTypeInfo[] types)
		{
			return UnaryFunctions((IEnumerable<ExternalTypeInfo>)types);
		}

		public SignatureBuilder UnaryOverload(ExternalTypeInfo resultType, ExternalTypeInfo argumentType)
		{
			Register(new FunctionType(new List<ExternalTypeInfo> {argumentType}, resultType));
			return this;
		}

		public SignatureBuilder UnaryOverloads(ExternalTypeInfo resultType, IEnumerable<ExternalTypeInfo> argumentTypes)
		{
			foreach (ExternalTypeInfo type in argumentTypes)
			{
				UnaryOverload(resultType, type);
			}
			return this;
		}

		public SignatureBuilder UnaryOverloads(ExternalTypeInfo resultType, params ExternalTypeInfo[] argumentTypes)
		{
			return UnaryOverloads(resultType, (IEnumerable<ExternalTypeInfo>)argumentTypes);
		}

		/// <summary>
		/// The params array is copied into a new list, so later changes to the array do not affect
		/// the registered signature.
		/// </summary>
		public SignatureBuilder Overload(ExternalTypeInfo resultType, params ExternalTypeInfo[] argumentTypes)
		{
			Register(new FunctionType(new List<ExternalTypeInfo>(argumentTypes), resultType));
			return this;
		}

		public SignatureBuilder Type(ExternalTypeInfo resultType, IEnumerable<ExternalTypeInfo> argumentTypes)
		{
			Register(new FunctionType(new List<ExternalTypeInfo>(argumentTypes), resultType));
			return this;
		}

		/// <summary>
		/// Routes the signature to the operator or function table of the container, as chosen at
		/// construction.
		/// </summary>
		private void Register(FunctionType signature)
		{
			if (operatorSignature)
				signatures.RegisterOperator(name, signature);
			else
				signatures.RegisterFunction(name, signature);
		}
	}
}
