/*
 * Describes where each column of a data table comes from, as a closed family of immutable origin
 * kinds nested inside one abstract base. Each kind holds only the data that identifies it, such as
 * a source column and its connector table, a constant, a document, table or column property, or a
 * list of other origins. Callers build origins through the static factories and the Combine
 * overloads. Each kind overrides value equality, and most support ISerializable. Consumers branch
 * on the kind through Accept and a ColumnOriginVisitor, and the nested DebugOutputVisitor uses
 * that path to build the text that DebugInfo and ToString return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Root of the origin hierarchy. Every subclass overrides Accept so a visitor gets the concrete
	/// type without casts, writes its own fields in GetObjectData, and reads them back in a private
	/// or public serialization constructor under the same keys. The subclasses compare by value, so
	/// two separately built origins with equal fields are interchangeable as dictionary keys.
	/// </summary>
	[System.Serializable]
	[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
	[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
	internal abstract class ColumnOrigin : ISerializable
	{
		/// <summary>
		/// Shared instances for the field-less kinds. Their Equals tests only the runtime type, so
		/// any other instance of the same class compares equal to these.
		/// </summary>
		public static readonly ColumnOrigin Temporary = new TemporaryColumnOrigin();

		public static readonly ColumnOrigin IndexSet = new IndexSetOrigin();

		public static readonly ColumnOrigin InvalidColumn = new InvalidColumnOrigin();

		/// <summary>
		/// Row index origin expressed as an argument-less method origin with a fixed name. It
		/// equals any other ArgumentLessMethodOrigin built with the same name, compared ordinally.
		/// </summary>
		public static readonly ColumnOrigin RowIndex = new ArgumentLessMethodOrigin("_InternalRowIndex");

		public static readonly ColumnOrigin Subsets = new SubsetsOrigin();

		public static readonly ColumnOrigin ColumnNames = new ColumnNamesOrigin();

		public static readonly ColumnOrigin Selection = new SelectionOrigin();

		/// <summary>
		/// The only IndirectColumnOrigin handed out by the Indirect factories. Since that class has
		/// no fields, one instance serves every caller.
		/// </summary>
		private static readonly IndirectColumnOrigin IndirectOrigin = new IndirectColumnOrigin();

		/// <summary>
		/// Double dispatch: each concrete class calls the visitor overload for its own type, so
		/// adding a subclass means adding a matching Visit overload to ColumnOriginVisitor.
		/// </summary>
		public abstract T Accept<T>(ColumnOriginVisitor<T> visitor);

		public abstract void GetObjectData(SerializationInfo info, StreamingContext context);

		protected ColumnOrigin()
		{
		}

		/// <summary>
		/// The base type has no state of its own, so the serialization constructor reads nothing.
		/// Subclasses chain to it and then read their own keys.
		/// </summary>
		protected ColumnOrigin(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Builds a new DebugOutputVisitor on each read and renders this origin through it. For the
		/// Temporary origin this throws, because its Accept throws.
		/// </summary>
		public string DebugInfo
		{
			get
			{
				return Accept(new DebugOutputVisitor());
			}
		}

		public override string ToString()
		{
			return DebugInfo;
		}

		/// <summary>
		/// Origin of a column read directly from a data source. It identifies the column by its
		/// display name, an external id and the DataOrigin of the table it came from.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class SourceColumnOrigin : ColumnOrigin
		{
			private readonly string columnName;

			private readonly DataOrigin sourceOrigin;

			private readonly string externalId;

			/// <summary>
			/// Stores the values as given. The SourceColumn factory is the path that turns a null
			/// external id into an empty string.
			/// </summary>
			public SourceColumnOrigin(string columnName, string externalId, DataOrigin sourceOrigin)
			{
				this.columnName = columnName;
				this.externalId = externalId;
				this.sourceOrigin = sourceOrigin;
			}

			/// <summary>
			/// Reads the three keys written by GetObjectData. The source origin comes back through
			/// the generic GetValue helper typed as DataOrigin.
			/// </summary>
			private SourceColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				columnName = info.GetString("ColumnName");
				externalId = info.GetString("ExternalId");
				sourceOrigin = info.GetValue<DataOrigin>("SourceOrigin");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("ColumnName", columnName);
				info.AddValue("ExternalId", externalId);
				info.AddValue("SourceOrigin", sourceOrigin);
			}

			/// <summary>
			/// All three parts must match: both strings compared ordinally, so case differences
			/// count, and the source origin by its own Equals.
			/// </summary>
			public override bool Equals(object obj)
			{
				SourceColumnOrigin sourceColumnOrigin = obj as SourceColumnOrigin;
				if (sourceColumnOrigin == null)
				{
					return false;
				}
				return columnName.EqualsOrdinal(sourceColumnOrigin.columnName) && externalId.EqualsOrdinal(sourceColumnOrigin.externalId) && sourceOrigin.Equals(sourceColumnOrigin.sourceOrigin);
			}

			/// <summary>
			/// Mixes the three part hashes with multiplier 137. For example, part hashes 1, 2 and 3
			/// give 137*1+2 = 139, then 137*139+3 = 19046. Since each string is hashed here, a null
			/// column name or external id would not get past this line.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = columnName.GetHashCode();
				hash = 137 * hash + externalId.GetHashCode();
				return 137 * hash + sourceOrigin.GetHashCode();
			}

			public string ColumnName
			{
				get
				{
					return columnName;
				}
			}

			/// <summary>
			/// Returns the stored id through the out parameter either way. The result is false when
			/// the id is null, empty or whitespace, so callers such as the debug visitor append it
			/// only when it has visible characters.
			/// </summary>
			public bool TryGetExternalId(out string externalId)
			{
				externalId = this.externalId;
				return !string.IsNullOrWhiteSpace(externalId);
			}

			public DataOrigin SourceOrigin
			{
				get
				{
					return sourceOrigin;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}
		}

		/// <summary>
		/// Origin of a column produced as a property output of a data function. Equality and
		/// hashing come entirely from the wrapped DataOrigin, which the DataFunctionPropertyOutput
		/// factory builds as either a custom data function origin or a regular data function
		/// origin.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class DataFunctionPropertyOutputColumnOrigin : ColumnOrigin
		{
			private readonly DataOrigin dataFunctionOrigin;

			public DataFunctionPropertyOutputColumnOrigin(DataOrigin dataFunctionOrigin)
			{
				this.dataFunctionOrigin = dataFunctionOrigin;
			}

			private DataFunctionPropertyOutputColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				// Reads back as DataOrigin, matching the constructor, which accepts any
				// DataOrigin.
				dataFunctionOrigin = info.GetValue<DataOrigin>("dataFunctionOrigin");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("dataFunctionOrigin", dataFunctionOrigin);
			}

			public override bool Equals(object obj)
			{
				DataFunctionPropertyOutputColumnOrigin dataFunctionPropertyOutputColumnOrigin = obj as DataFunctionPropertyOutputColumnOrigin;
				if (dataFunctionPropertyOutputColumnOrigin == null)
				{
					return false;
				}
				return dataFunctionOrigin.Equals(dataFunctionPropertyOutputColumnOrigin.dataFunctionOrigin);
			}

			public override int GetHashCode()
			{
				return dataFunctionOrigin.GetHashCode();
			}

			public DataOrigin DataFunctionOrigin
			{
				get
				{
					return dataFunctionOrigin;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}
		}

		/// <summary>
		/// Origin of a column returned by an expression function. It has the same shape as the
		/// property-output origin, but it is a distinct type, so the two never compare equal even
		/// when they wrap equal data origins.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class ExpressionFunctionOrigin : ColumnOrigin
		{
			private readonly DataOrigin dataFunctionOrigin;

			public ExpressionFunctionOrigin(DataOrigin dataFunctionOrigin)
			{
				this.dataFunctionOrigin = dataFunctionOrigin;
			}

			private ExpressionFunctionOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				// Reads back the narrower DataOrigin.DataFunctionOrigin type. The
				// ExpressionFunction factory always stores an instance of that type.
				dataFunctionOrigin = info.GetValue<DataOrigin.DataFunctionOrigin>("dataFunctionOrigin");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("dataFunctionOrigin", dataFunctionOrigin);
			}

			public override bool Equals(object obj)
			{
				ExpressionFunctionOrigin expressionFunctionOrigin = obj as ExpressionFunctionOrigin;
				if (expressionFunctionOrigin == null)
				{
					return false;
				}
				return dataFunctionOrigin.Equals(expressionFunctionOrigin.dataFunctionOrigin);
			}

			public override int GetHashCode()
			{
				return dataFunctionOrigin.GetHashCode();
			}

			public DataOrigin DataFunctionOrigin
			{
				get
				{
					return dataFunctionOrigin;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}
		}

		/// <summary>
		/// Origin of a column derived from several inputs. It keeps the input origins in order, and
		/// those inputs may themselves be combined origins.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class CombinedColumnOrigin : ColumnOrigin
		{
			private readonly ImmutableList<ColumnOrigin> origins;

			/// <summary>
			/// Private so that construction goes through CreateOrReturnSingle, which keeps a
			/// one-element list from being wrapped.
			/// </summary>
			private CombinedColumnOrigin(ImmutableList<ColumnOrigin> origins)
			{
				this.origins = origins;
			}

			/// <summary>
			/// Unwraps exactly one element, so combining a single origin returns that origin and it
			/// still equals the plain origin. Zero elements or two or more produce a new combined
			/// instance, so an empty list yields a combined origin with no entries.
			/// </summary>
			public static ColumnOrigin CreateOrReturnSingle(ImmutableList<ColumnOrigin> origins)
			{
				if (origins.Count == 1)
				{
					return origins[0];
				}
				return new CombinedColumnOrigin(origins);
			}

			public ImmutableList<ColumnOrigin> Origins
			{
				get
				{
					return origins;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public CombinedColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				// Reads back the list written under the "Origins" key by GetObjectData.
				origins = (ImmutableList<ColumnOrigin>)info.GetValue("Origins", typeof(ImmutableList<ColumnOrigin>));
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Origins", origins);
			}

			/// <summary>
			/// Order-sensitive: both lists must have the same length, and each position must hold
			/// equal origins. [A, B] and [B, A] are therefore different origins.
			/// </summary>
			public override bool Equals(object obj)
			{
				CombinedColumnOrigin combinedColumnOrigin = obj as CombinedColumnOrigin;
				if (combinedColumnOrigin == null)
				{
					return false;
				}
				if (origins.Count != combinedColumnOrigin.origins.Count)
				{
					return false;
				}
				for (int i = 0; i < origins.Count; i++)
				{
					if (!origins[i].Equals(combinedColumnOrigin.origins[i]))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Folds the element hashes left to right with multiplier 137, which matches the
			/// order-sensitive Equals. For example, element hashes 1 then 2 give 137*(137*0+1)+2 =
			/// 139, while 2 then 1 give 275. An empty list hashes to 0.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 0;
				foreach (ColumnOrigin origin in origins)
				{
					hash = 137 * hash + origin.GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// Marker origin for columns whose inputs are not tracked. The Indirect factories ignore
		/// their arguments and return one shared instance.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class IndirectColumnOrigin : ColumnOrigin
		{
			public IndirectColumnOrigin()
			{
			}

			private IndirectColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			/// <summary>
			/// Any IndirectColumnOrigin equals any other, because the type carries no data.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (!(obj is IndirectColumnOrigin))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Constant hash for a field-less type, consistent with the type-only Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return 179;
			}
		}

		/// <summary>
		/// Private marker for columns that have no real origin yet. It is marked NotPersisted, and
		/// Accept throws, so no visitor, DebugInfo or ToString can run on it.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		private sealed class TemporaryColumnOrigin : ColumnOrigin
		{
			public TemporaryColumnOrigin()
			{
			}

			private TemporaryColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				// Throws for every visitor, including the debug visitor that ToString relies on.
				throw new InvalidOperationException("Temporary column origins should never be visisted");
			}

			/// <summary>
			/// Equality by type alone, like the other field-less markers.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is TemporaryColumnOrigin;
			}

			public override int GetHashCode()
			{
				return 151;
			}
		}

		/// <summary>
		/// Marker for a column of invalid values. It is field-less, so it serializes with no keys
		/// and compares by type only.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class InvalidColumnOrigin : ColumnOrigin
		{
			public InvalidColumnOrigin()
			{
			}

			private InvalidColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				return obj is InvalidColumnOrigin;
			}

			public override int GetHashCode()
			{
				// The hash is the same value that IndexSetOrigin returns. The two types still
				// never compare equal, because each Equals checks its own type.
				return 67;
			}
		}

		/// <summary>
		/// Marker for an index-set column. It is marked NotPersisted, and Equals and GetHashCode
		/// depend only on the type.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		internal sealed class IndexSetOrigin : ColumnOrigin
		{
			public IndexSetOrigin()
			{
			}

			private IndexSetOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				return obj is IndexSetOrigin;
			}

			public override int GetHashCode()
			{
				return 67;
			}
		}

		/// <summary>
		/// Origin of a column computed by a named method that takes no arguments. RowIndex is one
		/// such origin, and ArgumentLessFunctionCall builds others.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class ArgumentLessMethodOrigin : ColumnOrigin
		{
			private readonly string methodName;

			public ArgumentLessMethodOrigin(string methodName)
			{
				this.methodName = methodName;
			}

			private ArgumentLessMethodOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				methodName = info.GetString("methodName");
			}

			public string MethodName
			{
				get
				{
					return methodName;
				}
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				// Writes the name with an explicit string type under the same key that the
				// serialization constructor reads.
				info.AddValue("methodName", methodName, typeof(string));
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				ArgumentLessMethodOrigin argumentLessMethodOrigin = obj as ArgumentLessMethodOrigin;
				// The cast yields null for any other type, so the result is false before the name
				// is compared. Names are compared ordinally.
				return argumentLessMethodOrigin != null && methodName.EqualsOrdinal(argumentLessMethodOrigin.methodName);
			}

			public override int GetHashCode()
			{
				return methodName.GetHashCode();
			}
		}

		/// <summary>
		/// Origin of a constant column with a known valid value. T is the CLR type of the value,
		/// and dataType is the data type it was declared with.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class ValidConstantOrigin<T> : ColumnOrigin
		{
			private readonly DataType dataType;

			private readonly T value;

			public ValidConstantOrigin(DataType dataType, T value)
			{
				this.dataType = dataType;
				this.value = value;
			}

			private ValidConstantOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				dataType = (DataType)info.GetValue("DataType", typeof(DataType));
				// The value is read back as an object of type T and cast. The cast needs the
				// stored value to have been written from the same T.
				value = (T)info.GetValue("Value", typeof(T));
			}

			public DataType DataType
			{
				get
				{
					return dataType;
				}
			}

			public T Value
			{
				get
				{
					return value;
				}
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("DataType", dataType);
				info.AddValue("Value", value);
			}

			/// <summary>
			/// The method parameter is named T2 so that it does not clash with the class parameter
			/// T.
			/// </summary>
			public override T2 Accept<T2>(ColumnOriginVisitor<T2> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				// The cast matches only the same closed generic type. Constants with the same data
				// type but different CLR value types are therefore never equal.
				ValidConstantOrigin<T> validConstantOrigin = obj as ValidConstantOrigin<T>;
				if (validConstantOrigin == null)
				{
					return false;
				}
				if (dataType.Equals(validConstantOrigin.dataType))
				{
					return value.Equals(validConstantOrigin.value);
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Combines the data type hash and the value hash with multiplier 137, mirroring
				// the two-part Equals.
				int hash = dataType.GetHashCode();
				return 137 * hash + value.GetHashCode();
			}
		}

		/// <summary>
		/// Origin of a constant whose value is invalid for its data type. Only the data type is
		/// kept, so two such constants of one type are equal.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class InvalidConstantOrigin : ColumnOrigin
		{
			private readonly DataType dataType;

			public InvalidConstantOrigin(DataType dataType)
			{
				this.dataType = dataType;
			}

			private InvalidConstantOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				dataType = info.GetValue<DataType>("DataType");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("DataType", dataType);
			}

			public DataType DataType
			{
				get
				{
					return dataType;
				}
			}

			public override T2 Accept<T2>(ColumnOriginVisitor<T2> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				InvalidConstantOrigin invalidConstantOrigin = obj as InvalidConstantOrigin;
				if (invalidConstantOrigin == null)
				{
					return false;
				}
				return dataType.Equals(invalidConstantOrigin.dataType);
			}

			public override int GetHashCode()
			{
				return dataType.GetHashCode();
			}
		}

		/// <summary>
		/// Reads the "ExternalId" column property. An absent property or a blank string both come
		/// back as the empty string, so callers never receive null or whitespace from this method.
		/// </summary>
		public static string TryGetExternalId(DataColumnProperties properties)
		{
			if (!properties.PropertyExists("ExternalId"))
			{
				return string.Empty;
			}
			// Casts the stored property object to string.
			string text = (string)properties.GetProperty("ExternalId");
			if (string.IsNullOrWhiteSpace(text))
			{
				return string.Empty;
			}
			return text;
		}

		public static ColumnOrigin ValidConstant<T>(DataType dataType, T value)
		{
			return new ValidConstantOrigin<T>(dataType, value);
		}

		public static ColumnOrigin InvalidConstant(DataType dataType)
		{
			return new InvalidConstantOrigin(dataType);
		}

		/// <summary>
		/// Origin recording which document, table and column properties a preprocessed expression
		/// may have used. The table and column maps are keyed by property name and hold the table
		/// names or qualified column names involved.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class PossiblyUsedPreprocessorPropertiesOrigin : ColumnOrigin
		{
			private readonly ImmutableSet<string> documentProperties;

			private readonly ImmutableDictionary<string, ImmutableSet<string>> tableProperties;

			private readonly ImmutableDictionary<string, ImmutableSet<QualifiedName>> columnProperties;

			internal PossiblyUsedPreprocessorPropertiesOrigin(ImmutableSet<string> documentProperties, ImmutableDictionary<string, ImmutableSet<string>> tableProperties, ImmutableDictionary<string, ImmutableSet<QualifiedName>> columnProperties)
			{
				this.documentProperties = documentProperties;
				this.tableProperties = tableProperties;
				this.columnProperties = columnProperties;
			}

			/// <summary>
			/// Only document properties are ever written, so the table and column maps are rebuilt
			/// empty. This matches the guard in GetObjectData.
			/// </summary>
			private PossiblyUsedPreprocessorPropertiesOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				documentProperties = new ImmutableSet<string>(info.GetValue<List<string>>("DocumentProperties"));
				tableProperties = new ImmutableDictionary<string, ImmutableSet<string>>();
				columnProperties = new ImmutableDictionary<string, ImmutableSet<QualifiedName>>();
			}

			/// <summary>
			/// Refuses to serialize an instance that has table or column properties, since only the
			/// document property set has a key in the stream.
			/// </summary>
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (tableProperties.Count > 0 || columnProperties.Count > 0)
				{
					throw new InvalidOperationException("Attempt to serialize a PossiblyUsedPreprocessorPropertiesOrigin which contains table or column properties");
				}
				// Copies the set into a List before writing it. The serialization constructor
				// reads the key back as a List of strings and turns it into a set again.
				info.AddValue("DocumentProperties", new List<string>(documentProperties));
			}

			public ImmutableSet<string> DocumentProperties
			{
				get
				{
					return documentProperties;
				}
			}

			public ImmutableDictionary<string, ImmutableSet<string>> TableProperties
			{
				get
				{
					return tableProperties;
				}
			}

			public ImmutableDictionary<string, ImmutableSet<QualifiedName>> ColumnProperties
			{
				get
				{
					return columnProperties;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			/// <summary>
			/// Set equality on each part, so insertion order does not matter. Each check first
			/// compares counts, then confirms that every entry on this side is present on the other
			/// side, which together prove the sets are equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				PossiblyUsedPreprocessorPropertiesOrigin possiblyUsedPreprocessorPropertiesOrigin = obj as PossiblyUsedPreprocessorPropertiesOrigin;
				if (possiblyUsedPreprocessorPropertiesOrigin == null)
				{
					return false;
				}
				if ((documentProperties.Count != possiblyUsedPreprocessorPropertiesOrigin.documentProperties.Count) ? true : false)
				{
					return false;
				}
				if ((documentProperties.Any((string docProp) => !possiblyUsedPreprocessorPropertiesOrigin.documentProperties.Contains(docProp))) ? true : false)
				{
					return false;
				}
				if ((tableProperties.Count != possiblyUsedPreprocessorPropertiesOrigin.tableProperties.Count) ? true : false)
				{
					return false;
				}
				// Each table property must exist under the same key on the other side, with the
				// same set of table names.
				foreach (KeyValuePair<string, ImmutableSet<string>> tableProperty in tableProperties)
				{
					ImmutableSet<string> otherTables;
					if (!possiblyUsedPreprocessorPropertiesOrigin.tableProperties.TryGetValue(tableProperty.Key, out otherTables))
					{
						return false;
					}
					ImmutableSet<string> tables = tableProperty.Value;
					if ((tables.Count != otherTables.Count) ? true : false)
					{
						return false;
					}
					if ((tables.Any((string tableName) => !otherTables.Contains(tableName))) ? true : false)
					{
						return false;
					}
				}
				if ((columnProperties.Count != possiblyUsedPreprocessorPropertiesOrigin.columnProperties.Count) ? true : false)
				{
					return false;
				}
				// The same check for column properties, using the other instance's
				// ColumnProperties map.
				foreach (KeyValuePair<string, ImmutableSet<QualifiedName>> columnProperty in columnProperties)
				{
					ImmutableSet<QualifiedName> otherColumns;
					if (!possiblyUsedPreprocessorPropertiesOrigin.ColumnProperties.TryGetValue(columnProperty.Key, out otherColumns))
					{
						return false;
					}
					ImmutableSet<QualifiedName> columns = columnProperty.Value;
					if ((columns.Count != otherColumns.Count) ? true : false)
					{
						return false;
					}
					if ((columns.Any((QualifiedName columnName) => !otherColumns.Contains(columnName))) ? true : false)
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Uses only the three collection sizes, which equal instances always share, so the
			/// hash stays consistent with the set-based Equals. For example, sizes 2, 0 and 0 give
			/// 137*269+2 = 36855, then 5049135, then 691731495.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 269;
				hash = 137 * hash + documentProperties.Count.GetHashCode();
				hash = 137 * hash + tableProperties.Count.GetHashCode();
				return 137 * hash + columnProperties.Count.GetHashCode();
			}
		}

		/// <summary>
		/// Turns a null external id into the empty string before storing it. Without this, the
		/// hashing and ordinal comparison in SourceColumnOrigin would fail on null.
		/// </summary>
		public static ColumnOrigin SourceColumn(string columnName, string externalId, DataOrigin origin)
		{
			return new SourceColumnOrigin(columnName, externalId ?? string.Empty, origin);
		}

		/// <summary>
		/// Wraps the array in an immutable list and unwraps it when it holds exactly one origin.
		/// </summary>
		public static ColumnOrigin Combine(params ColumnOrigin[] origins)
		{
			return CombinedColumnOrigin.CreateOrReturnSingle(new ImmutableList<ColumnOrigin>(origins));
		}

		/// <summary>
		/// Collects each column's own origin in argument order. A single column yields its origin
		/// unchanged.
		/// </summary>
		public static ColumnOrigin Combine(params CxxDataColumn[] args)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (CxxDataColumn cxxDataColumn in args)
			{
				immutableListBuilder.Add(cxxDataColumn.ColumnOrigin);
			}
			return CombinedColumnOrigin.CreateOrReturnSingle(immutableListBuilder.Build());
		}

		public static ColumnOrigin ArgumentLessFunctionCall(string methodName)
		{
			return new ArgumentLessMethodOrigin(methodName);
		}

		public static ColumnOrigin Combine(ImmutableList<TypecheckedColumnObject> args)
		{
			// Presizes the builder to the argument count, since exactly one origin is added per
			// argument.
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(args.Count);
			foreach (TypecheckedColumnObject arg in args)
			{
				immutableListBuilder.Add(arg.ColumnOrigin);
			}
			return CombinedColumnOrigin.CreateOrReturnSingle(immutableListBuilder.Build());
		}

		/// <summary>
		/// Flattens several expression lists into one origin list, with lists in argument order and
		/// expressions in list order within each.
		/// </summary>
		public static ColumnOrigin Combine(params ImmutableList<TypecheckedColumnExpression>[] args)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (ImmutableList<TypecheckedColumnExpression> immutableList in args)
			{
				foreach (TypecheckedColumnExpression typecheckedColumnExpression in immutableList)
				{
					immutableListBuilder.Add(typecheckedColumnExpression.ColumnOrigin);
				}
			}
			return CombinedColumnOrigin.CreateOrReturnSingle(immutableListBuilder.Build());
		}

		/// <summary>
		/// Every Indirect overload ignores the calculation type and its inputs and returns the same
		/// shared marker.
		/// </summary>
		public static ColumnOrigin Indirect(OriginCalculationType type, params ColumnOrigin[] origins)
		{
			return IndirectOrigin;
		}

		public static ColumnOrigin Indirect(OriginCalculationType type, ImmutableList<ColumnOrigin> origins)
		{
			return IndirectOrigin;
		}

		public static ColumnOrigin Indirect(OriginCalculationType type, ImmutableList<TypecheckedColumnExpression> expressions)
		{
			return IndirectOrigin;
		}

		/// <summary>
		/// Wraps a parsed low-level expression as its own origin.
		/// </summary>
		public static ColumnOrigin LowLevelExpression(ParsedLowLevelColumnExpression expression)
		{
			return new LowLevelExpressionOrigin(expression);
		}

		public static ColumnOrigin Combine(params TypecheckedColumnExpression[] args)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(args.Length);
			foreach (TypecheckedColumnExpression arg in args)
			{
				immutableListBuilder.Add(arg.ColumnOrigin);
			}
			return CombinedColumnOrigin.CreateOrReturnSingle(immutableListBuilder.Build());
		}

		/// <summary>
		/// Concatenates the given origin lists without unwrapping nested combined origins, then
		/// unwraps the result if it has one element. Other overloads call this when they pass a
		/// single ImmutableList.
		/// </summary>
		public static ColumnOrigin Combine(params ImmutableList<ColumnOrigin>[] origins)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (ImmutableList<ColumnOrigin> originList in origins)
			{
				immutableListBuilder.AddRange(originList);
			}
			return CombinedColumnOrigin.CreateOrReturnSingle(immutableListBuilder.Build());
		}

		/// <summary>
		/// Origin that holds a parsed low-level column expression. It is marked NotPersisted, but
		/// it still implements the serialization members for the "expression" key.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		internal sealed class LowLevelExpressionOrigin : ColumnOrigin
		{
			private readonly ParsedLowLevelColumnExpression expression;

			public LowLevelExpressionOrigin(ParsedLowLevelColumnExpression expression)
			{
				this.expression = expression;
			}

			private LowLevelExpressionOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				expression = (ParsedLowLevelColumnExpression)info.GetValue("expression", typeof(ParsedLowLevelColumnExpression));
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("expression", expression);
			}

			public override bool Equals(object obj)
			{
				LowLevelExpressionOrigin lowLevelExpressionOrigin = obj as LowLevelExpressionOrigin;
				// Delegates equality and hashing to the parsed expression.
				return lowLevelExpressionOrigin != null && expression.Equals(lowLevelExpressionOrigin.expression);
			}

			public override int GetHashCode()
			{
				return expression.GetHashCode();
			}

			public ParsedLowLevelColumnExpression Expression
			{
				get
				{
					return expression;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}
		}

		/// <summary>
		/// Marker for the subsets column. It is marked NotPersisted and compares by type only.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		internal sealed class SubsetsOrigin : ColumnOrigin
		{
			public SubsetsOrigin()
			{
			}

			private SubsetsOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				return obj is SubsetsOrigin;
			}

			public override int GetHashCode()
			{
				return 7;
			}
		}

		/// <summary>
		/// Marker for a column that lists column names. It is marked NotPersisted and compares by
		/// type only.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		internal sealed class ColumnNamesOrigin : ColumnOrigin
		{
			public ColumnNamesOrigin()
			{
			}

			private ColumnNamesOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				return obj is ColumnNamesOrigin;
			}

			public override int GetHashCode()
			{
				return 13;
			}
		}

		/// <summary>
		/// Origin of a column taken from a named document property. Names are compared ordinally.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class DocumentPropertyOrigin : ColumnOrigin
		{
			private readonly string name;

			public DocumentPropertyOrigin(string name)
			{
				this.name = name;
			}

			private DocumentPropertyOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				name = info.GetString("Name");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Name", name);
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				DocumentPropertyOrigin documentPropertyOrigin = obj as DocumentPropertyOrigin;
				if (documentPropertyOrigin == null)
				{
					return false;
				}
				return name.EqualsOrdinal(documentPropertyOrigin.name);
			}

			public override int GetHashCode()
			{
				return name.GetHashCode();
			}
		}

		/// <summary>
		/// Origin of a column taken from a named property of a named data table. Both strings must
		/// match ordinally.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class DataTablePropertyOrigin : ColumnOrigin
		{
			private readonly string name;

			private readonly string tableName;

			public DataTablePropertyOrigin(string name, string tableName)
			{
				this.name = name;
				this.tableName = tableName;
			}

			private DataTablePropertyOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				name = info.GetString("Name");
				tableName = info.GetString("TableName");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Name", name);
				info.AddValue("TableName", tableName);
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public string TableName
			{
				get
				{
					return tableName;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				DataTablePropertyOrigin dataTablePropertyOrigin = obj as DataTablePropertyOrigin;
				if (dataTablePropertyOrigin == null)
				{
					return false;
				}
				return name.EqualsOrdinal(dataTablePropertyOrigin.name) && tableName.EqualsOrdinal(dataTablePropertyOrigin.tableName);
			}

			public override int GetHashCode()
			{
				// Combines the name hash and the table name hash with multiplier 137, matching the
				// two-part Equals.
				int hash = name.GetHashCode();
				return 137 * hash + tableName.GetHashCode();
			}
		}

		/// <summary>
		/// Origin of a column taken from a named property of a column identified by a
		/// QualifiedName.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class ColumnPropertyOrigin : ColumnOrigin
		{
			private readonly string name;

			private readonly QualifiedName column;

			public ColumnPropertyOrigin(string name, QualifiedName column)
			{
				this.name = name;
				this.column = column;
			}

			private ColumnPropertyOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				name = info.GetString("Name");
				column = info.GetValue<QualifiedName>("Column");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Name", name);
				info.AddValue("Column", column);
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public QualifiedName Column
			{
				get
				{
					return column;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				ColumnPropertyOrigin columnPropertyOrigin = obj as ColumnPropertyOrigin;
				if (columnPropertyOrigin == null)
				{
					return false;
				}
				return name.EqualsOrdinal(columnPropertyOrigin.name) && column.Equals(columnPropertyOrigin.column);
			}

			public override int GetHashCode()
			{
				int hash = name.GetHashCode();
				return 137 * hash + column.GetHashCode();
			}
		}

		/// <summary>
		/// Origin of a column property whose owning column could not be determined, so only the
		/// property name is kept.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(56, 0)]
		[global::Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAddedAttribute(56, 0)]
		internal sealed class ColumnPropertyUnknownColumnOrigin : ColumnOrigin
		{
			private readonly string name;

			public ColumnPropertyUnknownColumnOrigin(string name)
			{
				this.name = name;
			}

			private ColumnPropertyUnknownColumnOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				name = info.GetString("Name");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Name", name);
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				ColumnPropertyUnknownColumnOrigin columnPropertyUnknownColumnOrigin = obj as ColumnPropertyUnknownColumnOrigin;
				if (columnPropertyUnknownColumnOrigin == null)
				{
					return false;
				}
				return name.EqualsOrdinal(columnPropertyUnknownColumnOrigin.name);
			}

			public override int GetHashCode()
			{
				return name.GetHashCode();
			}
		}

		/// <summary>
		/// Property origins store only the property's Name, not the property object.
		/// </summary>
		public static ColumnOrigin DocumentProperty(IDataProperty property)
		{
			return new DocumentPropertyOrigin(property.Name);
		}

		/// <summary>
		/// Chooses which DataOrigin the output is attributed to. Custom functions are recorded by
		/// their service type only, and other functions by their definition and the output
		/// parameter.
		/// </summary>
		public static DataFunctionPropertyOutputColumnOrigin DataFunctionPropertyOutput(DataFunction df, OutputParameter parameter)
		{
			bool isCustom;
			try
			{
				isCustom = df.IsCustom();
			}
			catch (DataFunctionExecutorException)
			{
				isCustom = true;
			}
			DataOrigin dataFunctionOrigin;
			if (isCustom)
			{
				dataFunctionOrigin = DataOrigin.CustomDataFunction(df.DataFunctionDefinition.ServiceType);
			}
			else
			{
				dataFunctionOrigin = DataOrigin.DataFunction(df.DataFunctionDefinition, parameter);
			}
			return new DataFunctionPropertyOutputColumnOrigin(dataFunctionOrigin);
		}

		/// <summary>
		/// Builds a data function origin for the script executor. The script and name are passed
		/// through, and the remaining arguments are fixed to a single "output".
		/// </summary>
		public static ExpressionFunctionOrigin ExpressionFunction(string script, string name)
		{
			return new ExpressionFunctionOrigin(new DataOrigin.DataFunctionOrigin(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, script, "output", "output", name, new ImmutableList<string>(new string[] { "output" })));
		}

		public static ColumnOrigin DataTableProperty(IDataProperty property, string tableName)
		{
			return new DataTablePropertyOrigin(property.Name, tableName);
		}

		public static ColumnOrigin ColumnProperty(IDataProperty property, QualifiedName column)
		{
			return new ColumnPropertyOrigin(property.Name, column);
		}

		public static ColumnOrigin ColumnPropertyUnknownColumn(IDataProperty property)
		{
			return new ColumnPropertyUnknownColumnOrigin(property.Name);
		}

		/// <summary>
		/// Copies the three collections from the tracked preprocessor variables. Such an origin can
		/// be serialized only if the table and column maps are empty.
		/// </summary>
		public static PossiblyUsedPreprocessorPropertiesOrigin PossiblyUsedPreprocessorProperties(UsedPreprocessorVariables used)
		{
			return new PossiblyUsedPreprocessorPropertiesOrigin(used.DocumentProperties, used.TableProperties, used.ColumnProperties);
		}

		/// <summary>
		/// Marker for the selection column. It is marked NotPersisted and compares by type only.
		/// </summary>
		[System.Serializable]
		[global::Elteno.Dxp.Framework.Persistence.NotPersistedAttribute]
		internal sealed class SelectionOrigin : ColumnOrigin
		{
			public SelectionOrigin()
			{
			}

			private SelectionOrigin(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}

			public override T Accept<T>(ColumnOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				return obj is SelectionOrigin;
			}

			public override int GetHashCode()
			{
				return 101;
			}
		}

		/// <summary>
		/// Puts the left-hand origin first, then the right-hand origins in list order.
		/// </summary>
		public static ColumnOrigin Combine(TypecheckedColumnExpression lhs, ImmutableList<TypecheckedColumnExpression> rhs)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(new ColumnOrigin[1] { lhs.ColumnOrigin });
			foreach (TypecheckedColumnExpression arg in rhs)
			{
				immutableListBuilder.Add(arg.ColumnOrigin);
			}
			// The built list goes through the overload that flattens origin lists, so one entry is
			// returned unwrapped.
			return Combine(immutableListBuilder.Build());
		}

		/// <summary>
		/// Computes one origin per column of a connector table schema, in schema column order. It
		/// builds a SELECT of every column aliased to its data column name, lets the virtual-join
		/// transformer rewrite the query against the schema relations, and then maps each select
		/// column of the rewritten query to origins.
		/// </summary>
		public static ImmutableList<ColumnOrigin> Create(GlobalDataAdapterRegistry registry, DataAdapterExecutionContext executionContext, DataAccessDataSourceLink link, DataSchema extendedDataSchema, DataTableSchema tableSchema)
		{
			// A table with no columns needs no query, so an empty list is returned at once.
			if (tableSchema.Columns.Count == 0)
			{
				return ImmutableList<ColumnOrigin>.Empty;
			}
			List<SqlColumnReference> list = new List<SqlColumnReference>();
			// A single generator is shared across all columns, so every alias is produced by the
			// same instance.
			UniqueNameGenerator uniqueNameGenerator = new UniqueNameGenerator();
			foreach (DataColumnSchema column in tableSchema.Columns)
			{
				DataColumnProperties dataColumnProperties = DataColumnProperties.Create(column, uniqueNameGenerator, true);
				// Each select entry pairs the qualified table and column reference with the alias
				// taken from the generated column properties.
				list.Add(SqlQueryFactory.CreateAliasColumnReference(SqlQueryFactory.CreateQualifiedColumnName(tableSchema.Name, column.Name, column.ValueType), dataColumnProperties.Name));
			}
			SqlSelectClause selectClause = SqlQueryFactory.CreateSelectClause(list);
			SqlFromClause fromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(tableSchema.Name), tableSchema.Name));
			SqlQuery query = SqlQueryFactory.CreateQuery(selectClause, fromClause, null, null, null, null);
			// The rewrite may reroute column references to other tables in the extended schema.
			// That is why the private Create resolves origins from the rewritten query rather than
			// from tableSchema.
			query = VirtualJoinViewQueryTransformer.AnalyzeAndTransform(query, tableSchema, extendedDataSchema.Relations);
			return Create(registry, executionContext, link, extendedDataSchema, query);
		}

		/// <summary>
		/// Returns exactly one origin per select column, in select order. Each entry is a
		/// SourceColumn for every source column the select column references, combined, or
		/// unwrapped when there is just one.
		/// </summary>
		private static ImmutableList<ColumnOrigin> Create(GlobalDataAdapterRegistry registry, DataAdapterExecutionContext executionContext, DataAccessDataSourceLink link, DataSchema extendedDataSchema, SqlQuery query)
		{
			string name = link.TypeId.Name;
			string displayName = link.GetDisplayName(registry);
			// The connector name, display name, credentials origin and origin identity are
			// computed once and reused in every DataOrigin built below.
			CredentialsOrigin credentialsOrigin = link.GetAuthenticationHandler(executionContext).CredentialsOrigin;
			ImmutableList<KeyValuePair<string, string>> originIdentity = new ImmutableList<KeyValuePair<string, string>>(link.DataAdapter.ConnectionInfo.OriginIdentity);
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			// Caches the DataOrigin per original table name, so several columns from one table
			// share a single origin object.
			Dictionary<string, DataOrigin> dictionary = new Dictionary<string, DataOrigin>();
			foreach (SqlColumnReference column in query.SelectClause.Columns)
			{
				// The sorted set yields the referenced column names in a stable order, which fixes
				// the order of entries inside each combined origin.
				SortedSet<SqlColumnName> sortedSet = ColumnNamesFinder.Find(column);
				ImmutableListBuilder<ColumnOrigin> immutableListBuilder2 = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
				foreach (SqlColumnName item in sortedSet)
				{
					string originalTableName;
					// Prefers the table name recorded in the "Elteno.OriginalTableName" metadata
					// attribute. It falls back to the reference's own table name when there is no
					// metadata or no such attribute.
					if (item.Metadata == null || !item.Metadata.Attributes.TryGetValue("Elteno.OriginalTableName", out originalTableName))
					{
						originalTableName = item.TableName;
					}
					DataTableSchema dataTableSchema = extendedDataSchema.Tables[originalTableName];
					DataOrigin dataOrigin;
					if (!dictionary.TryGetValue(originalTableName, out dataOrigin))
					{
						// A table defined by a custom query is attributed to that query and the
						// table's display name. Otherwise the origin names the connector table
						// with its name and qualified display name.
						if (dataTableSchema.CustomQuery != null)
						{
							dataOrigin = DataOrigin.ConnectorCustomQuery(name, displayName, credentialsOrigin, originIdentity, dataTableSchema.DisplayName, dataTableSchema.CustomQuery);
						}
						else
						{
							dataOrigin = DataOrigin.ConnectorTable(name, displayName, credentialsOrigin, originIdentity, dataTableSchema.Name, dataTableSchema.QualifiedDisplayName);
							// This stores under originalTableName, the same key the lookup above
							// uses.
							dictionary.Add(originalTableName, dataOrigin);
						}
					}
					DataColumnSchema dataColumnSchema = dataTableSchema.Columns[item.ColumnName];
					// The column's display name becomes the origin's column name, and the schema
					// column name becomes its external id.
					immutableListBuilder2.Add(SourceColumn(dataColumnSchema.GetDisplayName(), dataColumnSchema.Name, dataOrigin));
				}
				// A select column that references no source columns produces an empty combined
				// origin here.
				immutableListBuilder.Add(Combine(immutableListBuilder2.Build()));
			}
			return immutableListBuilder.Build();
		}

		/// <summary>
		/// Renders each origin kind as a short human-readable line. Data origins are delegated to
		/// DebugOutputSourceVisitor.
		/// </summary>
		private class DebugOutputVisitor : ColumnOriginVisitor<string>
		{
			public override string Visit(SourceColumnOrigin origin)
			{
				string text = origin.ColumnName;
				// The external id is appended in parentheses only when it has visible characters.
				if (origin.TryGetExternalId(out string externalId))
				{
					text = text + " (" + externalId + ")";
				}
				return text + " from " + origin.SourceOrigin.Accept(new DebugOutputSourceVisitor());
			}

			public override string Visit(DataFunctionPropertyOutputColumnOrigin origin)
			{
				return "Data function property output from: " + origin.DataFunctionOrigin.Accept(new DebugOutputSourceVisitor());
			}

			public override string Visit(ExpressionFunctionOrigin origin)
			{
				return "ExpressionFunction output from: " + origin.DataFunctionOrigin.Accept(new DebugOutputSourceVisitor());
			}

			/// <summary>
			/// Writes each child's DebugInfo on its own line. Nested combined origins recurse the
			/// same way, so the text ends with a newline.
			/// </summary>
			public override string Visit(CombinedColumnOrigin origin)
			{
				StringBuilder stringBuilder = new StringBuilder();
				foreach (ColumnOrigin origin2 in origin.Origins)
				{
					stringBuilder.AppendLine(origin2.DebugInfo);
				}
				return stringBuilder.ToString();
			}

			public override string Visit(IndirectColumnOrigin origin)
			{
				return "Indirect";
			}

			public override string Visit(ColumnNamesOrigin origin)
			{
				return "Column Names";
			}

			public override string Visit(ArgumentLessMethodOrigin origin)
			{
				return origin.MethodName;
			}

			public override string Visit(SelectionOrigin origin)
			{
				return "Selection";
			}

			public override string Visit(SubsetsOrigin origin)
			{
				return "Subsets";
			}

			public override string Visit(InvalidColumnOrigin origin)
			{
				return "Invalid values";
			}

			public override string Visit(IndexSetOrigin origin)
			{
				return "IndexSet";
			}

			/// <summary>
			/// Formats the constant with its data type's invariant formatter, so the text does not
			/// depend on the current culture.
			/// </summary>
			public override string Visit<T>(ValidConstantOrigin<T> origin)
			{
				return "Constant of type " + origin.DataType.Name + " value: " + origin.DataType.InvariantFormatter.Format(origin.Value);
			}

			public override string Visit(InvalidConstantOrigin origin)
			{
				return "Constant invalid value of type " + origin.DataType.Name;
			}

			public override string Visit(LowLevelExpressionOrigin origin)
			{
				return "Low level expression: " + origin.Expression.PrettyPrintWithIndentation();
			}

			public override string Visit(DocumentPropertyOrigin origin)
			{
				return "Document property: '" + origin.Name + "'";
			}

			public override string Visit(DataTablePropertyOrigin origin)
			{
				return "Data Table property: '" + origin.Name + "' from '" + origin.TableName + "'";
			}

			public override string Visit(ColumnPropertyOrigin origin)
			{
				// The null-conditional on Column lets a missing column render as empty quotes
				// instead of throwing.
				return "Column property: '" + origin.Name + "' from '" + origin.Column?.ToString() + "'";
			}

			public override string Visit(ColumnPropertyUnknownColumnOrigin origin)
			{
				return "Column property: '" + origin.Name + "' from '(#Unknown column#)'";
			}

			/// <summary>
			/// Writes one line per possibly used property. Table and column entries are expanded
			/// per table or column name, in the form owner-in-quotes, a dot, then the property name
			/// in quotes.
			/// </summary>
			public override string Visit(PossiblyUsedPreprocessorPropertiesOrigin origin)
			{
				StringBuilder stringBuilder = new StringBuilder();
				foreach (string documentProperty in origin.DocumentProperties)
				{
					stringBuilder.AppendLine("Possibly document property: '" + documentProperty + "'");
				}
				foreach (KeyValuePair<string, ImmutableSet<string>> tableProperty in origin.TableProperties)
				{
					foreach (string tableName in tableProperty.Value)
					{
						stringBuilder.AppendLine("Possibly table property: '" + tableName + "'.'" + tableProperty.Key + "'");
					}
				}
				foreach (KeyValuePair<string, ImmutableSet<QualifiedName>> columnProperty in origin.ColumnProperties)
				{
					foreach (QualifiedName columnName in columnProperty.Value)
					{
						stringBuilder.AppendLine("Possibly column property: '" + columnName?.ToString() + "'.'" + columnProperty.Key + "'");
					}
				}
				return stringBuilder.ToString();
			}

			/// <summary>
			/// Renders each kind of data origin for the debug text. The connector kinds render as
			/// fixed labels, while other kinds include identifying fields such as names, ids, paths
			/// or the connection string.
			/// </summary>
			private sealed class DebugOutputSourceVisitor : DataOriginVisitor<string>
			{
				public override string Visit(DataOrigin.ConnectorTableOrigin origin)
				{
					return "Connector Table.";
				}

				public override string Visit(DataOrigin.ConnectorCustomQueryOrigin origin)
				{
					return "Connector Custom Query.";
				}

				public override string Visit(DataOrigin.EmptyTopOrigin origin)
				{
					return "Open Empty Data Table";
				}

				public override string Visit(DataOrigin.DataFunctionOrigin origin)
				{
					return "Datafunction invocation " + origin.ScriptOrFunctionName;
				}

				public override string Visit(DataOrigin.CustomDataFunctionOrigin origin)
				{
					return "Custom data function: " + origin.TypeIdentifier.Name;
				}

				public override string Visit(DataOrigin.CustomCalculationOrigin origin)
				{
					return "Custom calculation: '" + origin.TypeIdentifier.Name + "'";
				}

				public override string Visit(DataOrigin.CustomDataSourceOrigin origin)
				{
					return "Custom data source: '" + origin.FullTypeName + "'";
				}

				public override string Visit(DataOrigin.CustomDataTransformationOrigin origin)
				{
					return "Custom data transformation: '" + origin.FullTypeName + "'";
				}

				public override string Visit(DataOrigin.VirtualColumnProducerOrigin origin)
				{
					return "Virtual column producer: '" + origin.TypeIdentifierName + "'";
				}

				public override string Visit(DataOrigin.ApiDataRowReaderColumnOrigin origin)
				{
					return "API datarowreadercolumn ";
				}

				public override string Visit(DataOrigin.DatabaseDataSourceOrigin origin)
				{
					return "Database datasource with connectionstring: '" + origin.ConnectionString + "' and sql statement:'" + origin.SqlStatement + "'";
				}

				public override string Visit(DataOrigin.InformationLinkOrigin origin)
				{
					return "Informationlink with id: " + origin.Id.ToString();
				}

				public override string Visit(DataOrigin.SbdfInLibraryOrigin origin)
				{
					return "SBDF in library with id and path: " + origin.Id.ToString() + " " + origin.Path;
				}

				public override string Visit(DataOrigin.UnknownIDataReaderOrigin origin)
				{
					return "Unknown IDataReader of type: " + origin.FullTypeName;
				}

				public override string Visit(DataOrigin.UnknownDataReaderOrigin origin)
				{
					return "Unknown DataReader of type: " + origin.FullTypeName;
				}

				public override string Visit(DataOrigin.PersistenceOrigin origin)
				{
					return "Persisted data";
				}

				public override string Visit(FileDataOrigin.PathOrigin origin)
				{
					return " file of type " + origin.FullTypeName + " from path: " + origin.FilePath + " (IsCustom: " + origin.IsCustomExtension + ")";
				}

				public override string Visit(FileDataOrigin.ClipboardOrigin origin)
				{
					return " file of type " + origin.FullTypeName + " from clipboard (IsCustom: " + origin.IsCustomExtension + ")";
				}

				public override string Visit(FileDataOrigin.StreamOrigin origin)
				{
					return " file of type " + origin.FullTypeName + " from stream (IsCustom: " + origin.IsCustomExtension + ")";
				}

				public override string Visit(FileDataOrigin.UploadedOrigin origin)
				{
					return " file of type " + origin.FullTypeName + " from upload (IsCustom: " + origin.IsCustomExtension + ")";
				}
			}
		}
	}
}
