using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions {
	/// <summary>
	/// Represents a (column, table) tuple, or just a plain column
	/// </summary>
	[Serializable]
	[PersistenceVersion(11, 0)]
	internal sealed class QualifiedName : IEquatable<QualifiedName>, System.Runtime.Serialization.ISerializable {
		readonly string columnName;
		readonly string tableName;

		/// <summary>
		/// Instantiate a QualifiedName object
		/// </summary>
		/// <param name="columnName">The name of the column</param>
		/// <param name="tableName">The name of the table</param>
		public QualifiedName(string columnName, string tableName = null) {
			this.columnName = columnName;
			// A null table is stored as an empty string, so an unqualified name always has an
			// empty TableName and never a null one.
			this.tableName = ConvertToEmptyStringIfNull(tableName);
		}

		/// <summary>
		/// Special constructor used for serialization. (Serialization constructor.)
		/// </summary>
		/// <param name="info">Serialized information.</param>
		/// <param name="context">Streaming context.</param>
		QualifiedName(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			columnName = info.GetString("columnName");
			// Old or foreign data may hold a null table name, so it is normalised the same way as
			// in the public constructor.
			tableName = ConvertToEmptyStringIfNull(info.GetString("tableName"));
		}


		/// <summary>
		/// Gets the column name
		/// </summary>
		public string Name {
			get { return columnName; }
		}

		/// <summary>
		/// Gets the table name
		/// </summary>
		public string TableName {
			get { return tableName; }
		}

		/// <summary>
		/// Gets if this qualified name is qualified
		/// </summary>
		public bool HasTableName {
			get { return !string.IsNullOrEmpty(tableName); }
		}

		/// <summary>
		/// Compares two QualifiedName objects
		/// </summary>
		/// <param name="left">The left side</param>
		/// <param name="right">The right side</param>
		/// <returns>True if left is equal to right otherwise false</returns>
		public static bool operator ==(QualifiedName left, QualifiedName right) {
			return object.Equals(left, right);
		}

		/// <summary>
		/// Compares two QualifiedName objects
		/// </summary>
		/// <param name="left">The left side</param>
		/// <param name="right">The right side</param>
		/// <returns>True if left is not equal to right otherwise false</returns>
		public static bool operator !=(QualifiedName left, QualifiedName right) {
			return !object.Equals(left, right);
		}

		/// <summary>
		/// Compares two QualifiedName objects
		/// </summary>
		/// <param name="obj">The other object (may be null).</param>
		/// <returns>True if this is equal to the other object otherwise false</returns>
		public override bool Equals(object obj) {
			return Equals(obj as QualifiedName);
		}

		/// <summary>
		/// Compares two QualifiedName objects
		/// </summary>
		/// <param name="other">The other object (may be null).</param>
		/// <returns>True if this is equal to the other object otherwise false</returns>
		public bool Equals(QualifiedName other) {
			// This uses the overloaded == operator, which goes to object.Equals and so checks for
			// null without recursing back into this method.
			if(other == null) {
				return false;
			}

			// Column names are compared ordinally; an empty table and a null table compare equal
			// because both are stored as an empty string.
			return
				this.columnName.EqualsOrdinal(other.columnName) &&
				HasTableName == other.HasTableName && TableName == other.TableName;
		}

		/// <summary>
		/// Compares this QualifiedName and another one, but ignores case
		/// </summary>
		/// <param name="other">The QualifiedName to comapre with</param>
		/// <returns>True if the QualifiedNames matches except for the casing</returns>
		public bool EqualsIgnoreCase(QualifiedName other) {
			if(other == null) {
				return false;
			}

			return
				this.columnName.Equals(other.columnName, StringComparison.OrdinalIgnoreCase) &&
				HasTableName == other.HasTableName && TableName.Equals(other.TableName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets the hashcode of the object
		/// </summary>
		/// <returns>the hashcode of the object</returns>
		public override int GetHashCode() {
			// The table name is hashed only when present, which matches Equals treating
			// unqualified names alike. Example: 37 * 17 + column hash.
			int hc = 37;
			hc = hc * 17 + this.columnName.GetHashCodeOrdinal();
			// Both hashes come from ordinal comparison, so they are consistent with Equals but not
			// with EqualsIgnoreCase; names that differ only in case may hash differently.
			if(HasTableName) {
				hc = hc * 17 + this.tableName.GetHashCodeOrdinal();
			}
			return hc;
		}

		/// <summary>
		/// Returns a string representation of the QualifiedName.
		/// </summary>
		/// <returns>If qualified, TableName.ColumnName, otherwise simply column name</returns>
		public override string ToString() {
			if(!HasTableName) {
				return columnName;
			}
			return tableName + "." + columnName;
		}

		/// <summary>
		/// Returns a string with the representation of this QualifiedName using <see cref="PrettyPrintContext.Default"/>.
		/// </summary>
		/// <returns>The pretty printed value.</returns>
		public string PrettyPrint() {
			StringBuilder builder = new StringBuilder();
			PrettyPrint(PrettyPrintContext.Default, builder);

			return builder.ToString();
		}

		/// <summary>
		/// Returns a string with the representation of this QualifiedName.
		/// </summary>
		/// <param name="context">The context to use for pretty printing.</param>
		/// <param name="resultStringBuilder">The string builder that should be used.</param>
		public void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder) {
			if(HasTableName) {
				// If table name exists and is not in excluded list, print it first.
				if(context.ExcludedQualifiedTableNames == null || !context.ExcludedQualifiedTableNames.Contains(tableName)) {
					context.AppendIdentifier(resultStringBuilder, tableName);
					resultStringBuilder.Append('.');
				}
			}
			// AppendIdentifier gets each part separately, so any escaping is applied to the table
			// and the column on their own rather than to the joined text.
			context.AppendIdentifier(resultStringBuilder, columnName);
		}

		/// <summary>
		/// Get object data for serialization.
		/// </summary>
		/// <param name="info">Serialized information.</param>
		/// <param name="context">Streaming context.</param>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			info.AddValue("columnName", columnName);
			info.AddValue("tableName", tableName);
		}

		/// <summary>
		/// Helper method to convert a string to empty string if it is null.
		/// </summary>
		/// <param name="name">The name to check.</param>
		/// <returns>Empty string if null, otherwise the given name.</returns>
		static string ConvertToEmptyStringIfNull(string name) {
			return name == null ? string.Empty : name;
		}
	}
}
