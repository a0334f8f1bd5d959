using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx;

/// <summary>
/// Array writer for native data
/// </summary>
internal sealed class CxxArrayWriter
{
  /// <summary>
  /// The handle
  /// </summary>
  private readonly ArrayWriterHandle handle;

  /// <summary>
  /// Initializes a new instance of the <see cref="CxxArrayWriter"/> class.
  /// </summary>
  /// <param name="handle">The handle.</param>
  public CxxArrayWriter(ArrayWriterHandle handle)
  {
    this.handle = handle;
  }

  /// <summary>
  /// Writes the string.
  /// </summary>
  /// <param name="data">The data.</param>
  /// <param name="count">The count.</param>
  public void WriteString(string[] data, ulong count)
  {
    // Only the first count entries are measured and sent, so count must not exceed data.Length and
    // none of those entries may be null.
    var stringLengths = new uint[count];
    for (uint i = 0; i < count; i++)
    {
      // Length is in UTF-16 code units, not bytes; "abc" gives 3.
      stringLengths[i] = (uint)data[i].Length;
    }

    NativeMethods.Instance.ArrayWriterWriteString(handle, data, stringLengths, count);
  }
}
