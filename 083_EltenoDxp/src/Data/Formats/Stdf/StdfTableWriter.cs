using System;
using System.IO;
using System.Text;

using Elteno.Dxp.Data.Formats.Stdf.Private;
using ApiVersionAttribute = Elteno.Dxp.Data.Formats.Stdf.Private.ApiVersionAttribute;

namespace Elteno.Dxp.Data.Formats.Stdf
{
	/// <summary>
	/// Writes tables in Elteno data table format (STDF).
	/// </summary>
	[ApiVersion("3.1.0")]
	public sealed class StdfTableWriter: IDisposable
	{
		private TextWriter writer;
		private StdfTableMetadata metadata;
		private int columnIndex;
		private readonly string formatVersion;

		/// <summary>
		/// Initializes a new instance of the StdfTableWriter class that will
		/// write to the specified output stream and table metadata, using UTF8
		/// with byte order mark as text encoding. All other encodings are not
		/// supported (see overload).
		/// </summary>
		/// <param name="outputStream">The output stream.</param>
		/// <param name="metadata">The table metadata.</param>
		[ApiVersion("3.1.0")]
		public StdfTableWriter(Stream outputStream, StdfTableMetadata metadata):
			this (outputStream, metadata, new UTF8Encoding(true), "2.0")
		{
		}

		/// <summary>
		/// Initializes a new instance of the StdfTableWriter class that will
		/// write to the specified output stream using the specified
		/// table metadata and text encoding.
		/// </summary>
		/// <param name="outputStream">The output stream.</param>
		/// <param name="metadata">The table metadata.</param>
		/// <param name="encoding">The text encoding. Only UTF8 is supported.</param>
		[ApiVersion("3.1.0")]
		public StdfTableWriter(Stream outputStream, StdfTableMetadata metadata, Encoding encoding, string formatVersion)
		{
			Robustness.ValidateNotNull("outputStream", outputStream);
			Robustness.ValidateNotNull("metadata", metadata);
			Robustness.ValidateNotNull("encoding", encoding);
			Robustness.ValidateNotNull("formatVersion", formatVersion);

			// Subclasses of UTF8Encoding also pass this check.
			if (!(encoding is UTF8Encoding))
				throw Robustness.ArgumentException("UTF8 (with or without BOM) is the only supported encoding.");

			if (formatVersion == "1.0")
			{
				// Version 1.0 requires the Byte Order mark.
				byte[] utf8BOMPreamble = encoding.GetPreamble();
				if (utf8BOMPreamble == null || utf8BOMPreamble.Length == 0)
					throw Robustness.ArgumentException("UTF8 with BOM must be used for version 1.0");
			}
			else if (formatVersion != "2.0")
			{
				throw Robustness.ArgumentException("Unrecognized format version: {0}", formatVersion);
			}

			this.formatVersion = formatVersion;
			// The writer owns this StreamWriter, so Close also closes the output stream.
			this.writer = new StreamWriter(outputStream, encoding);
			this.metadata = metadata;

			this.columnIndex = 0;

			WriteHeader();
			WriteMetadata();
		}

		/// <summary>
		/// Initializes a new instance of the StdfTableWriter class that will
		/// write to the specified output stream using the specified
		/// table metadata and text encoding.
		/// </summary>
		/// <param name="writer">The text writer.</param>
		/// <param name="metadata">The table metadata.</param>
		internal StdfTableWriter(TextWriter writer, StdfTableMetadata metadata, string formatVersion, bool writeHeaderAndMetadata = true)
		{
			Robustness.ValidateNotNull("writer", writer);
			Robustness.ValidateNotNull("metadata", metadata);
			Robustness.ValidateNotNull("formatVersion", formatVersion);

			this.formatVersion = formatVersion;
			this.writer = writer;
			this.metadata = metadata;

			this.columnIndex = 0;

			if (writeHeaderAndMetadata)
			{
				WriteHeader();
				WriteMetadata();
			}
		}

		/// <summary>
		/// Writes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <remarks>
		/// Value must be one of the supported types of STDF
		/// or null. Exceptions will be raised if the value fails
		/// to be converted to a string, or you try to output too
		/// many values on one row.
		/// </remarks>
		[ApiVersion("3.1.0")]
		public void WriteValue(object value)
		{
			// With zero columns no row can be written at all, since WriteLine's count check would
			// otherwise allow empty rows.
			if (this.metadata.Columns.Count > 0)
			{
				if (this.columnIndex >= this.metadata.Columns.Count)
					throw Robustness.InvalidOperationException("Too many values on one row (perhaps caused by a missing WriteLine).");

				// Get the proper data type from the current column index
				StdfValueType dataType = this.metadata.Columns[this.columnIndex].DataType;
				this.writer.Write(dataType.FormatValue(value));
				// Every value, including the last of the row, is followed by ';', matching the
				// reader's semicolon-terminated values.
				this.writer.Write(";");
				this.columnIndex++;
			}
			else
			{
				throw Robustness.InvalidOperationException("Cannot add row values to a table without columns.");
			}
		}
		
