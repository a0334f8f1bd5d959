using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Elteno.Dxp.Data.Formats.Stdf.Private;
using ApiVersionAttribute = Elteno.Dxp.Data.Formats.Stdf.Private.ApiVersionAttribute;

namespace Elteno.Dxp.Data.Formats.Stdf
{
	/// <summary>
	/// Reads Elteno data table format (STDF) files.
	/// </summary>
	[ApiVersion("3.1.0")]
	public sealed class StdfTableReader: IDisposable
	{
		private Stream inputStream;		// Input stream, used to reset reader. Will be null if this object was not constructed with a stream.
		private TextReader reader;
		private string formatVersion;
		private StdfTableMetadata metadata;
		private string buffer = string.Empty;
		private int columnIndex;
		private int columnOffset;
		private int rowIndex;
		private bool allowMultilineBlobs;
		private StdfValueType[] dataTypes;		// Caching the data types for each column in an aray to save an evaluation per value read.

		/// <summary>
		/// Initalizes a new instance of the StdfTableReader class that uses the
		/// specified stream.
		/// </summary>
		/// <param name="inputStream">The stream containing the STDF data.
		/// The stream must be encoded using UTF8 (with or without BOM).</param>
		[ApiVersion("3.1.0")]
		public StdfTableReader(Stream inputStream)
		{
			Robustness.ValidateNotNull("inputStream", inputStream);

			// The StreamReader is created without BOM detection, so SkipUtf8Bom must consume any
			// byte order mark itself before the header is matched.
			var streamReader = new StreamReader(inputStream, Encoding.UTF8, false);
			SkipUtf8Bom(streamReader);

			this.inputStream = inputStream;
			this.reader = streamReader;

			ReadHeaderAndMetadata();
		}

		/// <summary>
		/// Initalizes a new instance of the StdfTableReader class that reads from the
		/// specified TextReader.
		/// </summary>
		/// <param name="reader">The text reader containing the STDF data.</param>
		internal StdfTableReader(TextReader reader)
		{
			Robustness.ValidateNotNull("reader", reader);

			this.reader = reader;
			ReadHeaderAndMetadata();
		}

		/// <summary>
		/// Gets the table metadata for the STDF data.
		/// </summary>
		/// <returns>A table metadata.</returns>
		[ApiVersion("3.1.0")]
		public StdfTableMetadata TableMetadata
		{
			get { return this.metadata; }
		}

		/// <summary>
		/// Gets the number of columns in the read STDF table.
		/// </summary>
		/// <returns>The column count.</returns>
		[ApiVersion("3.1.0")]
		public int ColumnCount
		{
			get { return this.metadata.Columns.Count; }
		}

