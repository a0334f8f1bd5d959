using System;
using System.Reflection;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cxx.Internal;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The lengths the string writer hands the data engine beside the strings it writes.
	/// </summary>
	public class CxxWriterStringTests
	{
		/// <summary>An entry marked invalid goes as no string of length 0, whatever text it held.</summary>
		[Fact]
		public void AnInvalidEntryIsWrittenWithLengthZero()
		{
			TableBuilderHandle builder = NativeMethods.Instance.CreateTableBuilder(new SessionHandle(IntPtr.Zero));
			var writer = new CxxWriter(NativeMethods.Instance.GetRowValuesWriter(NativeMethods.Instance.CreateColumnBuilder(builder, CxxDataType.String)));
			string[] data = { "kept", "dropped" };

			writer.WriteString(0uL, data, new[] { true, false }, 2uL);

			var lengths = (uint[])typeof(CxxWriter).GetField("varLengthArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(writer);
			Assert.Null(data[1]);
			Assert.Equal(new uint[] { 4, 0 }, lengths);
		}
	}
}