		/// <summary>
		/// Finishes the current line and advances the writer to a new line.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void WriteLine()
		{
			// Output a new line
			if (this.columnIndex == this.metadata.Columns.Count)
			{
				this.writer.Write("\r\n");
				this.columnIndex = 0;
			}
			else
			{
				throw Robustness.InvalidOperationException("Incomplete row, cannot perform WriteLine.");
			}
		}

		/// <summary>
		/// Clears all the buffers for the current line.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Flush()
		{
			if (this.writer != null)
			{
				this.writer.Flush();
			}
		}

		/// <summary>
		/// Closes the text writer and disposes any associated resources.
		/// </summary>
		/// <remarks>This method also performs any final flushing,
		/// pending changes are guaranteed to be written to the target
		/// output stream.</remarks>
		[ApiVersion("3.1.0")]
		public void Close()
		{
			if (this.writer != null)
			{
				this.writer.Close();

				// Set all references to null so that the garbage collector 
				// can free memory.
				this.writer = null;
				this.metadata = null;
			}
		}

		/// <summary>
		/// Cleans up the resources used by this object.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Dispose(bool disposing)
		{
			if (disposing && writer != null)
			{
				Close();
			}
		}

		private void WriteHeader()
		{
			// Header
			this.writer.Write("\\! filetype=Elteno.DataFormat.Text; version=" + this.formatVersion + ";\r\n");
		}

		private void WriteMetadata()
		{
			// Table meta data
			if (this.formatVersion == "2.0")
			{
				foreach (var property in this.metadata)
					WriteMetadataPropertyHeader(property, "Table");

				if (this.metadata.Columns.Count > 0)
				{
					// One metadata row per column property is written in the same order as the
					// headers, because the reader pairs rows with declared properties by position.
					StdfColumnMetadata columnMetadataProperties = this.metadata.GetAllColumnProperties();

					// The new STDF format 2.0 contains all the column metadata
					// as a large range of headers with categories.
					foreach (var property in columnMetadataProperties)
						WriteMetadataPropertyHeader(property, "Column");

					foreach (var property in columnMetadataProperties)
					{
						foreach (StdfColumnMetadata columnMetadataProperty in this.metadata.Columns)
						{
							StdfMetadataProperty foundProp;

							// Write out data for the columns that have this property.
							writer.Write(property.ValueType.FormatValue(
								columnMetadataProperty.TryGetProperty(property.Name, out foundProp) ? foundProp.Value : null) + ";");
						}
						writer.Write("\r\n");
					}
				}
			}
			else if (this.formatVersion == "1.0")
			{
				// In old format version 1.0 we must specify
				// the Name and DataType metadata properties
				// for all columns.
				if (this.metadata.Columns.Count > 0)
				{

					var allColumns = this.metadata.GetAllColumnProperties();
					// Only Name and DataType rows are written for 1.0, in the order
					// GetAllColumnProperties returns them; the reader expects Name first.
					foreach (var property in allColumns)
					{
						// In old format version 1.0 we only allow these properties.
						if (property.Name == "Name")
						{
							foreach (StdfColumnMetadata columnMetadata in this.metadata.Columns)
							{
								writer.Write(StdfValueType.String.FormatValue(columnMetadata.Name) + ";");
							}
							writer.Write("\r\n");
						}
						else if (property.Name == "DataType")
						{
							foreach (StdfColumnMetadata columnMetadata in this.metadata.Columns)
							{
								var typeName = columnMetadata.DataType.TypeNameInStdfVersionOne;
								writer.Write(typeName + ";");
							}
							writer.Write("\r\n");
						}
					}
				}
			}
			else
			{
				throw Robustness.InvalidOperationException("Unexpected format version: {0}", this.formatVersion);
			}
		}

		private void WriteMetadataPropertyHeader(StdfMetadataProperty property, string categoryTag)
		{
			string name = StdfValueType.String.FormatValue(property.Name);

			writer.Write("\\! property=" + name + "; category=" + categoryTag + "; type=" + property.ValueType.TypeName + ";");

			// Column property headers carry no value; the reader parses a value only for the Table
			// category.
			if (property.Value != null)
			{
				string formattedValue = property.ValueType.FormatValue(property.Value);
				writer.Write(" value=" + formattedValue + ";");
			}

			writer.Write("\r\n");
		}
	}
}
