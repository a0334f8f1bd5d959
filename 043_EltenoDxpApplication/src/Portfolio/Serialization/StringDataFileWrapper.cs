/*
 * Acts as a file backed by a byte array. Reads come from bytes encoded at construction as UTF-8
 * with a byte order mark, and writes go to a memory stream whose every Flush replaces the stored
 * bytes. GetDataAsString decodes the bytes, dropping the mark and throwing on invalid UTF-8.
 */
using System;
using System.IO;
using System.Text;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	internal class StringDataFileWrapper : FileWrapperAdapter
	{
		private byte[] data;

		/// <summary>
		/// With only a description there is no data, so OpenRead and GetDataAsString fail until a
		/// write has been flushed.
		/// </summary>
		public StringDataFileWrapper( string dataDescription )
		{
			DataDescription = dataDescription;
		}

		public StringDataFileWrapper( string stringData, string dataDescription ) : this( dataDescription )
		{
			byte[] newData = GetDataBytesFromString(stringData);
			data = newData;
		}

		public override string Description
		{
			get { return DataDescription; }
		}

		private string DataDescription { get; set; }

		public string GetDataAsString()
		{
			// The shared UTF8 instance is read-only, so it is cloned before the exception fallback
			// is set; invalid bytes then throw instead of decoding as replacement characters.
			Encoding encoding = (Encoding)Encoding.UTF8.Clone();
			encoding.DecoderFallback = DecoderFallback.ExceptionFallback;

			byte[] preamble = encoding.GetPreamble();

			int startOfData = 0;
			int dataLength = data.Length;

			bool maybeWithPreamble = ArrayStartsWith(data, preamble);
			if (maybeWithPreamble)
			{
				startOfData = preamble.Length;
				dataLength = dataLength - startOfData;
			}

			string result = encoding.GetString(data, startOfData, dataLength);
			return result;
		}

		public override Stream OpenRead()
		{
			if (data == null)
			{
				throw new InvalidOperationException( "No data passed into constructor" );
			}
			Stream result = new MemoryStream( data );
			return result;
		}

		public override Stream OpenWrite()
		{
			FlushInformingMemoryStream result = new FlushInformingMemoryStream();
			result.Flushed += HandleStreamFlushed;
			return result;
		}

		private static bool ArrayStartsWith(byte[] array, byte[] startData)
		{
			bool result = false;
			int arrayLength = array.Length;
			int startDataLength = startData.Length;
			// The array must be strictly longer than the prefix, so data made only of the mark
			// counts as unmarked and decodes to a single U+FEFF character.
			if (arrayLength > startDataLength)
			{
				result = true;
				for (int i = 0; i < startDataLength; i++)
				{
					if (startData[i] != array[i])
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}

		private static byte[] GetDataBytesFromString(string stringData)
		{
			Encoding encoding = Encoding.UTF8;
			byte[] preamble = encoding.GetPreamble();
			byte[] body = encoding.GetBytes(stringData);

			byte[] bytes = new byte[preamble.Length + body.Length];
			Array.Copy(preamble, bytes, preamble.Length);
			Array.Copy(body, 0, bytes, preamble.Length, body.Length);

			return bytes;
		}

		private void HandleStreamFlushed(object sender, EventArgs e)
		{
			FlushInformingMemoryStream sourceStream = (FlushInformingMemoryStream)sender;
			// Position marks how much was written, and GetBuffer can be longer than that, so only
			// the first Position bytes are copied; for 10 written bytes the array has length 10.
			long capacity = sourceStream.Position;
			data = new byte[capacity];
			Array.Copy(sourceStream.GetBuffer(), data, capacity);
		}
	}
}