		/// <summary>
		/// Tries to parse a STDF header line from the specified file.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns>True if the header line was recognized; false otherwise.</returns>
		[ApiVersion("3.1.0")]
		public static bool TryParseHeaderLine(string filePath)
		{
			TextReader reader = null;
			try
			{
				reader = new StreamReader(File.OpenRead(filePath));
				return TryParseFormatHeader(reader);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Tries to parse a STDF format header from the specified text reader object.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>True if the format header was recognized; false otherwise.</returns>
		/// <remarks>
		/// If true this function has consumed the first line of the text.
		/// If false the reader will be in an undefined state.
		/// </remarks> 
		[ApiVersion("3.1.0")]
		public static bool TryParseFormatHeader(TextReader reader)
		{
			Robustness.ValidateNotNull("reader", reader);

			// The header is matched character by character; after the first character, white space
			// anywhere in the input is skipped, so "\! filetype=..." as written by the writer
			// still matches this unspaced prefix.
			string formatHeaderPrefix = "\\!filetype=Elteno.DataFormat.Text;";
			int pos = 0;
			do
			{
				int ch = reader.Read();
				if (ch == -1)
				{
					return false;
				}
				else if (char.IsWhiteSpace((char)ch) && pos > 0)
				{
					// Skip all white space
					continue;
				}
				else if ((char)ch != formatHeaderPrefix[pos])
				{
					return false;
				}
				pos++;
			}
			while (pos < formatHeaderPrefix.Length);

			return true;
		}


		/// <summary>
		/// Reads the next value from the STDF data.
		/// </summary>
		/// <returns>An object containing the parsed value.</returns>
		/// <remarks>This method reads the value and advances the reader. </remarks>
		[ApiVersion("3.1.0")]
		public object ReadValue()
		{
			if (reader == null)
				throw Robustness.ObjectDisposedException("This table reader instance has been closed.");

			if (this.columnIndex >= this.ColumnCount)
				throw Robustness.InvalidOperationException("Passed the end of a row (have you forgotten to call ReadLine?)");

			if (this.columnIndex == 0)
			{
				while (true)
				{
					columnOffset = 0;
					rowIndex++;

					if (allowMultilineBlobs)
						buffer = ReadMultiline(reader, this.ColumnCount);
					else
						buffer = ReadLine(reader);

					// Blank and comment lines between data rows are skipped but still counted in
					// rowIndex, so error messages report physical row numbers.
					if (IsBlankLine(buffer))
					{
						// An empty line at end of input means no more rows and null is returned; a
						// whitespace-only line is skipped instead.
						if (buffer.Length == 0 && reader.Peek() == -1)
							return null; // No more data

						continue;
					}

					// Skip comment lines
					if (IsCommentLine(buffer))
						continue;

					break;
				}

				if (IsHeaderLine(buffer))
					throw Robustness.FormatException("Unexpected header line among the data rows, at row number {0}.", rowIndex + 1);
			}

			StdfValueType dataType = dataTypes[columnIndex];
            object value;
			// The value runs up to the next unescaped ';', so every value, including the last of
			// the row, must be terminated by a semicolon.
			if (TryParseValueString(buffer, ref columnOffset, dataType, out value))
			{
				this.columnIndex++;
				return value;
			}

			// The row and position are reported 1-based.
			throw Robustness.FormatException("Failed to parse data value on row {0}, at position {1}.", rowIndex + 1, columnOffset + 1);
		}

		/// <summary>
		/// Read the next line in the STDF data file.
		/// </summary>
		/// <remarks>All values of a row must be read, before haveing
		/// a call to ReadLine. Otherwise an InvalidOperationException is thrown.</remarks>
		[ApiVersion("3.1.0")]
		public void ReadLine()
		{
			if (reader == null)
				throw Robustness.ObjectDisposedException("This table reader instance has been closed.");

			if (this.columnIndex < this.ColumnCount)
				throw Robustness.InvalidOperationException("ReadLine must only be called at the end of a row.");

			try
			{
				// After the last value only white space may remain on the line, otherwise the row
				// holds extra data.
				ParseTrailingWhiteSpace(buffer, columnOffset);
			}
			catch (FormatException e)
			{
				throw Robustness.FormatException("Row {0}: {1}", rowIndex + 1, e.Message);
			}

			this.columnIndex = 0;
		}

		/// <summary>
		/// Closes the stream and releases all associated with the reader.
		/// </summary>
		/// <remarks>This method is double dispose safe.</remarks>
		[ApiVersion("3.1.0")]
		public void Close()
		{
			if (reader != null)
			{
				reader.Close();

				// Set all references to null so that the garbage collector 
				// can free memory.
				inputStream = null;
				reader = null;
				buffer = null;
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

		/// <summary>
		/// Resets the state of the reader.
		/// </summary>
		/// <remarks>
		/// This function resets the reader to the beginning of the input stream
		/// and reads the header line and all metadata.
		/// Calling this function does not close the input stream.
		/// </remarks>
		[ApiVersion("3.1.0")]
		public void Reset()
		{
			// Only instances built from a Stream keep inputStream, so the TextReader constructor
			// and Close both make Reset fail here.
			if (inputStream == null)
				throw Robustness.ObjectDisposedException("The stream has been closed, cannot perform Reset.");

			if (!inputStream.CanSeek)
				throw Robustness.InvalidOperationException("The input stream in not seekable, cannot perform Reset.");

			// A new StreamReader is required because the old one may have buffered data past the
			// current stream position.
			inputStream.Seek(0, SeekOrigin.Begin);
			StreamReader streamReader = new StreamReader(inputStream, Encoding.UTF8, false);
			SkipUtf8Bom(streamReader);
			this.reader = streamReader;

			this.rowIndex = 0;
			ReadHeaderAndMetadata();
			return;
		}

		internal static StdfMetadataProperty ParseMetadataHeaderLine(string buffer, out string category)
		{
			string valueString, name;
			StdfValueType valueType;

			// Start reading just after the header line prefix
			int pos = "\\!".Length;

			// property = <name>
			pos = StdfTableReader.ParseAssignment(buffer, pos, "property", out name);
			string unquotedName;
			if (!ValueFormatter.TryParseString(name, out unquotedName))
				throw Robustness.FormatException("Unparseable property name: {0}", name);
			name = unquotedName;

			// category = 'Table' | 'Column
			pos = StdfTableReader.ParseAssignment(buffer, pos, "category", out category);
			if (category != "Table" && category != "Column")
				throw Robustness.FormatException("Unrecognized property category: {0}.", category);

			// type = <type>
			pos = StdfTableReader.ParseAssignment(buffer, pos, "type", out valueString);
			try
			{
				valueType = StdfValueType.GetValueType(valueString);
			}
			catch (ArgumentException)
			{
				throw Robustness.FormatException("Unrecognized property type: {0}.", valueString);
			}

			// value = <value>
			object value = null;
			if (category == "Table")
			{
				pos = StdfTableReader.ParseAssignment(buffer, pos, "value", out valueString);
				if (!valueType.TryParseValue(valueString, out value))
					throw Robustness.FormatException("Could not parse value of property {0}.", name);
			}

			// parse and discard trailing white space
			if (!TryParseTrailingWhiteSpace(buffer, pos))
				throw Robustness.FormatException("Unrecognized end of metadata header line.");

			return new StdfMetadataProperty(name, valueType, value);
		}

		internal static IList<object> ParseColumnMetadataRow(string buffer, StdfValueType valueType)
		{
			List<object> list = new List<object>();
			int ofs = 0;
			object value;
			while (StdfTableReader.TryParseValueString(buffer, ref ofs, valueType, out value))
				list.Add(value);

			// Verify that there are no unparseable characters before end of line
			if (!StdfTableReader.TryParseTrailingWhiteSpace(buffer, ofs))
				throw Robustness.FormatException("Could not parse column metadata values.");

			return list;
		}

		/// <summary>
		/// A backslash escapes the next character, so "\;" does not end the value; the escape is
		/// kept in the substring and left to the value type to interpret. Returns false when no
		/// terminating ';' is found, which ParseColumnMetadataRow uses to detect the end of the
		/// row.
		/// </summary>
		internal static bool TryParseValueString(string buffer, ref int offset, StdfValueType valueType, out object value)
		{
			int pos = offset;
			int end = -1;
			bool escaped = false;
			while (pos < buffer.Length)
			{
				char ch = buffer[pos];
				if (escaped)
				{
					escaped = false;
				}
				else if (ch == '\\')
				{
					escaped = true;
				}
				else if (ch == ';')
				{
					end = pos;
					break;
				}
				pos++;
			}

			if (end != -1)
			{
				string valueString = buffer.Substring(offset, end - offset);
				// Offset moves past the separator even when the value then fails to parse.
				offset = end + 1;
                return valueType.TryParseValue(valueString, out value);
			}

			value = null;
			return false;
		}

		internal static string ParseHeaderLine(TextReader reader)
		{
			if (!TryParseFormatHeader(reader))
				throw Robustness.FormatException("Unrecognized format header (might be an encoding issue).");

			// TryParseFormatHeader stops just after "Text;", so the rest of that same first line
			// holds the version assignment.
			return ParseFormatVersion(ReadLine(reader));
		}

		internal static string ParseFormatVersion(string buffer)
		{
			string formatVersion;

			int pos = ParseAssignment(buffer, 0, "version", out formatVersion);
			if (formatVersion != "1.0" && formatVersion != "2.0")
				throw Robustness.FormatException("Unrecognized STDF format version: {0}.", formatVersion);

			ParseTrailingWhiteSpace(buffer, pos);

			return formatVersion;
		}

		internal static int ParseAssignment(string buffer, int offset, string expectedLeft, out string right)
		{
			if (string.IsNullOrWhiteSpace(expectedLeft))
				throw Robustness.FormatException("Empty left hand side of assignment.");

			// trim beginning white spaces
			while (char.IsWhiteSpace(buffer[offset]))
				offset++;

			// Clamped so a short buffer yields a shorter string for the error message instead of
			// an out-of-range exception.
			string left = buffer.Substring(offset, Math.Min(expectedLeft.Length, buffer.Length - offset));
			if (!string.Equals(expectedLeft, left, StringComparison.Ordinal))
				throw Robustness.FormatException("Expected left hand side of assignment '{0}', found '{1}'.", expectedLeft, left);

			offset += expectedLeft.Length;

			// trim beginning white spaces
			while (offset < (buffer.Length - 1) && char.IsWhiteSpace(buffer[offset]))
				offset++;

			if (buffer[offset] != '=')
				throw Robustness.FormatException("Expected '{0}' found '{1}'.", '=', buffer[offset]);

			offset++;

			// trim beginning white spaces
			while (offset < buffer.Length && char.IsWhiteSpace(buffer[offset]))
				offset++;

			int end = -1;
			int pos = offset;
			bool escaped = false; // Previous character?
			while (pos < buffer.Length)
			{
				char ch = buffer[pos];
				if (escaped)
				{
					escaped = false;
				}
				else if (ch == '\\')
				{
					escaped = true;
				}
				else if (ch == ';')
				{
					end = pos;
					break;
				}
				pos++;
			}

			if (end != -1)
			{
				// Trim trailing white space (if any)
				int newEnd = end - 1;
				// Trailing white space before ';' is trimmed, e.g. "version = 2.0 ;" yields "2.0".
				while (newEnd > offset && char.IsWhiteSpace(buffer[newEnd]))
					newEnd--;

				if (newEnd >= offset)
					right = buffer.Substring(offset, newEnd - offset + 1);
				else
					throw Robustness.FormatException("Empty right hand side of assignment.");
			}
			else
			{
				throw Robustness.FormatException("Could not parse assignment (did you forget a semicolon?)");
			}

			// Returns the index just past the ';', where the next assignment or trailing white
			// space begins.
			return end + 1; // skip end separator		
		}

		internal static void ParseTrailingWhiteSpace(string buffer, int offset)
		{
			for (int i = offset; i < buffer.Length; i++)
				if (!char.IsWhiteSpace(buffer[i]))
					throw Robustness.FormatException("Expected CRLF, found: '{0}'", buffer[i]);
		}

		internal static bool TryParseTrailingWhiteSpace(string buffer, int offset)
		{
			for (int i = offset; i < buffer.Length; i++)
				if (!char.IsWhiteSpace(buffer[i]))
					return false;

			return true;
		}

		internal static void SkipUtf8Bom(TextReader reader)
		{
			// These three chars are the UTF8 BOM bytes as they appear when read one char per byte;
			// if the first char is not the header's backslash, exactly these three must follow or
			// the input is rejected.
			string utf8BOM = "\u00EF\u00BB\u00BF";
			if (reader.Peek() != '\\')
			{
				for (int i = 0; i < utf8BOM.Length; i++)
				{
					if (reader.Read() != utf8BOM[i])
						throw Robustness.FormatException("UTF8 byte order mark expected.");
				}
			}
		}

		internal static string ReadLine(TextReader reader)
		{
			StringBuilder builder = new StringBuilder();
			bool done = false;
			while (!done)
			{
				int ch = reader.Read();
				if (ch == -1)
				{
					if (!IsBlankLine(builder.ToString()))
						throw Robustness.FormatException("Line terminated by EOF. CRLF expected.");
					break;
				}
				else if (ch == '\r')
				{
					ch = reader.Read();
					if (ch == '\n')
						break;
					throw Robustness.FormatException("CR must be followed by LF.");
				}
				else if (ch == '\n')
				{
					throw Robustness.FormatException("LF must be preceded by CR.");
				}
				else
				{
					builder.Append((char)ch);
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// A row ends only at a CRLF seen once the semicolon count equals the column count; an
		/// earlier CRLF is kept inside the value as the two characters backslash-r-backslash-n.
		/// Semicolons are counted even when escaped.
		/// </summary>
		internal static string ReadMultiline(TextReader reader, int columnCount)
		{
			StringBuilder builder = new StringBuilder();
			int semicolonCount = 0;
			bool done = false;
			while (!done)
			{
				int ch = reader.Read();
				if (ch == -1)
				{
					if (!IsBlankLine(builder.ToString()))
						throw Robustness.FormatException("Line terminated by EOF. CRLF expected.");
					break;
				}
				else if (ch == '\r')
				{
					ch = reader.Read();
					if (ch == '\n')
					{
						if (semicolonCount == columnCount)
						{
							// This was really the end of the line
							break;
						}

						// This was a newline inside a multiline blob
						builder.Append(@"\r\n");
					}
					else
						throw Robustness.FormatException("CR must be followed by LF.");
				}
				else if (ch == '\n')
				{
					throw Robustness.FormatException("LF must be preceded by CR.");
				}
				else if (ch == ';')
				{
					// Count the column separators
					semicolonCount++;

					// Preserve format
					builder.Append(';');
				}
				else
				{
					builder.Append((char)ch);
				}
			}

			return builder.ToString();
		}

		internal static bool IsBlankLine(string buffer)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				if (!char.IsWhiteSpace(buffer[i]))
					return false;
			}
			return true;
		}

		internal static bool IsHeaderLine(string buffer)
		{
			string prefix = "\\!";
			if (buffer.Length >= prefix.Length)
			{
				for (int i = 0; i < prefix.Length; i++)
				{
					if (buffer[i] != prefix[i])
						return false;
				}
				return true;
			}
			return false;
		}

		internal static bool IsCommentLine(string buffer)
		{
			string prefix = "\\*";
			if (buffer.Length >= prefix.Length)
			{
				for (int i = 0; i < prefix.Length; i++)
				{
					if (buffer[i] != prefix[i])
						return false;
				}
				return true;
			}
			return false;
		}

		internal void Dispose(bool disposing)
		{
			if (disposing && reader != null)
			{
				Close();
			}
		}

		// First sets up object state and then 
		// parses the heder line and the metadata lines
		private void ReadHeaderAndMetadata()
		{
			// Resetting the counters here lets Reset reuse this method on a fresh reader.
			this.rowIndex = 0;
			this.columnIndex = 0;

			this.formatVersion = StdfTableReader.ParseHeaderLine(this.reader);

			var tableProperties = new List<StdfMetadataProperty>();
			var columnProperties = new List<StdfMetadataProperty>();
			// Header lines are read until the first non-header, non-blank, non-comment line; that
			// line stays in buffer and is the first column metadata row.
			while (this.reader.Peek() != (int)-1)
			{
				this.rowIndex++;
				this.buffer = StdfTableReader.ReadLine(this.reader);
				if (StdfTableReader.IsCommentLine(this.buffer)
					|| StdfTableReader.IsBlankLine(this.buffer))
				{
					// Skip these lines
					continue;
				}
				if (StdfTableReader.IsHeaderLine(this.buffer))
				{
					if(this.formatVersion == "1.0")
						throw Robustness.FormatException("STDF version 1.0 can have only one header line.");

					string category;
					var property = StdfTableReader.ParseMetadataHeaderLine(this.buffer, out category);
					if (category == "Table")
						tableProperties.Add(property);
					else
						columnProperties.Add(property);
				}
				else
				{
					// This is the first row of data
					break;
				}
			}

			if (this.formatVersion == "1.0")
			{
				// Set up a list of standard names/types for mandatory column properties
				// Always the same, must be the first property of a legal STDF 1.0 file.
				columnProperties.Add(new StdfMetadataProperty("Name", StdfValueType.String, null));
				columnProperties.Add(new StdfMetadataProperty("DataType", StdfValueType.String, null));
			}
			else
			{
				// Just for 2.0
				var correctStart = false;
				// In 2.0 Name and DataType must be the last two declared column properties, as
				// String.
				if (columnProperties.Count >= 2)
				{
					StdfMetadataProperty prop1 = columnProperties[columnProperties.Count - 2];
					StdfMetadataProperty prop2 = columnProperties[columnProperties.Count - 1];
					if (prop1.Name == "Name" && prop1.ValueType == StdfValueType.String &&
						prop2.Name == "DataType" && prop2.ValueType == StdfValueType.String)
					{
						correctStart = true;
					}
				}
				if (!correctStart)
					throw Robustness.FormatException("The Name and DataType properties are not properly declared of are defined in the wrong order.");
			}

			var builder = new StdfTableMetadataBuilder();
			// Add table properties
			foreach (var tableProperty in tableProperties)
				builder.AddProperty(tableProperty);

			// We have a number of column properties, each _defined_ e.g. 'DataType'. 
			// Each property has a column value per table column.
			var allColumns = true;
			foreach(var columnProperty in columnProperties)
			{
				// For the first property the line already in buffer is used; an empty line or a
				// header there means no column rows follow and reading stops.
				if(allColumns)
				{
					// I have already read the first value for the next property.
					if(this.buffer.Length == 0)
						break; // No more columns, done reading metadata

					if(IsHeaderLine(this.buffer))
						break; // Next metadata property, break here too!
				}

				if(!allColumns || StdfTableReader.IsCommentLine(buffer) || IsBlankLine(buffer))
				{
					var foundData = false;
					while(this.reader.Peek() != (int)-1)
					{
						this.rowIndex++;

						// We automatically skip comment's blank lines
						this.buffer = StdfTableReader.ReadLine(this.reader);
						if(!StdfTableReader.IsCommentLine(this.buffer) && !IsBlankLine(this.buffer))
						{
							if(IsHeaderLine(buffer))
								throw Robustness.FormatException("Unexpected header line.");
							foundData = true;
							break;
						}
					}

					if(!foundData || this.buffer.Length == 0)
						throw Robustness.FormatException("Unexpected EOF while reading column metadata.");
				}

				var columnValues = StdfTableReader.ParseColumnMetadataRow(this.buffer, columnProperty.ValueType);
				// The first metadata row fixes the column count; every later row must give the
				// same number of values.
				if(allColumns)
				{
					// Set up the columns from the first column property
					for (int i = 0; i < columnValues.Count; i++)
						builder.AddColumn(new StdfColumnMetadata());

					allColumns = false; // First iteration only
				}
				else
				{
					// Verify that we got the number of values that were expected.
					if(builder.Columns.Count != columnValues.Count)
						throw Robustness.FormatException("Unexpected number of metadata values.");
				}

				for(int i = 0 ; i < columnValues.Count; i++)
				{
					//Ignore null values, it's the same as missing values
					if(columnValues[i] != columnProperty.ValueType.NullValue)
						builder.Columns[i].AddProperty(new StdfMetadataProperty(columnProperty.Name, columnProperty.ValueType, columnValues[i]));
				}
			}

			// Already read the (first) line with data at this point!
			try
			{
				this.metadata = builder.Build();
			}
			catch(ArgumentException e)
			{
				throw Robustness.FormatException("Invalid metadata: {0}", e.Message);
			}

			// Multiline blobs allowed in version 1.0 only
			this.allowMultilineBlobs = false;
			// Multiline values are only reassembled for 1.0 files with at least one Binary column.
			if (this.formatVersion == "1.0")
			{
				foreach (var column in this.metadata.Columns)
				{
					if (column.DataType == StdfValueType.Binary)
					{
						// This column contains multiline blob data
						this.allowMultilineBlobs = true;
						break;
					}
				}
			}

			if(this.formatVersion == "1.0" && !this.metadata.IsVersionOneCompatible)
				throw Robustness.FormatException("The file contains column types that are not supported in version 1.0.");

			// Column types are cached so ReadValue avoids a metadata lookup per value.
			this.dataTypes = new StdfValueType[this.metadata.Columns.Count];
			for(int i = 0 ; i < this.metadata.Columns.Count ; i++)
				this.dataTypes[i] = this.metadata.Columns[i].DataType;
		}
	}
}
