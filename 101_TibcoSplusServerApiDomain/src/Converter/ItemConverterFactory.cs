/*
 * Picks an item converter for a vector according to the vector's data type. The static constructor
 * fills a dictionary that maps each DataType to a creator method. Create looks up vector.Type and
 * calls the matching creator, which wraps vector.Items; the factor and ordered creators also pass
 * vector.Attrs. CLASS, complex, list_or_NULL, NULL and timeDate share the character converter, and
 * single shares the numeric one.
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
	public class ItemConverterFactory
	{
		public static ItemConverterFactory Instance = new ItemConverterFactory();
		private delegate ItemConverter ItemConverterCreator(IVector vector);
		/// <summary>
		/// Filled once during type initialization and only read afterwards; adding a DataType twice
		/// there would make Dictionary.Add throw and fail the whole type.
		/// </summary>
		private static readonly IDictionary<DataType, ItemConverterCreator> ColumnCreatorMap;

		static ItemConverterFactory()
		{
			ColumnCreatorMap = new Dictionary<DataType, ItemConverterCreator>();
			ColumnCreatorMap.Add(DataType.character, CreateCharacterColumn);
			ColumnCreatorMap.Add(DataType.CLASS, CreateCharacterColumn);
			ColumnCreatorMap.Add(DataType.complex, CreateCharacterColumn);
			ColumnCreatorMap.Add(DataType.factor, CreateOrderedColumn);
			ColumnCreatorMap.Add(DataType.integer, CreateIntegerColumn);
			ColumnCreatorMap.Add(DataType.list_or_NULL, CreateCharacterColumn);
			ColumnCreatorMap.Add(DataType.logical, CreateLogicalColumn);
			ColumnCreatorMap.Add(DataType.NULL, CreateCharacterColumn);
			ColumnCreatorMap.Add(DataType.numeric, CreateNumericColumn);
			ColumnCreatorMap.Add(DataType.ordered, CreateOrderedColumn);
			ColumnCreatorMap.Add(DataType.single, CreateNumericColumn);
			ColumnCreatorMap.Add(DataType.timeDate, CreateCharacterColumn);
		}

		public ItemConverter Create(IVector vector)
		{
			ItemConverterCreator columnCreator;
			// A type missing from the map returns null instead of throwing, so callers must check
			// the result.
			if (ColumnCreatorMap.TryGetValue(vector.Type, out columnCreator))
			{
				return columnCreator(vector);
			}

			return null;
		}

		private static ItemConverter CreateIntegerColumn(IVector vector)
		{
			return new IntegerItemConverter(vector.Items);
		}

		private static ItemConverter CreateLogicalColumn(IVector vector)
		{
			return new LogicalItemConverter(vector.Items);
		}

		private static ItemConverter CreateNumericColumn(IVector vector)
		{
			return new NumericItemConverter(vector.Items);
		}

		private static ItemConverter CreateOrderedColumn(IVector vector)
		{
			// This is the only creator that passes the vector's attributes as well as its items.
			return new OrderedItemConverter(vector.Items, vector.Attrs);
		}

		private static ItemConverter CreateCharacterColumn(IVector vector)
		{
			return new CharacterItemConverter(vector.Items);
		}
	}
}
