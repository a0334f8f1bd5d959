using System;
using System.Diagnostics.Contracts;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Houses <see cref="IIndexable{T}"/> contracts.
	/// </summary>
	/// <typeparam name="T">Type of item the indexer.</typeparam>
	[ContractClass(typeof(IIndexableContracts<>))]
	internal interface IIndexable<T>
	{
		/// <summary>
		/// Gets the item entry for the specified index.
		/// </summary>
		/// <param name="index"> The index to get the entry for. </param>
		/// <returns> The object entry for the specified index. </returns>
		T this[int index]
			{ get; }
		/// <summary>
		/// Gets the number of items in list.
		/// </summary>
		int Count
			{ get; }
	}

	/// <summary>
	/// Contracts for the <see cref="IIndexable{T}"/> interface.
	/// </summary>
	/// <typeparam name="T">Type of item in list.</typeparam>
	[ContractClassFor(typeof(IIndexable<>))]
	#pragma warning disable SA1642 // ConstructorSummaryDocumentationMustBeginWithStandardText
	#pragma warning disable SA1402 // FileMayOnlyContainASingleType
	[DoNotUseOutsideAssembly]
	internal abstract class IIndexableContracts<T> : IIndexable<T>
	#pragma warning restore SA1402 // FileMayOnlyContainASingleType
	#pragma warning restore SA1642 // ConstructorSummaryDocumentationMustBeginWithStandardText
	{
		/// <summary>
		/// This class exists to carry the contract for the interface; its members return defaults
		/// and are never meant to be called.
		/// </summary>
		public T this[int index]
		{
			get
			{
				return default(T);
			}
		}

		public int Count
		{
			get
			{
				return default(int);
			}
		}
	}
}
