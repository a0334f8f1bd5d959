/*
 * Builds query text by fluent chaining. Select or ColumnExpression starts a fresh StringBuilder,
 * and every builder reached from it appends to that same buffer, so Query on any of them returns
 * the whole text written so far. Column expressions go through IColumnExpressionHost<T>: each
 * extension method first calls AboutToAddColumnExpression so the host can write a separator, then
 * appends its text, then calls ColumnExpressionAdded, whose return type decides which builder the
 * chain continues with. Function builders act as nested hosts: they write "name(" when created and
 * ")" once their last argument is added, then hand control back to the outer host.
 */
using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	[DoNotUseOutsideAssembly]
	internal static class SimplifiedQueryBuilder
	{
		/// <summary>
		/// Each read starts a new buffer that already holds "SELECT ", so two reads never share
		/// text.
		/// </summary>
		public static SelectBuilder Select
		{
			get
			{
				return new SelectBuilder(new StringBuilder());
			}
		}

		/// <summary>
		/// Each read starts an empty buffer with no clause prefix, so Query yields only the
		/// expression written into it.
		/// </summary>
		public static SingleColumnExpressionBuilder ColumnExpression
		{
			get
			{
				return new SingleColumnExpressionBuilder();
			}
		}

		#region Helper Methods

		// Constant

		public static T Constant<T, TValue>(this IColumnExpressionHost<T> h, TValue value, DataType dataType)
			where T : Builder
		{
			// Writes the formatted constant after any separator the host needs, then reports the
			// expression as finished to get the next builder.
			h.WriteConstantWithNoMetaData(value, dataType);
			return h.ColumnExpressionAdded();
		}

		public static T Constant<T, TValue>(this IColumnExpressionHost<T> h, TValue value, DataType dataType, CxxMetaDataId metaId)
			where T : Builder
		{
			// Same as the form above, except the metadata id follows the constant in brackets,
			// giving "<formatted value>[metaId]".
			h.WriteConstantWithNoMetaData(value, dataType);
			h.Builder.Append('[');
			h.Builder.Append(metaId.LowLevelRepresentation);
			h.Builder.Append(']');
			return h.ColumnExpressionAdded();
		}

		// LessThan

		public static FunctionBuilder2<T> LessThan<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			// Opens a two-argument call. Traced on a SelectBuilder, LessThan(dt).Column(c,
			// dt).Constant(5, dt) writes "name(" after the list's separator, then "[c]{Type}" with
			// no comma, then ", " and the formatted 5, then ")". The chain then goes on with a
			// SelectItemBuilder.
			return new FunctionBuilder2<T>(h, CxxMethodNames.LessThan(dataType));
		}

		// EqualTo

		public static FunctionBuilder2<T> Equal<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			return new FunctionBuilder2<T>(h, CxxMethodNames.Equal(dataType));
		}

		// Max

		public static FunctionBuilder1<T> Max<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			// Opens a one-argument call: "name(" is written now, and the single argument added to
			// the returned builder is followed by ")" before the chain returns to h.
			return new FunctionBuilder1<T>(h, CxxMethodNames.Max(dataType));
		}

		// Min

		public static FunctionBuilder1<T> Min<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			return new FunctionBuilder1<T>(h, CxxMethodNames.Min(dataType));
		}

		// NumericValue

		public static FunctionBuilder1<T> NumericValue<T>(this IColumnExpressionHost<T> h)
			where T : Builder
		{
			// Unlike the other functions, this name is chosen without a data type.
			return new FunctionBuilder1<T>(h, CxxMethodNames.NumericValue());
		}

		// Count

		public static FunctionBuilder1<T> Count<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			return new FunctionBuilder1<T>(h, CxxMethodNames.Count(dataType));
		}

		// IsNotNull

		public static FunctionBuilder1<T> IsNotNull<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			return new FunctionBuilder1<T>(h, CxxMethodNames.IsNotNull(dataType));
		}

		// IsNull

		public static FunctionBuilder1<T> IsNull<T>(this IColumnExpressionHost<T> h, DataType dataType)
			where T : Builder
		{
			return new FunctionBuilder1<T>(h, CxxMethodNames.IsNull(dataType));
		}

		// RowId

		public static T RowId<T>(this IColumnExpressionHost<T> h)
			where T : Builder
		{
			// Writes "name()" as one finished expression, so no argument builder is involved.
			return h.AddArgumentLessFunction(CxxMethodNames.RowId());
		}

		// BaseRowId

		public static T BaseRowId<T>(this IColumnExpressionHost<T> h)
			where T : Builder
		{
			return h.AddArgumentLessFunction(CxxMethodNames.BaseRowId());
		}

		// RowIndex

		public static T RowIndex<T>(this IColumnExpressionHost<T> h)
			where T : Builder
		{
			return h.AddArgumentLessFunction(CxxMethodNames.RowIndex());
		}

		// RowCount

		public static T RowCount<T>(this IColumnExpressionHost<T> h)
			where T : Builder
		{
			return h.AddArgumentLessFunction(CxxMethodNames.RowCount());
		}

		// Column

		public static T Column<T>(this IColumnExpressionHost<T> h, CxxColumnId columnId, DataType dataType)
			where T : Builder
		{
			// Writes the column as "[columnId]{TypeName}" after any separator the host needs.
			WriteColumnWithNoMetaData(columnId, dataType, h);
			return h.ColumnExpressionAdded();
		}

		public static T Column<T>(this IColumnExpressionHost<T> h, CxxColumnId columnId, DataType dataType, CxxMetaDataId metaId)
			where T : Builder
		{
			// The metadata id is appended right after the type, giving
			// "[columnId]{TypeName}[metaId]".
			WriteColumnWithNoMetaData(columnId, dataType, h);
			h.Builder.Append('[');
			h.Builder.Append(metaId.LowLevelRepresentation);
			h.Builder.Append(']');
			return h.ColumnExpressionAdded();
		}

		// As

		static public T As<T>(this IAsHost<T> h, string alias)
			where T : Builder
		{
			// Appends " AS [alias]" to the expression just written and returns the select builder,
			// so the next item or FROM can follow.
			var builder = h.Builder;
			builder.Append(" AS [");
			builder.Append(alias);
			builder.Append(']');
			return h.Add();
		}

		#endregion

		#region Implementation

		private static void WriteConstantWithNoMetaData<T, TValue>(this IColumnExpressionHost<T> h, TValue value, DataType dataType)
			where T : Builder
		{
			// The host hook must run before any text is written, because that is where a select
			// list or an argument list inserts its ", ".
			h.AboutToAddColumnExpression();
			var visitor = new CxxFormatConstantVisitor(value);
			h.Builder.Append(dataType.Accept(visitor));
		}

		static T AddArgumentLessFunction<T>(this IColumnExpressionHost<T> h, string name)
			where T : Builder
		{
			h.AboutToAddColumnExpression();

			h.Builder.Append(name);
			h.Builder.Append("()");

			return h.ColumnExpressionAdded();
		}

		static void WriteColumnWithNoMetaData<T>(CxxColumnId columnId, DataType dataType, IColumnExpressionHost<T> host)
			where T : Builder
		{
			// The separator comes first. The column is then written as its id in square brackets
			// followed by the data type name in braces.
			host.AboutToAddColumnExpression();
			host.Builder.Append('[');
			host.Builder.Append(columnId.LowLevelRepresentation);
			host.Builder.Append(']');

			host.Builder.Append('{');
			host.Builder.Append(dataType.Name);
			host.Builder.Append('}');
		}

		#endregion

		#region Builders

		internal abstract class Builder
		{
			/// <summary>
			/// Every builder in one chain receives this same instance and appends to it.
			/// </summary>
			private readonly StringBuilder m_builder;

			protected Builder(StringBuilder builder)
			{
				m_builder = builder;
			}

			/// <summary>
			/// Returns everything written to the shared buffer so far, whichever builder in the
			/// chain it is read from.
			/// </summary>
			public string Query
			{
				get
				{
					return m_builder.ToString();
				}
			}

			protected StringBuilder StringBuilder
			{
				get
				{
					return m_builder;
				}
			}
		}

		/// <summary>
		/// Hosts a lone expression: it writes no separators, and adding an expression returns this
		/// same builder.
		/// </summary>
		internal sealed class SingleColumnExpressionBuilder
			: Builder
			, IColumnExpressionHost<SingleColumnExpressionBuilder>
		{
			public SingleColumnExpressionBuilder()
				: base(new StringBuilder())
			{
			}

			StringBuilder IColumnExpressionHost<SingleColumnExpressionBuilder>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			SingleColumnExpressionBuilder IColumnExpressionHost<SingleColumnExpressionBuilder>.ColumnExpressionAdded()
			{
				return this;
			}

			void IColumnExpressionHost<SingleColumnExpressionBuilder>.AboutToAddColumnExpression()
			{
				// Nothing interesting can happen
			}
		}

		/// <summary>
		/// Writes "SELECT " when created and hosts the select-list items. Each finished item
		/// returns a SelectItemBuilder, from which an alias, the next item or the FROM clause can
		/// follow.
		/// </summary>
		internal sealed class SelectBuilder
			: Builder
			, IColumnExpressionHost<SelectItemBuilder>
		{
			/// <summary>
			/// Stays true until the first item is added. For example, items A, B and C come out as
			/// "A, B, C".
			/// </summary>
			private bool first;

			public SelectBuilder(StringBuilder builder)
				: base(builder)
			{
				this.first = true;
				builder.Append("SELECT ");
			}

			StringBuilder IColumnExpressionHost<SelectItemBuilder>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			public FromBuilder From(CxxTableId tableId)
			{
				return new FromBuilder(tableId, this.StringBuilder);
			}

			/// <summary>
			/// Each finished item yields a new SelectItemBuilder bound to this select builder and
			/// the same buffer.
			/// </summary>
			SelectItemBuilder IColumnExpressionHost<SelectItemBuilder>.ColumnExpressionAdded()
			{
				return new SelectItemBuilder(this, this.StringBuilder);
			}

			void IColumnExpressionHost<SelectItemBuilder>.AboutToAddColumnExpression()
			{
				this.AddCommaIfNecessary();
			}

			private void AddCommaIfNecessary()
			{
				if (this.first)
				{
					this.first = false;
				}
				else
				{
					this.StringBuilder.Append(", ");
				}
			}
		}

		internal sealed class SelectItemBuilder
			: Builder
			, IColumnExpressionHost<SelectBuilder>
			, IAsHost<SelectBuilder>
		{
			private readonly SelectBuilder selectBuilder;

			public SelectItemBuilder(SelectBuilder selectBuilder, StringBuilder builder)
				: base(builder)
			{
				this.selectBuilder = selectBuilder;
			}

			StringBuilder IAsHost<SelectBuilder>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			StringBuilder IColumnExpressionHost<SelectBuilder>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			public FromBuilder From(CxxTableId tableId)
			{
				return new FromBuilder(tableId, this.StringBuilder);
			}

			SelectBuilder IColumnExpressionHost<SelectBuilder>.ColumnExpressionAdded()
			{
				return this.selectBuilder;
			}

			/// <summary>
			/// Passes the call to the select builder so the list keeps one comma flag, and an item
			/// added from here still gets ", " before it.
			/// </summary>
			void IColumnExpressionHost<SelectBuilder>.AboutToAddColumnExpression()
			{
				((IColumnExpressionHost<SelectItemBuilder>)this.selectBuilder).AboutToAddColumnExpression();
			}

			SelectBuilder IAsHost<SelectBuilder>.Add()
			{
				return this.selectBuilder;
			}
		}

		internal sealed class FromBuilder
			: Builder
		{
			public FromBuilder(CxxTableId tableId, StringBuilder builder)
				: base(builder)
			{
				builder.Append(" FROM [");
				builder.Append(tableId.LowLevelRepresentation);
				builder.Append(']');
			}

			/// <summary>
			/// Each read writes " WHERE " again, so read it once per query.
			/// </summary>
			public WhereBuilder Where
			{
				get
				{
					return new WhereBuilder(this.StringBuilder);
				}
			}
		}

		internal sealed class WhereBuilder
			: Builder
			, IColumnExpressionHost<WhereBuilder>
		{
			public WhereBuilder(StringBuilder builder)
				: base(builder)
			{
				builder.Append(" WHERE ");
			}

			StringBuilder IColumnExpressionHost<WhereBuilder>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			WhereBuilder IColumnExpressionHost<WhereBuilder>.ColumnExpressionAdded()
			{
				return this;
			}

			/// <summary>
			/// No separator is written, so expressions added one after another are joined with
			/// nothing between them.
			/// </summary>
			void IColumnExpressionHost<WhereBuilder>.AboutToAddColumnExpression()
			{
				// Nothing to do ...
			}
		}

		internal abstract class ColumnExpressionBuilder<T>
			: Builder
			where T : Builder
		{
			protected ColumnExpressionBuilder(IColumnExpressionHost<T> host)
				: base(host.Builder)
			{
			}
		}

		internal abstract class FunctionBuilder<T> : ColumnExpressionBuilder<T>
			where T : Builder
		{
			/// <summary>
			/// Writes nothing and asks for no separator. It continues an argument list that is
			/// already open.
			/// </summary>
			protected FunctionBuilder(IColumnExpressionHost<T> host)
				: base(host)
			{
			}

			protected FunctionBuilder(string name, IColumnExpressionHost<T> host)
				: base(host)
			{
				host.AboutToAddColumnExpression();

				var b = host.Builder;
				b.Append(name);
				b.Append('(');
			}

			/// <summary>
			/// This form asks the host for a separator before writing "name[meta](", like the form
			/// without metadata.
			/// </summary>
			protected FunctionBuilder(string name, CxxMetaDataId metadataId, IColumnExpressionHost<T> host)
				: base(host)
			{
				host.AboutToAddColumnExpression();

				var b = host.Builder;
				b.Append(name);
				b.Append('[');
				b.Append(metadataId.LowLevelRepresentation);
				b.Append("](");
			}
		}

		/// <summary>
		/// Hosts the first argument of a two-argument call, then hands the second argument to a
		/// FunctionBuilder1 that closes the call.
		/// </summary>
		internal sealed class FunctionBuilder2<T>
			: FunctionBuilder<T>
			, IColumnExpressionHost<FunctionBuilder1<T>>
			where T : Builder
		{
			private readonly IColumnExpressionHost<T> host;
			private bool first;

			public FunctionBuilder2(IColumnExpressionHost<T> host, string name, CxxMetaDataId id)
				: base(name, id, host)
			{
				this.host = host;
				this.first = true;
			}

			public FunctionBuilder2(IColumnExpressionHost<T> host, string name)
				: base(name, host)
			{
				this.host = host;
				this.first = true;
			}

			/// <summary>
			/// Continues an open argument list. Because first is false, the next argument is
			/// preceded by ", ".
			/// </summary>
			public FunctionBuilder2(IColumnExpressionHost<T> host)
				: base(host)
			{
				this.host = host;
				this.first = false;
			}

			StringBuilder IColumnExpressionHost<FunctionBuilder1<T>>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			/// <summary>
			/// After the first argument, a FunctionBuilder1 over the same outer host takes the last
			/// argument and writes the ")".
			/// </summary>
			FunctionBuilder1<T> IColumnExpressionHost<FunctionBuilder1<T>>.ColumnExpressionAdded()
			{
				return new FunctionBuilder1<T>(this.host);
			}

			void IColumnExpressionHost<FunctionBuilder1<T>>.AboutToAddColumnExpression()
			{
				if (this.first)
				{
					this.first = false;
				}
				else
				{
					this.StringBuilder.Append(", ");
				}
			}
		}

		/// <summary>
		/// Hosts the final argument of a call. Once that argument is added, the call is closed and
		/// the chain returns to the outer host.
		/// </summary>
		internal sealed class FunctionBuilder1<T>
			: FunctionBuilder<T>
			, IColumnExpressionHost<T>
			where T : Builder
		{
			private readonly IColumnExpressionHost<T> host;
			private bool first;

			public FunctionBuilder1(IColumnExpressionHost<T> host, string name, CxxMetaDataId id)
				: base(name, id, host)
			{
				this.host = host;
				this.first = true;
			}

			public FunctionBuilder1(IColumnExpressionHost<T> host, string name)
				: base(name, host)
			{
				this.host = host;
				this.first = true;
			}

			/// <summary>
			/// FunctionBuilder2 uses this for the second argument. Because first is false, that
			/// argument is written after ", ".
			/// </summary>
			public FunctionBuilder1(IColumnExpressionHost<T> host)
				: base(host)
			{
				this.host = host;
				this.first = false;
			}

			StringBuilder IColumnExpressionHost<T>.Builder
			{
				get
				{
					return this.StringBuilder;
				}
			}

			T IColumnExpressionHost<T>.ColumnExpressionAdded()
			{
				// Closes the argument list, then reports the whole call to the outer host as one
				// finished expression. For nested calls this unwinds one level for each ")".
				this.StringBuilder.Append(')');
				return this.host.ColumnExpressionAdded();
			}

			void IColumnExpressionHost<T>.AboutToAddColumnExpression()
			{
				if (this.first)
				{
					this.first = false;
				}
				else
				{
					this.StringBuilder.Append(", ");
				}
			}
		}

		#endregion

		internal interface IAsHost<T>
			where T : Builder
		{
			StringBuilder Builder { get; }

			T Add();
		}

		/// <summary>
		/// Each expression writer calls AboutToAddColumnExpression, appends to Builder, then calls
		/// ColumnExpressionAdded once to get the next builder.
		/// </summary>
		internal interface IColumnExpressionHost<T>
			where T:Builder
		{
			StringBuilder Builder { get; }

			T ColumnExpressionAdded();

			void AboutToAddColumnExpression();
		}
	}
}
