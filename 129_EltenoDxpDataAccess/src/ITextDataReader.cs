using System.Collections.Generic;
using System.IO;
using System.Threading;

using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Read raw text as ASCII encoding, intended for parsing small text files.
	/// </summary>
	[DataAccessApi]
	public interface ITextDataReader {

		/// <summary>
		/// Guesses schema for file.
		/// </summary>
		/// <param name="textDataStream">Stream over text data source.</param>
		/// <param name="settings">Settings for reader.</param>
		IEnumerable<DataColumnSchema> GuessSchema(Stream textDataStream, DataAccessTextDataReaderSettings settings);

		/// <summary>
		/// Loads a text file into an SBBI stream.
		/// </summary>
		/// <remarks>
		/// Parsing performance will be optimized if the column datatypes in <c>tableMetadata</c> are 
		/// specified as exactly the datatypes present in the text file.</remarks>
		/// <param name="textDataStream">Stream over text file containing the data.</param>
		/// <param name="settings">Reader settings.</param>
		/// <param name="tableMetadata">The table metadata to use when parsing.</param>
		/// <param name="resultWriter">Target where the loaded data is to be written. 
		/// <para>The <see cref="SbdfTableWriter"/> is used by the TextIdentifierAdapter.</para></param>
		/// <param name="cancellationToken">Allows loading to be cancelled.</param>
		DataReaderResult ReadData(Stream textDataStream, DataAccessTextDataReaderSettings settings, StdfTableMetadata tableMetadata,
			SbdfTableWriter resultWriter, CancellationToken cancellationToken);
	}
}
