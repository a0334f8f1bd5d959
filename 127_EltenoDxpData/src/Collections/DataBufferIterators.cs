/*
 * Reads columns stored as arrays of DataBlock<T>, where a block holds a plain array or a compact
 * encoding: narrow integers with an offset, scaled TimeSpans, UTF-8 strings, packed booleans,
 * constants, linear ramps or step runs. DetermineIterators inspects the blocks once and picks
 * three factories: a range enumerator over an inclusive start..end, a forward enumerator over a
 * sequence of global indexes, and a reusable bulk copier. Every reader holds one block lock at a
 * time, releases it and marks the block recently used before moving on, and turns local positions
 * into values by that block's decode rule.
 */
namespace Elteno.Dxp.Data.Collections {
    /// <summary>
    /// The outer class has no instance state; it only holds static factories, the delegate types
    /// and the nested reader classes.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal class DataBufferIterators {
        
        /// <summary>
        /// General range reader: its SetBlockData checks ContainsBlockArray for each block and
        /// falls back to the indexer, so any mix of blocks can be read, at the cost of a branch in
        /// every Current call.
        /// </summary>
        internal static System.Collections.Generic.IEnumerator<T> CreateDefaultRangeEnumerator<T>(DataBlock<T>[] blockList, int start, int end) {
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<T>(blockList, start, end);
        }
        
        /// <summary>
        /// Skips the per-block check and casts Block to T[] at each switch; DetermineIterators
        /// picks it when every block is a fixed- or variable-sized block.
        /// </summary>
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorNoCompressedBlocks<T>(DataBlock<T>[] blockList, int start, int end) {
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorNoCompressedDataBlocks<T>(blockList, start, end);
        }
        
        /// <summary>
        /// The double cast through object lets generic T pass to the int-only enumerator; a
        /// mismatched T yields null, not an exception.
        /// </summary>
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorIntAsByte<T>(DataBlock<T>[] blockList, int start, int end) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorIntAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorIntAsUShort<T>(DataBlock<T>[] blockList, int start, int end) {
            // Same double cast as the byte version; DetermineIterators picks this one from the
            // first block's type alone, not from T.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorIntAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorLongAsByte<T>(DataBlock<T>[] blockList, int start, int end) {
            // The block array is viewed as DataBlock<long>[], and the resulting IEnumerator<long>
            // passes the outer as-cast only when T is long.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLongAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorLongAsUShort<T>(DataBlock<T>[] blockList, int start, int end) {
            // Long stored as ushort; each value decodes as the stored number minus the block's
            // offset, in long.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLongAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorLongAsUInt<T>(DataBlock<T>[] blockList, int start, int end) {
            // Long stored as uint; the uint widens to long before the offset is subtracted, so
            // results beyond int range come out whole.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLongAsUInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorTimeSpanAsByte<T>(DataBlock<T>[] blockList, int start, int end) {
            // The block array is viewed as DataBlock<TimeSpan>[]; this reader decodes byte values
            // scaled by a factor held per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpanAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorTimeSpanAsUShort<T>(DataBlock<T>[] blockList, int start, int end) {
            // TimeSpan stored as ushort, decoded as factor times stored value minus the offset
            // ticks.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpanAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorTimeSpanAsUInt<T>(DataBlock<T>[] blockList, int start, int end) {
            // TimeSpan stored as uint; the product with the factor is taken in long.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpanAsUInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorStringAsUtf8<T>(DataBlock<T>[] blockList, int start, int end) {
            // Strings stored as UTF-8 byte arrays; each Current call decodes a new string, nothing
            // is cached.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorStringAsUtf8(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<string>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorBooleanAsBitArray<T>(DataBlock<T>[] blockList, int start, int end) {
            // Booleans packed into uint words; the element count of each block limits which bits
            // may be read.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBooleanAsBitArray(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<bool>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorMixedInt<T>(DataBlock<T>[] blockList, int start, int end) {
            // Mixed int blocks that include arrays: RangeEnumeratorInt picks its decoder again at
            // every block switch.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorMixedLong<T>(DataBlock<T>[] blockList, int start, int end) {
            // Mixed long blocks, decoded per block by RangeEnumeratorLong.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorMixedTimeSpan<T>(DataBlock<T>[] blockList, int start, int end) {
            // Mixed TimeSpan blocks; factor and offset are reloaded at each block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorMixedString<T>(DataBlock<T>[] blockList, int start, int end) {
            // Mixed string blocks: plain arrays, UTF-8 arrays or constants, chosen per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorString(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<string>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorMixedBoolean<T>(DataBlock<T>[] blockList, int start, int end) {
            // Mixed bool blocks; plain arrays, bit arrays and constants are decoded directly.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<bool>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorConstantDataBlock<T>(DataBlock<T>[] blockList, int start, int end) {
            // Constant blocks work for any T, so no cast through object is needed.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorConstantBlock<T>(blockList, start, end);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorLinearRampBlock<T>(DataBlock<T>[] blockList, int start, int end) {
            // Linear ramps exist only for int, hence the cast to DataBlock<int>[].
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLinearRampBlock(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], start, end)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorStepWiseConstantBlock<T>(DataBlock<T>[] blockList, int start, int end) {
            // Step-run reader; generic because each block keeps its run values in a T[].
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorStepWiseConstantBlock<T>(blockList, start, end);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateRangeEnumeratorNoArrayBlocks<T>(DataBlock<T>[] blockList, int start, int end) {
            // Indexer-only reader for mixed blocks without arrays; generic in T.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorNoArrayBlocks<T>(blockList, start, end);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateDefaultForwardEnumerator<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // General forward reader over an index sequence; checks ContainsBlockArray at each
            // block switch and otherwise reads through the indexer with the global index.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<T>(blockList, indexes);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorNoCompressedBlocks<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Forward reader that assumes every block holds a plain T[].
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorNoCompressedDataBlocks<T>(blockList, indexes);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorIntAsByte<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Forward version of the int-as-byte reader, with the same double cast and the same
            // reliance on DetermineIterators matching the block type.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorIntAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorIntAsUShort<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Int stored as ushort, read at arbitrary ascending indexes.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorIntAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorLongAsByte<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // The long encodings follow, one class per stored width: byte, ushort and uint.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLongAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorLongAsUShort<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLongAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorLongAsUInt<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLongAsUInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorTimeSpanAsByte<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // The TimeSpan encodings follow; each reloads the factor of the block it enters.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpanAsByte(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorTimeSpanAsUShort<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpanAsUShort(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorTimeSpanAsUInt<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpanAsUInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorStringAsUtf8<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // UTF-8 strings at arbitrary indexes; a null entry stays null.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorStringAsUtf8(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<string>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorBooleanAsBitArray<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Packed booleans at arbitrary indexes; a position past the block's element count
            // throws.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBooleanAsBitArray(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<bool>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorMixedInt<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Mixed int blocks for index sequences; unlike the range version this one also decodes
            // constant and ramp blocks itself instead of using the indexer.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorMixedLong<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Mixed long blocks for index sequences; constant blocks are decoded directly, other
            // non-array blocks use the indexer.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<long>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorMixedTimeSpan<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Mixed TimeSpan blocks for index sequences, with the same constant-block shortcut.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorMixedString<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Mixed string blocks for index sequences.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorString(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<string>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorMixedBoolean<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Mixed bool blocks for index sequences.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<bool>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorConstantDataBlock<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Constant blocks at arbitrary indexes; the value is reloaded only when an index moves
            // into another block.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorConstantBlock<T>(blockList, indexes);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorLinearRampBlock<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Ramp blocks at arbitrary indexes; each value is computed from its local position,
            // none is stored.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLinearRampBlock(((object)blockList) as Elteno.Dxp.Data.Collections.DataBlock<int>[], indexes)) as System.Collections.Generic.IEnumerator<T>;
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorStepwiseConstantDataBlock<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Step-run blocks at arbitrary indexes; the run is searched again only when an index
            // reaches the next run start.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorStepwiseConstantDataBlock<T>(blockList, indexes);
        }
        
        internal static System.Collections.Generic.IEnumerator<T> CreateForwardEnumeratorNoArrayBlocks<T>(DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
            // Indexer-only forward reader for mixed blocks without arrays.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorNoArrayBlocks<T>(blockList, indexes);
        }
        
        /// <summary>
        /// Returns a reusable bulk copier bound to the buffer rather than to a fixed block array.
        /// </summary>
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateDefaultGetValuesEnumerator<T>(DataBuffer<T> buffer) {
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>(buffer);
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorNoCompressedBlocks<T>(DataBuffer<T> buffer) {
            // Bulk copier that casts Block to T[] at every block and copies by direct array reads.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesNoCompressedDataBlocks<T>(buffer);
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorIntAsByte<T>(DataBuffer<T> buffer) {
            // Bulk copier for int stored as bytes; like the ushort copier below, it has a tight
            // loop for ranges that stay inside one block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesIntAsByte(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<int>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorIntAsUShort<T>(DataBuffer<T> buffer) {
            // Bulk copier for int stored as ushort.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesIntAsUShort(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<int>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorLongAsByte<T>(DataBuffer<T> buffer) {
            // Bulk copiers for the three long widths follow; each subtracts the block offset in
            // long.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLongAsByte(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<long>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorLongAsUShort<T>(DataBuffer<T> buffer) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLongAsUShort(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<long>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorLongAsUInt<T>(DataBuffer<T> buffer) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLongAsUInt(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<long>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorTimeSpanAsByte<T>(DataBuffer<T> buffer) {
            // Bulk copiers for the three TimeSpan widths follow; each multiplies by the block
            // factor before subtracting offset ticks.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpanAsByte(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorTimeSpanAsUShort<T>(DataBuffer<T> buffer) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpanAsUShort(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorTimeSpanAsUInt<T>(DataBuffer<T> buffer) {
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpanAsUInt(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorStringAsUtf8<T>(DataBuffer<T> buffer) {
            // Strings are decoded from UTF-8 as they are copied; null entries are copied as null.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesStringAsUtf8(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<string>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorBooleanAsBitArray<T>(DataBuffer<T> buffer) {
            // Packed booleans are copied bit by bit.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBooleanAsBitArray(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<bool>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorMixedInt<T>(DataBuffer<T> buffer) {
            // Mixed int blocks; the copier picks a decoder at each block switch, constants and
            // ramps included.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<int>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorMixedLong<T>(DataBuffer<T> buffer) {
            // Mixed long blocks, decoder chosen per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<long>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorMixedTimeSpan<T>(DataBuffer<T> buffer) {
            // Mixed TimeSpan blocks, decoder chosen per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorMixedString<T>(DataBuffer<T> buffer) {
            // Mixed string blocks, decoder chosen per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesString(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<string>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorMixedBoolean<T>(DataBuffer<T> buffer) {
            // Mixed bool blocks, decoder chosen per block.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<bool>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorConstantDataBlock<T>(DataBuffer<T> buffer) {
            // Constant blocks copy the held block's single value into each slot.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesConstantBlock<T>(buffer);
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorLinearRampBlock<T>(DataBuffer<T> buffer) {
            // Ramp values are computed for each slot from the local position.
            return ((object)new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLinearRampBlock(((object)buffer) as Elteno.Dxp.Data.Collections.DataBuffer<int>)) as Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T>;
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorStepwiseConstantDataBlock<T>(DataBuffer<T> buffer) {
            // Step runs are searched again only when the index leaves the current run, in either
            // direction.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesStepwiseConstantDataBlock<T>(buffer);
        }
        
        internal static Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> CreateGetValuesEnumeratorNoArrayBlocks<T>(DataBuffer<T> buffer) {
            // Indexer-only copier for mixed blocks without arrays.
            return new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesNoArrayBlocks<T>(buffer);
        }
        
        /// <summary>
        /// Picks range, forward and bulk-copy factories and stores them at EnumeratorReturnIndex
        /// positions 0, 1 and 2.
        /// </summary>
        internal static void DetermineIterators<T>(Elteno.Dxp.Data.Collections.DataBlock<T>[] dataBlocks, bool allBlocksHaveTheSameType, bool noBlocksHaveArrayStorage, out object[] enumeratorDelegates) {
            // The three delegates have different types, so they are kept in an object array;
            // callers cast each slot back to the delegate type for T.
            enumeratorDelegates = new object[3];
            Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T> rangeEnumeratorDelegate;
            Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T> forwardEnumeratorDelegate;
            Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T> getValuesEnumeratorDelegate;
            // With no blocks the general enumerators are used; they handle the empty case
            // themselves.
            if ((dataBlocks.Length == 0)) {
                forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultForwardEnumerator<T>);
                rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultRangeEnumerator<T>);
                getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultGetValuesEnumerator<T>);
            }
            else {
                // The element type matters only in the mixed-with-arrays branch; with uniform
                // blocks the block type alone decides.
                System.Type dataType = typeof(T);
                // When all blocks share one type the first block's type decides, so specialized
                // readers skip per-block checks.
                if (allBlocksHaveTheSameType) {
                    // Only block 0 is inspected, so the caller's allBlocksHaveTheSameType flag
                    // must hold for every block; the chosen reader casts each later block by this
                    // one block type.
                    switch (dataBlocks[0].BlockType) {
                        // Fixed- and variable-sized blocks both hold a T[] in Block, so one
                        // array-only reader serves both.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock:
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.VariableSizedDataBlock:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorNoCompressedBlocks<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorNoCompressedBlocks<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorNoCompressedBlocks<T>);
                            break;
                        // A column made only of constant blocks is read without any array; each
                        // block just supplies its value.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorConstantDataBlock<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorConstantDataBlock<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorConstantDataBlock<T>);
                            break;
                        // Ramps are int-only; the factories below cast to the int readers.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLinearRampInt:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorLinearRampBlock<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorLinearRampBlock<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorLinearRampBlock<T>);
                            break;
                        // Step-run blocks keep runs of equal values; the readers cache the current
                        // run and its bounds.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStepwiseConstant:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorStepwiseConstantDataBlock<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorStepWiseConstantBlock<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorStepwiseConstantDataBlock<T>);
                            break;
                        // DateAsUShort has no specialized reader and uses the general enumerators
                        // through the block indexer.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockDateAsUShort:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultForwardEnumerator<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultRangeEnumerator<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultGetValuesEnumerator<T>);
                            break;
                        // Each narrow integer width gets a reader that casts Block to the matching
                        // array type with no per-block check.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsByte:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorIntAsByte<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorIntAsByte<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorIntAsByte<T>);
                            break;
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsUShort:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorIntAsUShort<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorIntAsUShort<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorIntAsUShort<T>);
                            break;
                        // Long has byte, ushort and uint widths, one reader each.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsByte:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorLongAsByte<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorLongAsByte<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorLongAsByte<T>);
                            break;
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUShort:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorLongAsUShort<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorLongAsUShort<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorLongAsUShort<T>);
                            break;
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUInt:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorLongAsUInt<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorLongAsUInt<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorLongAsUInt<T>);
                            break;
                        // Uniform UTF-8 blocks; strings are decoded on each read.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStringAsUtf8:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorStringAsUtf8<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorStringAsUtf8<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorStringAsUtf8<T>);
                            break;
                        // Uniform bit-array blocks; the element count per block bounds the bit
                        // reads.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockBooleanAsBitArray:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorBooleanAsBitArray<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorBooleanAsBitArray<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorBooleanAsBitArray<T>);
                            break;
                        // TimeSpan widths also read a per-block factor at each switch.
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsByte:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorTimeSpanAsByte<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorTimeSpanAsByte<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorTimeSpanAsByte<T>);
                            break;
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUShort:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorTimeSpanAsUShort<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorTimeSpanAsUShort<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorTimeSpanAsUShort<T>);
                            break;
                        case Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUInt:
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorTimeSpanAsUInt<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorTimeSpanAsUInt<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorTimeSpanAsUInt<T>);
                            break;
                        // A block type not listed here throws instead of falling back to the
                        // general reader.
                        default:
                            throw new System.InvalidOperationException("Unknown DataBlock type");
                    }
                }
                else {
                    // Mixed blocks without arrays always need the indexer, whatever the element
                    // type.
                    if (noBlocksHaveArrayStorage) {
                        forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorNoArrayBlocks<T>);
                        rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorNoArrayBlocks<T>);
                        getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorNoArrayBlocks<T>);
                    }
                    else {
                        // Mixed blocks with some arrays get a per-type reader for int, long,
                        // string, bool and TimeSpan; other types use the general one.
                        if ((dataType == typeof(int))) {
                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorMixedInt<T>);
                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorMixedInt<T>);
                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorMixedInt<T>);
                        }
                        else {
                            // Same three assignments for long, each delegate bound to the long
                            // reader.
                            if ((dataType == typeof(long))) {
                                forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorMixedLong<T>);
                                rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorMixedLong<T>);
                                getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorMixedLong<T>);
                            }
                            else {
                                // Same for string; these readers accept plain, UTF-8 and constant
                                // blocks.
                                if ((dataType == typeof(string))) {
                                    forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorMixedString<T>);
                                    rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorMixedString<T>);
                                    getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorMixedString<T>);
                                }
                                else {
                                    // Same for bool; these readers also accept step-run blocks
                                    // through the indexer.
                                    if ((dataType == typeof(bool))) {
                                        forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorMixedBoolean<T>);
                                        rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorMixedBoolean<T>);
                                        getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorMixedBoolean<T>);
                                    }
                                    else {
                                        // Same for TimeSpan; these readers reload factor and
                                        // offset ticks per block.
                                        if ((dataType == typeof(System.TimeSpan))) {
                                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateForwardEnumeratorMixedTimeSpan<T>);
                                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateRangeEnumeratorMixedTimeSpan<T>);
                                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateGetValuesEnumeratorMixedTimeSpan<T>);
                                        }
                                        else {
                                            // Any other T with some array blocks: the general
                                            // readers use a block's array when it has one and the
                                            // indexer otherwise.
                                            forwardEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultForwardEnumerator<T>);
                                            rangeEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultRangeEnumerator<T>);
                                            getValuesEnumeratorDelegate = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBufferIterators.CreateDefaultGetValuesEnumerator<T>);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The order must match EnumeratorReturnIndex, which callers use to read the array.
            enumeratorDelegates[0] = rangeEnumeratorDelegate;
            enumeratorDelegates[1] = forwardEnumeratorDelegate;
            enumeratorDelegates[2] = getValuesEnumeratorDelegate;
        }
        
        /// <summary>
        /// Positions of the factories in the array filled by DetermineIterators.
        /// </summary>
        internal enum EnumeratorReturnIndex : int {
            
            /// <summary>
            /// Slot of the RangeEnumeratorDelegate&lt;T&gt;.
            /// </summary>
            RangeEnumerator = 0,
            
            /// <summary>
            /// Slot of the ForwardEnumeratorDelegate&lt;T&gt;.
            /// </summary>
            ForwardEnumerator = 1,
            
            /// <summary>
            /// Slot of the GetValuesEnumeratorDelegate&lt;T&gt;.
            /// </summary>
            GetValuesEnumerator = 2,
        }
        
        /// <summary>
        /// Builds a reader for the given global indexes over the block array; the readers expect
        /// the indexes in ascending order.
        /// </summary>
        internal delegate System.Collections.Generic.IEnumerator<T> ForwardEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes);
        
        /// <summary>
        /// Builds a bulk copier bound to a buffer; the copier reads the buffer's DataBlocks at each
        /// block lookup, not a copy taken here.
        /// </summary>
        internal delegate Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> GetValuesEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer);
        
        /// <summary>
        /// Builds a reader for the inclusive global range start..end; start and end may come in
        /// either order.
        /// </summary>
        internal delegate System.Collections.Generic.IEnumerator<T> RangeEnumeratorDelegate<T>(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, int start, int end);
        
        /// <summary>
        /// Stores the factory and arguments so each GetEnumerator call makes a new enumerator that
        /// locks blocks again.
        /// </summary>
        internal class RangeEnumerable<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable {
            
            /// <summary>
            /// Factory chosen by DetermineIterators; it is called once per GetEnumerator.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T> creator;
            
            /// <summary>
            /// Kept by reference, so every enumeration reads the same block objects.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList;
            
            /// <summary>
            /// Inclusive bounds as given; the enumerator swaps them if they are reversed.
            /// </summary>
            private int start;
            
            private int end;
            
            public RangeEnumerable(Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorDelegate<T> creator, Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, int start, int end) {
                this.creator = creator;
                this.blockList = blockList;
                this.start = start;
                this.end = end;
            }
            
            public System.Collections.Generic.IEnumerator<T> GetEnumerator() {
                // The returned enumerator holds a block lock until it is disposed; foreach
                // disposes it, while manual use must call Dispose or leave the release to the
                // finalizer.
                return creator(blockList, start, end);
            }
            
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }
        
        /// <summary>
        /// Base range reader: walks from the block holding start to the block holding end, keeping
        /// only the current block locked. Subclasses override SetBlockData to cache the decode
        /// state of each block, and Current to decode the value at indexInCurrentBlockArray, the
        /// position local to that block.
        /// </summary>
        internal class RangeEnumerator<T> : System.Collections.Generic.IEnumerator<T>, System.IDisposable, System.Collections.IEnumerator {
            
            /// <summary>
            /// Null in the empty state; MoveNext never reaches it there because the emptyBuffer
            /// test comes first.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList;
            
            /// <summary>
            /// The block currently locked and read; subclasses decode from it.
            /// </summary>
            protected Elteno.Dxp.Data.Collections.DataBlock<T> dataBlock;
            
            /// <summary>
            /// The block's T[] when it has one; meaningful only while useArray is true, or in
            /// subclasses that always cast.
            /// </summary>
            protected T[] blockArray;
            
            /// <summary>
            /// Index into blockList of the current block; advanced by one at each switch.
            /// </summary>
            private int indexForCurrentBlock;
            
            /// <summary>
            /// Index into blockList of the block holding end.
            /// </summary>
            private int indexForLastBlock;
            
            /// <summary>
            /// Position inside the current block, counted from 0; this is what Current reads.
            /// </summary>
            protected int indexInCurrentBlockArray;
            
            /// <summary>
            /// Exclusive upper bound for the position in the current block: Count for inner blocks,
            /// the trimmed bound in the last one.
            /// </summary>
            private int lastIndexInCurrentBlockArray;
            
            /// <summary>
            /// One past end, relative to the last block's FirstIndex.
            /// </summary>
            private int lastIndexInLastBlockArray;
            
            /// <summary>
            /// Count of block 0, used only as the divisor that maps a global index to a block for
            /// fixed-size types.
            /// </summary>
            private int blockSize;
            
            /// <summary>
            /// True exactly while this enumerator holds dataBlock's lock.
            /// </summary>
            private bool blockIsLocked;
            
            /// <summary>
            /// Set when there is nothing to read; then no lock is ever taken.
            /// </summary>
            private bool emptyBuffer;
            
            /// <summary>
            /// Makes a second Dispose call do nothing.
            /// </summary>
            private bool disposed;
            
            /// <summary>
            /// Chooses between the array read and the indexer read in the base Current.
            /// </summary>
            protected bool useArray;
            
            /// <summary>
            /// Global index of position 0 in the current block; indexer reads add it back.
            /// </summary>
            protected int firstIndexInCurrentBlock;
            
            public RangeEnumerator(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, int start, int end) {
                // An empty list or an empty first block marks the enumerator empty; MoveNext then
                // returns false without touching any block or lock.
                if (((blockList.Length == 0) 
                            || (blockList[0].Count == 0))) {
                    this.indexInCurrentBlockArray = 0;
                    this.lastIndexInCurrentBlockArray = 0;
                    this.emptyBuffer = true;
                    return;
                }
                // From here on a lock will be taken, so blockList is kept for the unlock and the
                // LRU marking.
                this.blockList = blockList;
                // Taken from block 0; a shorter last block does not disturb the division.
                this.blockSize = blockList[0].Count;
                // start and end are swapped when reversed, so the range is always walked in
                // ascending order and both ends are inclusive.
                if ((start > end)) {
                    // After the swap start is at most end; e.g. (30, 10) becomes start 10, end 30.
                    int temp = start;
                    start = end;
                    end = temp;
                }
                // Fixed-size element types use equal block sizes, so the block is found by
                // division; e.g. blockSize 1000, start 2500 gives block 2. Variable-size types
                // need FindBlock.
                if (Elteno.Dxp.Data.DataType.HasFixedSize(typeof(T))) {
                    this.indexForCurrentBlock = (start / this.blockSize);
                    // e.g. end 3200 with blockSize 1000 gives block 3.
                    this.indexForLastBlock = (end / this.blockSize);
                }
                else {
                    Elteno.Dxp.Data.Collections.DataBlock[] blocks = blockList;
                    // FindBlock locates each block by index bounds, since variable-size blocks can
                    // differ in Count.
                    this.indexForCurrentBlock = Elteno.Dxp.Data.Collections.DataBlock.FindBlock(blocks, start);
                    this.indexForLastBlock = Elteno.Dxp.Data.Collections.DataBlock.FindBlock(blocks, end);
                }
                // Paging in the whole block span in the background is only started when the
                // storage reports paged-out items.
                if ((blockList[0].Storage.PagedOutItemCount > 0)) {
                    // One page-in request covers the whole span from the first to the last block,
                    // not just the first.
                    Elteno.Dxp.Data.Collections.DataBuffer<T>.InitBackgroundPageIn(blockList, this.indexForCurrentBlock, this.indexForLastBlock);
                }
                this.dataBlock = blockList[this.indexForCurrentBlock];
                // The current block stays locked while it is read; blockIsLocked records this so
                // Dispose unlocks it exactly once.
                this.dataBlock.Lock();
                this.blockIsLocked = true;
                // Start one before the first element because MoveNext increments before reading,
                // so the first MoveNext lands exactly on start.
                this.indexInCurrentBlockArray = ((start - this.dataBlock.FirstIndex) 
                            - 1);
                // Exclusive bound in the last block: one past end relative to that block's
                // FirstIndex, so end itself is yielded.
                this.lastIndexInLastBlockArray = ((end - blockList[this.indexForLastBlock].FirstIndex) 
                            + 1);
                // Blocks before the last are read to their full Count; only the last block stops
                // early at the caller's end.
                this.lastIndexInCurrentBlockArray = ((this.indexForCurrentBlock < this.indexForLastBlock) 
                            ? this.dataBlock.Count :
                         this.lastIndexInLastBlockArray);
                // Worked case: blockSize 1000, start 2500, end 3200, block 3 starting at 3000.
                // Blocks 2 to 3 are read; the position starts at 499, the bound in block 2 is its
                // Count 1000, and lastIndexInLastBlockArray is 3200 - 3000 + 1 = 201, so block 3
                // yields positions 0 to 200, global 3000 to 3200.
                this.firstIndexInCurrentBlock = this.dataBlock.FirstIndex;
                // SetBlockData is virtual and runs here inside the base constructor, before any
                // derived constructor body. Overrides may therefore use only dataBlock and base
                // state; derived fields assigned in a constructor body, such as the UTF-8
                // encoders, are still unset at this point and are used only in Current.
                this.SetBlockData();
            }
            
            /// <summary>
            /// Runs when Dispose was never called, so that the held block lock is still released.
            /// </summary>
            ~RangeEnumerator() {
                // Counts finalizer runs, so enumerators that were never disposed show up in the
                // performance counters.
                Elteno.Dxp.Internal.Diagnostics.CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
                this.Dispose(false);
            }
            
            /// <summary>
            /// The index is advanced first; while it is below the exclusive bound of the current
            /// block no block switch happens.
            /// </summary>
            public bool MoveNext() {
                // Single-block case: start 10, end 12, FirstIndex 0. The position starts at 9 with
                // bound 13; MoveNext gives 10, 11 and 12, then 13 fails the test, the block is
                // unlocked, the block index passes the last one, and false is returned.
                this.indexInCurrentBlockArray = (this.indexInCurrentBlockArray + 1);
                if ((this.indexInCurrentBlockArray < this.lastIndexInCurrentBlockArray)) {
                    return true;
                }
                // In the empty state dataBlock is null, so this check must come before the Unlock
                // below.
                if (this.emptyBuffer) {
                    return false;
                }
                // The finished block is unlocked and, if registered, marked as recently used
                // before the next block is locked, so at most one block is held at a time.
                this.dataBlock.Unlock();
                // Only registered blocks take part in LRU marking; other blocks are just unlocked.
                if (this.dataBlock.HasBeenRegistred) {
                    // The storage of block 0 is used for the whole list.
                    Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.blockList[0].Storage;
                    Elteno.Dxp.Data.Collections.DataBlock[] blocks = this.blockList;
                    storage.MarkBlockLRULocallyInCollection(blocks, this.indexForCurrentBlock);
                }
                // Cleared before the next Lock so that, if there are no more blocks, Dispose does
                // not unlock this block a second time.
                this.blockIsLocked = false;
                // The next block exists only while the block index does not pass
                // indexForLastBlock.
                this.indexForCurrentBlock = (this.indexForCurrentBlock + 1);
                if ((this.indexForCurrentBlock <= this.indexForLastBlock)) {
                    this.dataBlock = this.blockList[this.indexForCurrentBlock];
                    this.dataBlock.Lock();
                    this.blockIsLocked = true;
                    // SetBlockData runs before the position is reset to 0, so overrides must not
                    // depend on indexInCurrentBlockArray.
                    this.SetBlockData();
                    // In a following block reading starts at local position 0 because MoveNext has
                    // already consumed this step.
                    this.indexInCurrentBlockArray = 0;
                    // The new block's FirstIndex keeps indexer reads global.
                    this.firstIndexInCurrentBlock = this.dataBlock.FirstIndex;
                    // Only the last block in the range uses the trimmed bound; all earlier blocks
                    // are read in full.
                    if ((this.indexForCurrentBlock == this.indexForLastBlock)) {
                        this.lastIndexInCurrentBlockArray = this.lastIndexInLastBlockArray;
                    }
                    else {
                        this.lastIndexInCurrentBlockArray = this.dataBlock.Count;
                    }
                    // true here means position 0 of the new block already holds the next value.
                    return true;
                }
                // Past the last block: the finished block is already unlocked and blockIsLocked is
                // false, so Dispose will not unlock it again.
                return false;
            }
            
            /// <summary>
            /// Blocks with a plain T[] are read directly from the array; other blocks go through
            /// the block indexer with a global index.
            /// </summary>
            protected virtual void SetBlockData() {
                if (this.dataBlock.ContainsBlockArray) {
                    // Cached once per block so that Current only indexes an array.
                    this.blockArray = ((T[])(this.dataBlock.Block));
                    this.useArray = true;
                    return;
                }
                this.useArray = false;
            }
            
            public virtual T Current {
                get {
                    if (this.useArray) {
                        return this.blockArray[this.indexInCurrentBlockArray];
                    }
                    // The indexer takes a global index, so the block's FirstIndex is added back to
                    // the local position.
                    return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
                }
            }
            
            /// <summary>
            /// The enumerator holds a lock and moves forward only, so it cannot be rewound.
            /// </summary>
            public void Reset() {
                throw new System.NotSupportedException();
            }
            
            /// <summary>
            /// LRU marking is only done on explicit Dispose; from the finalizer the block list and
            /// storage may already be collected, so only the unlock runs.
            /// </summary>
            protected void Dispose(bool disposing) {
                if ((this.disposed == false)) {
                    // Skips the unlock when MoveNext has already released the last block, or when
                    // nothing was ever locked.
                    if (((this.dataBlock != null) 
                                && this.blockIsLocked)) {
                        this.dataBlock.Unlock();
                        if (((disposing && (this.blockList != null)) 
                                    && this.dataBlock.HasBeenRegistred)) {
                            Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.blockList[0].Storage;
                            Elteno.Dxp.Data.Collections.DataBlock[] blocks = this.blockList;
                            storage.MarkBlockLRULocallyInCollection(blocks, this.indexForCurrentBlock);
                        }
                        // Cleared so that no later call can reach the released block through this
                        // enumerator.
                        this.dataBlock = null;
                    }
                    this.disposed = true;
                }
            }
            
            /// <summary>
            /// Dispose releases the lock itself, so finalization is suppressed to avoid a second
            /// unlock.
            /// </summary>
            public void Dispose() {
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
            
            object System.Collections.IEnumerator.Current {
                get {
                    // Boxes value-type elements for non-generic callers.
                    return this.Current;
                }
            }
        }
        
        /// <summary>
        /// Chosen only when every block is fixed-size or variable-size with array storage, so Block
        /// can always be cast to T[] without checks.
        /// </summary>
        internal class RangeEnumeratorNoCompressedDataBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<T> {
            
            /// <summary>
            /// Construction is unchanged; only SetBlockData and Current differ.
            /// </summary>
            public RangeEnumeratorNoCompressedDataBlocks(Elteno.Dxp.Data.Collections.DataBlock<T>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            /// <summary>
            /// Casts without checking ContainsBlockArray and leaves useArray unset, because Current
            /// is overridden and never reads it.
            /// </summary>
            protected override void SetBlockData() {
                this.blockArray = ((T[])(this.dataBlock.Block));
            }
            
            public override T Current {
                get {
                    // A plain array read with no branch per element.
                    return this.blockArray[this.indexInCurrentBlockArray];
                }
            }
        }
        
        /// <summary>
        /// For int columns whose blocks use different encodings; a read delegate is picked again
        /// for each block.
        /// </summary>
        internal class RangeEnumeratorInt : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<int> {
            
            /// <summary>
            /// Per-block shift subtracted from narrow stored values.
            /// </summary>
            private int offset;
            
            /// <summary>
            /// The block's array when the block is int stored as bytes.
            /// </summary>
            private byte[] byteData;
            
            /// <summary>
            /// The block's array when the block is int stored as ushort.
            /// </summary>
            private ushort[] ushortData;
            
            /// <summary>
            /// Decoder bound to the current block's layout; Current calls it once per element, so
            /// the layout is tested only at switches.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt.IntBlockGetter currentValue;
            
            public RangeEnumeratorInt(Elteno.Dxp.Data.Collections.DataBlock<int>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            /// <summary>
            /// Non-array blocks use the block indexer; array blocks are told apart by BlockType,
            /// and any other array type throws.
            /// </summary>
            protected override void SetBlockData() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt.IntBlockGetter(this.GetFromCompactBlock);
                }
                else {
                    // A plain fixed-size block holds an int[] and is read without an offset.
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt.IntBlockGetter(this.GetFromTrueIntBlock);
                        this.blockArray = ((int[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt.IntBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorInt.IntBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                throw new System.InvalidOperationException("RangeEnumeratorInt was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
                // The offset is read for every block type, though only the byte and ushort paths
                // use it.
                this.offset = this.dataBlock.Offset;
            }
            
            private int GetFromTrueIntBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private int GetFromByteBlock() {
                // Stored values are shifted by the offset, so the real value is stored minus
                // offset; e.g. byte 10 with offset 3 gives 7.
                return (this.byteData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            /// <summary>
            /// e.g. stored 300 with offset 100 gives 200.
            /// </summary>
            private int GetFromUShortBlock() {
                return (this.ushortData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            /// <summary>
            /// Indexer reads need the global index, so FirstIndex is added back; e.g. FirstIndex
            /// 2000 and position 5 read index 2005.
            /// </summary>
            private int GetFromCompactBlock() {
                return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
            }
            
            /// <summary>
            /// One delegate call per element; the layout was chosen in SetBlockData.
            /// </summary>
            public override int Current {
                get {
                    return this.currentValue();
                }
            }
            
            /// <summary>
            /// Takes no parameters because every input is a field of the enumerator.
            /// </summary>
            private delegate int IntBlockGetter();
        }
        
        /// <summary>
        /// For long columns with mixed encodings; each block picks a byte, ushort, uint, plain
        /// array or indexer read.
        /// </summary>
        internal class RangeEnumeratorLong : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<long> {
            
            /// <summary>
            /// long, so the decode below stays in 64-bit arithmetic.
            /// </summary>
            private long offset;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            /// <summary>
            /// Among the integer encodings, only long has a uint width.
            /// </summary>
            private uint[] uintData;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter currentValue;
            
            public RangeEnumeratorLong(Elteno.Dxp.Data.Collections.DataBlock<long>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            /// <summary>
            /// Same order of tests as the int reader, with one more width.
            /// </summary>
            protected override void SetBlockData() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter(this.GetFromCompactBlock);
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter(this.GetFromTrueLongBlock);
                        this.blockArray = ((long[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorLong.LongBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                }
                                else {
                                    throw new System.InvalidOperationException("RangeEnumeratorLong was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                // Reloaded per block, since each block carries its own offset.
                this.offset = this.dataBlock.Offset;
            }
            
            private long GetFromTrueLongBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private long GetFromByteBlock() {
                // The subtraction is done in long, so a narrow stored value minus a large offset
                // does not wrap at 32 bits.
                return (this.byteData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromUShortBlock() {
                // e.g. stored 70000 with offset 5 gives 69995.
                return (this.ushortData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromUIntBlock() {
                // e.g. stored 4000000000 with offset 1000000000 gives 3000000000, beyond int
                // range, which a long result can hold.
                return (this.uintData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromCompactBlock() {
                return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
            }
            
            public override long Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate long LongBlockGetter();
        }
        
        /// <summary>
        /// For TimeSpan columns with mixed encodings; narrow blocks hold a tick count divided by a
        /// per-block factor.
        /// </summary>
        internal class RangeEnumeratorTimeSpan : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<System.TimeSpan> {
            
            private long offset;
            
            /// <summary>
            /// Tick multiplier of the current block, read from the width-specific block class.
            /// </summary>
            private long factor;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private uint[] uintData;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter currentValue;
            
            public RangeEnumeratorTimeSpan(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // Non-array blocks are read through the indexer with the global index.
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromCompactBlock);
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromTrueTimeSpanBlock);
                        this.blockArray = ((System.TimeSpan[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                            this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                    this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
                                }
                                else {
                                    throw new System.InvalidOperationException("RangeEnumeratorTimeSpan was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                // The offset is kept in ticks so the decode below is pure long arithmetic.
                this.offset = this.dataBlock.Offset.Ticks;
            }
            
            private System.TimeSpan GetFromTrueTimeSpanBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private System.TimeSpan GetFromByteBlock() {
                // Ticks are factor times stored value minus offset; e.g. factor 10000, byte 5,
                // offset 0 gives 50000 ticks, which is 5 ms.
                return new System.TimeSpan(((this.factor * this.byteData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUShortBlock() {
                // e.g. factor 10000000, stored 90, offset 0 gives 900000000 ticks, which is 90
                // seconds.
                return new System.TimeSpan(((this.factor * this.ushortData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUIntBlock() {
                // The uint widens to long before the multiplication, so the product is not cut to
                // 32 bits.
                return new System.TimeSpan(((this.factor * this.uintData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromCompactBlock() {
                return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
            }
            
            public override System.TimeSpan Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate System.TimeSpan TimeSpanBlockGetter();
        }
        
        /// <summary>
        /// For string columns mixing plain string arrays, UTF-8 byte arrays and constant blocks;
        /// any other block type throws.
        /// </summary>
        internal class RangeEnumeratorString : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<string> {
            
            /// <summary>
            /// One byte array per string when the block is UTF-8; entries may be null.
            /// </summary>
            private byte[][] utf8Data;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            /// <summary>
            /// The single value of a constant block.
            /// </summary>
            private string constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorString.StringBlockGetter currentValue;
            
            public RangeEnumeratorString(Elteno.Dxp.Data.Collections.DataBlock<string>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
                // One encoder per enumerator, reused for every decoded value.
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            protected override void SetBlockData() {
                // Unlike the numeric readers, this one tests BlockType alone; a variable-sized
                // block holds a string[].
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.VariableSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorString.StringBlockGetter(this.GetFromTrueStringBlock);
                    this.blockArray = ((string[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStringAsUtf8)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorString.StringBlockGetter(this.GetFromUtf8Block);
                        this.utf8Data = ((byte[][])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorString.StringBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<string>).Value;
                        }
                        else {
                            throw new System.InvalidOperationException("RangeEnumeratorString was used with unknown DataBlock type: " + dataBlock.BlockType);
                        }
                    }
                }
            }
            
            private string GetFromTrueStringBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            /// <summary>
            /// A null entry stands for a null string; an empty byte array decodes to an empty
            /// string, so the two stay distinct.
            /// </summary>
            private string GetFromUtf8Block() {
                byte[] bytes = this.utf8Data[this.indexInCurrentBlockArray];
                if ((bytes == null)) {
                    return null;
                }
                // The encoder was built without error detection, so an invalid byte sequence is
                // replaced in the result rather than thrown.
                return this.utf8Encoder.GetString(bytes);
            }
            
            private string GetFromConstantBlock() {
                return this.constValue;
            }
            
            public override string Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate string StringBlockGetter();
        }
        
        /// <summary>
        /// All blocks are constant, so the value is read once per block and Current never indexes
        /// anything.
        /// </summary>
        internal class RangeEnumeratorConstantBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<T> {
            
            /// <summary>
            /// Value of the current block; reloaded at each block switch.
            /// </summary>
            private T value;
            
            public RangeEnumeratorConstantBlock(Elteno.Dxp.Data.Collections.DataBlock<T>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // Every block here is a constant block, since DetermineIterators chooses this
                // reader only when all blocks share that type.
                this.value = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<T>).Value;
            }
            
            public override T Current {
                get {
                    return this.value;
                }
            }
        }
        
        /// <summary>
        /// Value at local position i is StartValue plus Step times i; e.g. start 100, step 5,
        /// position 3 gives 115.
        /// </summary>
        internal class RangeEnumeratorLinearRampBlock : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<int> {
            
            /// <summary>
            /// Value at local position 0 of the current block.
            /// </summary>
            private int startValue;
            
            /// <summary>
            /// Increase per position.
            /// </summary>
            private int step;
            
            public RangeEnumeratorLinearRampBlock(Elteno.Dxp.Data.Collections.DataBlock<int>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // Each block has its own ramp, so position 0 of every block starts again at that
                // block's StartValue.
                Elteno.Dxp.Data.Collections.DataBlockLinearRampInt block = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockLinearRampInt);
                this.startValue = block.StartValue;
                this.step = block.Step;
            }
            
            public override int Current {
                get {
                    // int arithmetic is unchecked here, so a large ramp wraps instead of throwing.
                    return (this.startValue + (this.step * this.indexInCurrentBlockArray));
                }
            }
        }
        
        /// <summary>
        /// Step blocks store run start indexes with one value per run; Current keeps the current
        /// run and searches again only when the index passes the next run start.
        /// </summary>
        internal class RangeEnumeratorStepWiseConstantBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<T> {
            
            /// <summary>
            /// One value per run of the current block.
            /// </summary>
            private T[] values;
            
            /// <summary>
            /// Run start indexes of the current block; they are compared with global indexes.
            /// </summary>
            private int[] indexes;
            
            /// <summary>
            /// Kept for FindValueIndex and LastIndex.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T> stepBlock;
            
            /// <summary>
            /// Global index where the next run begins; reaching it triggers a search.
            /// </summary>
            private int nextLocalIndexValue;
            
            /// <summary>
            /// Run number whose value Current returns.
            /// </summary>
            private int localIndex;
            
            public RangeEnumeratorStepWiseConstantBlock(Elteno.Dxp.Data.Collections.DataBlock<T>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // Run state is rebuilt for every block, since each block has its own runs.
                this.stepBlock = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T>);
                this.values = stepBlock.Values;
                this.indexes = stepBlock.Indexes;
                this.localIndex = 0;
                // Assumes at least two run starts; run 0 is in effect until the global index
                // reaches indexes[1].
                this.nextLocalIndexValue = this.indexes[1];
            }
            
            public override T Current {
                get {
                    // Range reads only move forward, so crossing the next run start is the only
                    // case that needs a new search.
                    if (((this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray) 
                                >= this.nextLocalIndexValue)) {
                        // Worked case: Indexes 1000, 1010, 1025 in a block from 1000. Index 1005
                        // stays in run 0; at 1010 the search runs and, if it returns run 1, the
                        // next start becomes 1025.
                        this.localIndex = this.stepBlock.FindValueIndex((this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray));
                        if ((this.localIndex < (this.stepBlock.Indexes.Length - 1))) {
                            this.nextLocalIndexValue = this.stepBlock.Indexes[(this.localIndex + 1)];
                        }
                        else {
                            // In the last run there is no next start, so one past the block's
                            // LastIndex keeps the search from running again inside this block.
                            this.nextLocalIndexValue = (this.stepBlock.LastIndex + 1);
                        }
                    }
                    return this.values[this.localIndex];
                }
            }
        }
        
        /// <summary>
        /// Used for mixed block types when none has array storage, so every read goes through the
        /// block indexer.
        /// </summary>
        internal class RangeEnumeratorNoArrayBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<T> {
            
            public RangeEnumeratorNoArrayBlocks(Elteno.Dxp.Data.Collections.DataBlock<T>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            /// <summary>
            /// Nothing to cache, since every read goes through the indexer.
            /// </summary>
            protected override void SetBlockData() {
            }
            
            public override T Current {
                get {
                    return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
                }
            }
        }
        
        /// <summary>
        /// Used only when every block is int stored as bytes; no per-block type check is made.
        /// </summary>
        internal class RangeEnumeratorIntAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<int> {
            
            /// <summary>
            /// The byte array of the current block.
            /// </summary>
            private byte[] nativeArray;
            
            private int offset;
            
            public RangeEnumeratorIntAsByte(Elteno.Dxp.Data.Collections.DataBlock<int>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                // Offset is per block, so it is reloaded at each switch.
                this.offset = this.dataBlock.Offset;
            }
            
            public override int Current {
                get {
                    // byte promotes to int before subtracting, so a result below zero is allowed.
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform int-as-ushort reader; same decode as the byte version over a wider array, with
        /// no per-block type test.
        /// </summary>
        internal class RangeEnumeratorIntAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<int> {
            
            private ushort[] nativeArray;
            
            private int offset;
            
            public RangeEnumeratorIntAsUShort(Elteno.Dxp.Data.Collections.DataBlock<int>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override int Current {
                get {
                    // e.g. stored 0 with offset 5 gives -5.
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-byte reader; the byte widens to long before the offset is subtracted.
        /// </summary>
        internal class RangeEnumeratorLongAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<long> {
            
            private byte[] nativeArray;
            
            private long offset;
            
            public RangeEnumeratorLongAsByte(Elteno.Dxp.Data.Collections.DataBlock<long>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    // e.g. stored 255 with offset 256 gives -1.
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-ushort reader.
        /// </summary>
        internal class RangeEnumeratorLongAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<long> {
            
            private ushort[] nativeArray;
            
            private long offset;
            
            public RangeEnumeratorLongAsUShort(Elteno.Dxp.Data.Collections.DataBlock<long>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-uint reader.
        /// </summary>
        internal class RangeEnumeratorLongAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<long> {
            
            private uint[] nativeArray;
            
            private long offset;
            
            public RangeEnumeratorLongAsUInt(Elteno.Dxp.Data.Collections.DataBlock<long>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    // The uint widens to long before subtracting.
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Used only when every block is TimeSpan stored as bytes with a per-block factor.
        /// </summary>
        internal class RangeEnumeratorTimeSpanAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<System.TimeSpan> {
            
            private byte[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public RangeEnumeratorTimeSpanAsByte(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                // The factor comes from the byte TimeSpan block class; the as-cast relies on every
                // block being of that class.
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    // e.g. factor 10000, stored 200, offset 10000 gives 1990000 ticks.
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-ushort reader.
        /// </summary>
        internal class RangeEnumeratorTimeSpanAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<System.TimeSpan> {
            
            private ushort[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public RangeEnumeratorTimeSpanAsUShort(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-uint reader.
        /// </summary>
        internal class RangeEnumeratorTimeSpanAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<System.TimeSpan> {
            
            private uint[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public RangeEnumeratorTimeSpanAsUInt(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform UTF-8 string reader; each Current call decodes a new string.
        /// </summary>
        internal class RangeEnumeratorStringAsUtf8 : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<string> {
            
            private byte[][] nativeArray;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            public RangeEnumeratorStringAsUtf8(Elteno.Dxp.Data.Collections.DataBlock<string>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            protected override void SetBlockData() {
                // Only the array of byte arrays is cached, not the strings.
                this.nativeArray = ((byte[][])(this.dataBlock.Block));
            }
            
            public override string Current {
                get {
                    // A null entry stays null instead of decoding to an empty string.
                    if ((this.nativeArray[this.indexInCurrentBlockArray] != null)) {
                        return this.utf8Encoder.GetString(this.nativeArray[this.indexInCurrentBlockArray]);
                    }
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Booleans are packed 32 per uint, lowest bit first; position i is bit i % 32 of word i /
        /// 32.
        /// </summary>
        internal class RangeEnumeratorBooleanAsBitArray : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<bool> {
            
            private uint[] bitArray;
            
            /// <summary>
            /// Element count of the current block; it can be less than 32 times the word count.
            /// </summary>
            private int noOfValuesInBlock;
            
            public RangeEnumeratorBooleanAsBitArray(Elteno.Dxp.Data.Collections.DataBlock<bool>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // The direct cast throws InvalidCastException if a block is not the bit-array
                // class.
                this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                // The element count comes from the index span, because the last word may hold
                // unused bits.
                this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                            + 1);
            }
            
            public override bool Current {
                get {
                    // Reading past the block's element count throws instead of returning padding
                    // bits.
                    if ((this.indexInCurrentBlockArray >= this.noOfValuesInBlock)) {
                        throw new System.IndexOutOfRangeException();
                    }
                    // e.g. position 37 reads word 1, mask 1 << 5.
                    return (0 != (this.bitArray[(this.indexInCurrentBlockArray / 32)] & (1 << (this.indexInCurrentBlockArray % 32))));
                }
            }
        }
        
        /// <summary>
        /// For bool columns mixing plain arrays, bit arrays, constants and step blocks; step blocks
        /// are read through the indexer.
        /// </summary>
        internal class RangeEnumeratorBoolean : Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumerator<bool> {
            
            /// <summary>
            /// Packed words of a bit-array block.
            /// </summary>
            private uint[] bitArray;
            
            /// <summary>
            /// Value of a constant block.
            /// </summary>
            private bool constValue;
            
            /// <summary>
            /// Element count of a bit-array block; GetFromBitArrayBlock checks positions against
            /// it.
            /// </summary>
            private int noOfValuesInBlock;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean.BooleanBlockGetter currentValue;
            
            public RangeEnumeratorBoolean(Elteno.Dxp.Data.Collections.DataBlock<bool>[] dataBlocks, int start, int end) : 
                    base(dataBlocks, start, end) {
            }
            
            protected override void SetBlockData() {
                // A fixed-size bool block holds a plain bool[].
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean.BooleanBlockGetter(this.GetFromTrueBooleanBlock);
                    this.blockArray = ((bool[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockBooleanAsBitArray)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean.BooleanBlockGetter(this.GetFromBitArrayBlock);
                        this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                        this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                                    + 1);
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean.BooleanBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<bool>).Value;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStepwiseConstant)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.RangeEnumeratorBoolean.BooleanBlockGetter(this.GetFromCompactBlock);
                            }
                            else {
                                throw new System.InvalidOperationException("RangeEnumeratorBoolean was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
            }
            
            private bool GetFromTrueBooleanBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private bool GetFromBitArrayBlock() {
                if ((this.indexInCurrentBlockArray >= this.noOfValuesInBlock)) {
                    throw new System.IndexOutOfRangeException();
                }
                // e.g. position 31 reads word 0 with mask 1 << 31.
                return (0 != (this.bitArray[(this.indexInCurrentBlockArray / 32)] & (1 << (this.indexInCurrentBlockArray % 32))));
            }
            
            private bool GetFromConstantBlock() {
                return this.constValue;
            }
            
            private bool GetFromCompactBlock() {
                return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
            }
            
            public override bool Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate bool BooleanBlockGetter();
        }
        
        /// <summary>
        /// Stores the factory and index sequence; each GetEnumerator makes a new forward
        /// enumerator.
        /// </summary>
        internal class ForwardEnumerable<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable {
            
            /// <summary>
            /// Factory chosen by DetermineIterators.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T> creator;
            
            private Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList;
            
            /// <summary>
            /// Enumerated again by each new enumerator; that enumerator's constructor may also step
            /// it once and Reset it.
            /// </summary>
            private System.Collections.Generic.IEnumerable<int> indexes;
            
            public ForwardEnumerable(Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorDelegate<T> creator, Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
                this.creator = creator;
                this.blockList = blockList;
                this.indexes = indexes;
            }
            
            public System.Collections.Generic.IEnumerator<T> GetEnumerator() {
                // Each call builds an enumerator that locks its first block at once, before any
                // MoveNext.
                return creator(blockList, indexes);
            }
            
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }
        
        /// <summary>
        /// Visits an arbitrary sequence of global indexes, keeping one block locked and switching
        /// only when an index falls outside it.
        /// </summary>
        internal class ForwardEnumerator<T> : System.Collections.Generic.IEnumerator<T>, System.IDisposable, System.Collections.IEnumerator {
            
            /// <summary>
            /// Null when the index sequence or the data is empty.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList;
            
            /// <summary>
            /// Block holding the latest index; set only right before its Lock call.
            /// </summary>
            protected Elteno.Dxp.Data.Collections.DataBlock<T> dataBlock;
            
            protected T[] blockArray;
            
            private int indexForCurrentBlock;
            
            /// <summary>
            /// FirstIndex of the current block; subtracted from each global index.
            /// </summary>
            protected int firstIndexInCurrentBlock;
            
            /// <summary>
            /// LastIndex of the current block; an index above it forces a block switch.
            /// </summary>
            private int lastIndexInCurrentBlock;
            
            /// <summary>
            /// globalIndex minus firstIndexInCurrentBlock.
            /// </summary>
            protected int indexInCurrentBlockArray;
            
            /// <summary>
            /// The caller's index sequence, Reset after the peek in the constructor.
            /// </summary>
            private System.Collections.Generic.IEnumerator<int> indexEnum;
            
            /// <summary>
            /// Index from the latest MoveNext, or the first index after construction.
            /// </summary>
            protected int globalIndex;
            
            /// <summary>
            /// Count of block 0, the divisor for fixed-size types.
            /// </summary>
            private int blockSize;
            
            private bool disposed;
            
            /// <summary>
            /// Whether Current reads blockArray or uses the indexer.
            /// </summary>
            private bool useArray;
            
            /// <summary>
            /// Cached HasFixedSize result, so a switch does not ask again.
            /// </summary>
            private bool isFixedSize;
            
            public ForwardEnumerator(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) {
                // A null sequence is rejected at once; an empty one leaves dataBlock null so
                // Dispose does nothing.
                if ((indexes == null)) {
                    throw new System.ArgumentException("IEnumerable is null");
                }
                // The sequence's enumerator exists before the empty checks, so MoveNext on an
                // empty sequence returns false at once.
                this.indexEnum = indexes.GetEnumerator();
                // An IndexSet gives its first element without enumerating, and its capacity is
                // checked against the last index in the buffer.
                Elteno.Dxp.Data.IndexSet indexSet = (indexes as Elteno.Dxp.Data.IndexSet);
                if ((indexSet != null)) {
                    if ((indexSet.Count == 0)) {
                        // An empty IndexSet leaves dataBlock null, so MoveNext returns false from
                        // the sequence alone.
                        return;
                    }
                    // The bounds passed are 0 and the buffer's last index, or -1 without blocks,
                    // and the value is Capacity - 1; e.g. blocks ending at 2999 with Capacity 3000
                    // pass the value 2999.
                    Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentRangeAfterContractBlock("indexes", 0d, (double)(((blockList == null) 
                                    || (blockList.Length == 0)) ? -1 : blockList[(blockList.Length - 1)].LastIndex), (double)(indexSet.Capacity - 1));
                    // First gives the first member without advancing indexEnum, so this path needs
                    // no Reset.
                    this.globalIndex = indexSet.First;
                }
                else {
                    // For other sequences the first index is peeked and then Reset, so MoveNext
                    // yields it again; the sequence must support Reset.
                    if ((this.indexEnum.MoveNext() == false)) {
                        // Reset here as well, so both early exits leave the sequence in the same
                        // state.
                        this.indexEnum.Reset();
                        return;
                    }
                    this.globalIndex = this.indexEnum.Current;
                    this.indexEnum.Reset();
                }
                // With no data no block is locked; if indexes were given, MoveNext would then fail
                // on the null block.
                if (((blockList.Length == 0) 
                            || (blockList[0].Count == 0))) {
                    return;
                }
                // Placeholders; each is overwritten below before MoveNext can run.
                this.indexForCurrentBlock = -1;
                this.firstIndexInCurrentBlock = -1;
                this.lastIndexInCurrentBlock = -1;
                this.blockList = blockList;
                this.blockSize = blockList[0].Count;
                if ((blockList[0].Storage.PagedOutItemCount > 0)) {
                    // The index sequence itself is passed for the page-in request, not a block
                    // span.
                    Elteno.Dxp.Data.Collections.DataBuffer<T>.InitBackgroundPageIn(blockList, indexes);
                }
                this.isFixedSize = Elteno.Dxp.Data.DataType.HasFixedSize(typeof(T));
                if (this.isFixedSize) {
                    // e.g. first index 2500 with blockSize 1000 gives block 2.
                    this.indexForCurrentBlock = (this.globalIndex / this.blockSize);
                }
                else {
                    Elteno.Dxp.Data.Collections.DataBlock[] blocks = blockList;
                    this.indexForCurrentBlock = Elteno.Dxp.Data.Collections.DataBlock.FindBlock(blocks, this.globalIndex);
                }
                this.dataBlock = blockList[this.indexForCurrentBlock];
                // The first block is locked in the constructor, so an enumerator that is never
                // advanced still holds it until Dispose.
                this.dataBlock.Lock();
                this.firstIndexInCurrentBlock = this.dataBlock.FirstIndex;
                this.lastIndexInCurrentBlock = this.dataBlock.LastIndex;
                // Worked case: indexes 5, 1203, 1204 with blocks of 1000. The constructor locks
                // block 0; MoveNext gives 5 there, then 1203 passes LastIndex 999, so block 0 is
                // released and block 1 is locked at position 203; 1204 stays in block 1 at
                // position 204.
                this.indexInCurrentBlockArray = (this.globalIndex - this.firstIndexInCurrentBlock);
                this.SetBlockData();
            }
            
            ~ForwardEnumerator() {
                Elteno.Dxp.Internal.Diagnostics.CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
                this.Dispose(false);
            }
            
            public bool MoveNext() {
                // When the sequence ends, the current block stays locked until Dispose or the
                // finalizer releases it.
                if ((this.indexEnum.MoveNext() == false)) {
                    return false;
                }
                this.globalIndex = this.indexEnum.Current;
                // The position is computed before the bound check, so an index in the same block
                // needs no more work.
                this.indexInCurrentBlockArray = (this.globalIndex - this.firstIndexInCurrentBlock);
                // Only the upper bound is tested: indexes are expected ascending, and a lower
                // index in the same block gives a negative array position.
                if ((this.globalIndex <= this.lastIndexInCurrentBlock)) {
                    return true;
                }
                // The old block is unlocked and marked used before the new one is found and
                // locked, so only one lock is held.
                this.dataBlock.Unlock();
                // Declared outside both branches because the LRU mark and FindBlock both use it.
                Elteno.Dxp.Data.Collections.DataBlock[] blocks;
                if (this.dataBlock.HasBeenRegistred) {
                    Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.blockList[0].Storage;
                    blocks = this.blockList;
                    storage.MarkBlockLRULocallyInCollection(blocks, this.indexForCurrentBlock);
                }
                // The jump may skip blocks; the target is found again by division or by FindBlock.
                if (this.isFixedSize) {
                    this.indexForCurrentBlock = (this.globalIndex / this.blockSize);
                }
                else {
                    blocks = this.blockList;
                    this.indexForCurrentBlock = Elteno.Dxp.Data.Collections.DataBlock.FindBlock(blocks, this.globalIndex);
                }
                this.dataBlock = this.blockList[this.indexForCurrentBlock];
                // Blocks skipped over by the jump are never locked.
                this.dataBlock.Lock();
                this.firstIndexInCurrentBlock = this.dataBlock.FirstIndex;
                this.lastIndexInCurrentBlock = this.dataBlock.LastIndex;
                this.indexInCurrentBlockArray = (this.globalIndex - this.firstIndexInCurrentBlock);
                this.SetBlockData();
                return true;
            }
            
            protected virtual void SetBlockData() {
                if (this.dataBlock.ContainsBlockArray) {
                    this.blockArray = ((T[])(this.dataBlock.Block));
                    this.useArray = true;
                    return;
                }
                this.useArray = false;
            }
            
            public virtual T Current {
                get {
                    if (this.useArray) {
                        return this.blockArray[this.indexInCurrentBlockArray];
                    }
                    // The indexer takes a global index, which globalIndex already is.
                    return this.dataBlock[this.globalIndex];
                }
            }
            
            public void Reset() {
                // Not supported; a new enumerator is obtained through ForwardEnumerable instead.
                throw new System.NotSupportedException();
            }
            
            /// <summary>
            /// Unlike the range version there is no lock flag; a non-null dataBlock is taken as
            /// locked.
            /// </summary>
            protected void Dispose(bool disposing) {
                if ((this.disposed == false)) {
                    if ((this.dataBlock != null)) {
                        // The unlock runs both when disposing and when finalizing.
                        this.dataBlock.Unlock();
                        if (((disposing 
                                    && (this.blockList != null)) 
                                    && this.dataBlock.HasBeenRegistred)) {
                            Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.blockList[0].Storage;
                            Elteno.Dxp.Data.Collections.DataBlock[] blocks = this.blockList;
                            storage.MarkBlockLRULocallyInCollection(blocks, this.indexForCurrentBlock);
                        }
                        // Cleared so that a repeated call finds nothing to unlock.
                        this.dataBlock = null;
                    }
                    this.disposed = true;
                }
            }
            
            public void Dispose() {
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
            
            object System.Collections.IEnumerator.Current {
                get {
                    return this.Current;
                }
            }
        }
        
        /// <summary>
        /// Forward reader for array-only blocks: Block is cast to T[] at each switch, and Current
        /// indexes it directly.
        /// </summary>
        internal class ForwardEnumeratorNoCompressedDataBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<T> {
            
            public ForwardEnumeratorNoCompressedDataBlocks(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.blockArray = ((T[])(this.dataBlock.Block));
            }
            
            public override T Current {
                get {
                    return this.blockArray[this.indexInCurrentBlockArray];
                }
            }
        }
        
        /// <summary>
        /// Int reads over mixed blocks; besides the encodings of the range version it also handles
        /// constant and linear-ramp blocks.
        /// </summary>
        internal class ForwardEnumeratorInt : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<int> {
            
            /// <summary>
            /// Shift for narrow stored ints.
            /// </summary>
            private int offset;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            /// <summary>
            /// Value of a constant block.
            /// </summary>
            private int constValue;
            
            /// <summary>
            /// Ramp value at local position 0.
            /// </summary>
            private int startValue;
            
            /// <summary>
            /// Ramp increase per position.
            /// </summary>
            private int step;
            
            /// <summary>
            /// Decoder for the current block's layout, replaced at each switch.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter currentValue;
            
            public ForwardEnumeratorInt(Elteno.Dxp.Data.Collections.DataBlock<int>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    // Among non-array blocks, constants and ramps are tested first; any other
                    // non-array block falls back to the indexer.
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<int>).Value;
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLinearRampInt)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromLinearBlock);
                            Elteno.Dxp.Data.Collections.DataBlockLinearRampInt block = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockLinearRampInt);
                            this.startValue = block.StartValue;
                            this.step = block.Step;
                        }
                        else {
                            // Any other non-array block is read through the indexer.
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromCompactBlock);
                        }
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromTrueIntBlock);
                        this.blockArray = ((int[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorInt.IntBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                throw new System.InvalidOperationException("ForwardEnumeratorInt was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
                // Reloaded per block; each block has its own offset.
                this.offset = this.dataBlock.Offset;
            }
            
            private int GetFromTrueIntBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private int GetFromByteBlock() {
                // e.g. stored 12 with offset 2 gives 10.
                return (this.byteData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private int GetFromUShortBlock() {
                return (this.ushortData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private int GetFromCompactBlock() {
                // globalIndex is already global, so no FirstIndex is added.
                return this.dataBlock[this.globalIndex];
            }
            
            private int GetFromConstantBlock() {
                return this.constValue;
            }
            
            private int GetFromLinearBlock() {
                // The ramp position is the local index in the block; e.g. start 0, step 2, global
                // 1005 in a block starting at 1000 gives 10.
                return (this.startValue + (this.step * this.indexInCurrentBlockArray));
            }
            
            public override int Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate int IntBlockGetter();
        }
        
        /// <summary>
        /// Mixed long blocks at arbitrary indexes: plain long[], byte, ushort and uint widths with
        /// an offset, constants, and the indexer for other non-array blocks.
        /// </summary>
        internal class ForwardEnumeratorLong : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<long> {
            
            private long offset;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private uint[] uintData;
            
            /// <summary>
            /// Value of a constant block.
            /// </summary>
            private long constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter currentValue;
            
            public ForwardEnumeratorLong(Elteno.Dxp.Data.Collections.DataBlock<long>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    // Among non-array blocks only constants are decoded here; ramps exist only for
                    // int.
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<long>).Value;
                    }
                    else {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromCompactBlock);
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromTrueLongBlock);
                        this.blockArray = ((long[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorLong.LongBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                }
                                else {
                                    throw new System.InvalidOperationException("ForwardEnumeratorLong was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                this.offset = this.dataBlock.Offset;
            }
            
            private long GetFromTrueLongBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private long GetFromByteBlock() {
                return (this.byteData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromUShortBlock() {
                return (this.ushortData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromUIntBlock() {
                // e.g. stored 3000000000 with offset 0 gives 3000000000 as a long.
                return (this.uintData[this.indexInCurrentBlockArray] - this.offset);
            }
            
            private long GetFromCompactBlock() {
                return this.dataBlock[this.globalIndex];
            }
            
            private long GetFromConstantBlock() {
                return this.constValue;
            }
            
            public override long Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate long LongBlockGetter();
        }
        
        /// <summary>
        /// Mixed TimeSpan blocks at arbitrary indexes; narrow widths decode as factor times stored
        /// value minus offset ticks.
        /// </summary>
        internal class ForwardEnumeratorTimeSpan : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<System.TimeSpan> {
            
            private long offset;
            
            private long factor;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private uint[] uintData;
            
            /// <summary>
            /// Value of a constant block.
            /// </summary>
            private System.TimeSpan constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter currentValue;
            
            public ForwardEnumeratorTimeSpan(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<System.TimeSpan>).Value;
                    }
                    else {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromCompactBlock);
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromTrueTimeSpanBlock);
                        this.blockArray = ((System.TimeSpan[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                            this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorTimeSpan.TimeSpanBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                    this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
                                }
                                else {
                                    throw new System.InvalidOperationException("ForwardEnumeratorTimeSpan was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                // Offset is kept in ticks for the long arithmetic below.
                this.offset = this.dataBlock.Offset.Ticks;
            }
            
            private System.TimeSpan GetFromTrueTimeSpanBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private System.TimeSpan GetFromByteBlock() {
                // e.g. factor 10000000, stored 3, offset 10000000 gives 20000000 ticks, which is 2
                // seconds.
                return new System.TimeSpan(((this.factor * this.byteData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUShortBlock() {
                return new System.TimeSpan(((this.factor * this.ushortData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUIntBlock() {
                return new System.TimeSpan(((this.factor * this.uintData[this.indexInCurrentBlockArray]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromCompactBlock() {
                return this.dataBlock[this.globalIndex];
            }
            
            private System.TimeSpan GetFromConstantBlock() {
                return this.constValue;
            }
            
            public override System.TimeSpan Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate System.TimeSpan TimeSpanBlockGetter();
        }
        
        /// <summary>
        /// Mixed string blocks at arbitrary indexes; like the range version it accepts plain, UTF-8
        /// and constant blocks only.
        /// </summary>
        internal class ForwardEnumeratorString : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<string> {
            
            private byte[][] utf8Data;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            private string constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorString.StringBlockGetter currentValue;
            
            public ForwardEnumeratorString(Elteno.Dxp.Data.Collections.DataBlock<string>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
                // Set after the base constructor has already run SetBlockData; only
                // GetFromUtf8Block uses it.
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            protected override void SetBlockData() {
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.VariableSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorString.StringBlockGetter(this.GetFromTrueStringBlock);
                    this.blockArray = ((string[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStringAsUtf8)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorString.StringBlockGetter(this.GetFromUtf8Block);
                        this.utf8Data = ((byte[][])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorString.StringBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<string>).Value;
                        }
                        else {
                            throw new System.InvalidOperationException("ForwardEnumeratorString was used with unknown DataBlock type: " + dataBlock.BlockType);
                        }
                    }
                }
            }
            
            private string GetFromTrueStringBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private string GetFromUtf8Block() {
                byte[] bytes = this.utf8Data[this.indexInCurrentBlockArray];
                // A null entry gives null, not an empty string.
                if ((bytes == null)) {
                    return null;
                }
                return this.utf8Encoder.GetString(bytes);
            }
            
            private string GetFromConstantBlock() {
                return this.constValue;
            }
            
            public override string Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate string StringBlockGetter();
        }
        
        /// <summary>
        /// Forward reader for all-constant columns: the value is loaded per block and returned for
        /// every index in it.
        /// </summary>
        internal class ForwardEnumeratorConstantBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<T> {
            
            private T value;
            
            public ForwardEnumeratorConstantBlock(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.value = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<T>).Value;
            }
            
            public override T Current {
                get {
                    return this.value;
                }
            }
        }
        
        /// <summary>
        /// Forward reader for columns made only of int ramp blocks.
        /// </summary>
        internal class ForwardEnumeratorLinearRampBlock : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<int> {
            
            private int startValue;
            
            private int step;
            
            public ForwardEnumeratorLinearRampBlock(Elteno.Dxp.Data.Collections.DataBlock<int>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                Elteno.Dxp.Data.Collections.DataBlockLinearRampInt block = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockLinearRampInt);
                this.startValue = block.StartValue;
                this.step = block.Step;
            }
            
            public override int Current {
                get {
                    // e.g. start 50, step -1, global index 1003 in a block from 1000 gives 47.
                    return (this.startValue + (this.step * this.indexInCurrentBlockArray));
                }
            }
        }
        
        /// <summary>
        /// Indexes can jump, so a lower index than the current run does not trigger a new search
        /// and reuses the run value.
        /// </summary>
        internal class ForwardEnumeratorStepwiseConstantDataBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<T> {
            
            private T[] values;
            
            private int[] indexes;
            
            private Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T> stepBlock;
            
            private int nextLocalIndexValue;
            
            private int localIndex;
            
            public ForwardEnumeratorStepwiseConstantDataBlock(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.stepBlock = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T>);
                this.values = stepBlock.Values;
                this.indexes = stepBlock.Indexes;
                // Run 0 is taken at every block entry, even when the first index read lies far
                // into the block; the first Current then searches.
                this.localIndex = 0;
                this.nextLocalIndexValue = this.indexes[1];
            }
            
            public override T Current {
                get {
                    // Worked case: runs start at 500, 520, 560 in a block from 500. Index 510
                    // keeps run 0; index 530 reaches 520, so the search runs and the next bound
                    // becomes the start after the run found.
                    if (((this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray) 
                                >= this.nextLocalIndexValue)) {
                        this.localIndex = this.stepBlock.FindValueIndex((this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray));
                        if ((this.localIndex < (this.stepBlock.Indexes.Length - 1))) {
                            this.nextLocalIndexValue = this.stepBlock.Indexes[(this.localIndex + 1)];
                        }
                        else {
                            // In the last run the bound is one past LastIndex, so later indexes in
                            // this block reuse the run.
                            this.nextLocalIndexValue = (this.stepBlock.LastIndex + 1);
                        }
                    }
                    return this.values[this.localIndex];
                }
            }
        }
        
        /// <summary>
        /// Forward reader for mixed blocks, none of which has an array.
        /// </summary>
        internal class ForwardEnumeratorNoArrayBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<T> {
            
            public ForwardEnumeratorNoArrayBlocks(Elteno.Dxp.Data.Collections.DataBlock<T>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
            }
            
            public override T Current {
                get {
                    // firstIndexInCurrentBlock plus the position equals globalIndex.
                    return this.dataBlock[(this.firstIndexInCurrentBlock + this.indexInCurrentBlockArray)];
                }
            }
        }
        
        /// <summary>
        /// Uniform int-as-byte forward reader.
        /// </summary>
        internal class ForwardEnumeratorIntAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<int> {
            
            private byte[] nativeArray;
            
            private int offset;
            
            public ForwardEnumeratorIntAsByte(Elteno.Dxp.Data.Collections.DataBlock<int>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override int Current {
                get {
                    // e.g. stored 50 with offset 20 gives 30.
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform int-as-ushort forward reader.
        /// </summary>
        internal class ForwardEnumeratorIntAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<int> {
            
            private ushort[] nativeArray;
            
            private int offset;
            
            public ForwardEnumeratorIntAsUShort(Elteno.Dxp.Data.Collections.DataBlock<int>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override int Current {
                get {
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-byte forward reader.
        /// </summary>
        internal class ForwardEnumeratorLongAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<long> {
            
            private byte[] nativeArray;
            
            private long offset;
            
            public ForwardEnumeratorLongAsByte(Elteno.Dxp.Data.Collections.DataBlock<long>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-ushort forward reader.
        /// </summary>
        internal class ForwardEnumeratorLongAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<long> {
            
            private ushort[] nativeArray;
            
            private long offset;
            
            public ForwardEnumeratorLongAsUShort(Elteno.Dxp.Data.Collections.DataBlock<long>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform long-as-uint forward reader.
        /// </summary>
        internal class ForwardEnumeratorLongAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<long> {
            
            private uint[] nativeArray;
            
            private long offset;
            
            public ForwardEnumeratorLongAsUInt(Elteno.Dxp.Data.Collections.DataBlock<long>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
            
            public override long Current {
                get {
                    return (this.nativeArray[this.indexInCurrentBlockArray] - this.offset);
                }
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-byte forward reader.
        /// </summary>
        internal class ForwardEnumeratorTimeSpanAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<System.TimeSpan> {
            
            private byte[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public ForwardEnumeratorTimeSpanAsByte(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-ushort forward reader.
        /// </summary>
        internal class ForwardEnumeratorTimeSpanAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<System.TimeSpan> {
            
            private ushort[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public ForwardEnumeratorTimeSpanAsUShort(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-uint forward reader.
        /// </summary>
        internal class ForwardEnumeratorTimeSpanAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<System.TimeSpan> {
            
            private uint[] nativeArray;
            
            private long offset;
            
            private long factor;
            
            public ForwardEnumeratorTimeSpanAsUInt(Elteno.Dxp.Data.Collections.DataBlock<System.TimeSpan>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
            }
            
            public override System.TimeSpan Current {
                get {
                    return new System.TimeSpan(((this.factor * this.nativeArray[this.indexInCurrentBlockArray]) 
                                    - this.offset));
                }
            }
        }
        
        /// <summary>
        /// Uniform UTF-8 forward reader; each Current call decodes a new string.
        /// </summary>
        internal class ForwardEnumeratorStringAsUtf8 : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<string> {
            
            private byte[][] nativeArray;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            public ForwardEnumeratorStringAsUtf8(Elteno.Dxp.Data.Collections.DataBlock<string>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            protected override void SetBlockData() {
                this.nativeArray = ((byte[][])(this.dataBlock.Block));
            }
            
            public override string Current {
                get {
                    if ((this.nativeArray[this.indexInCurrentBlockArray] != null)) {
                        return this.utf8Encoder.GetString(this.nativeArray[this.indexInCurrentBlockArray]);
                    }
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Uniform bit-packed forward reader.
        /// </summary>
        internal class ForwardEnumeratorBooleanAsBitArray : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<bool> {
            
            private uint[] bitArray;
            
            private int noOfValuesInBlock;
            
            public ForwardEnumeratorBooleanAsBitArray(Elteno.Dxp.Data.Collections.DataBlock<bool>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                            + 1);
            }
            
            public override bool Current {
                get {
                    if ((this.indexInCurrentBlockArray >= this.noOfValuesInBlock)) {
                        throw new System.IndexOutOfRangeException();
                    }
                    // e.g. position 64 reads word 2 with mask 1 << 0.
                    return (0 != (this.bitArray[(this.indexInCurrentBlockArray / 32)] & (1 << (this.indexInCurrentBlockArray % 32))));
                }
            }
        }
        
        /// <summary>
        /// Mixed bool forward reader: plain bool[], bit arrays and constants are decoded, step runs
        /// go through the indexer.
        /// </summary>
        internal class ForwardEnumeratorBoolean : Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumerator<bool> {
            
            private uint[] bitArray;
            
            private bool constValue;
            
            private int noOfValuesInBlock;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean.BooleanBlockGetter currentValue;
            
            public ForwardEnumeratorBoolean(Elteno.Dxp.Data.Collections.DataBlock<bool>[] blockList, System.Collections.Generic.IEnumerable<int> indexes) : 
                    base(blockList, indexes) {
            }
            
            protected override void SetBlockData() {
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean.BooleanBlockGetter(this.GetFromTrueBooleanBlock);
                    this.blockArray = ((bool[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockBooleanAsBitArray)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean.BooleanBlockGetter(this.GetFromBitArrayBlock);
                        this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                        this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                                    + 1);
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean.BooleanBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<bool>).Value;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStepwiseConstant)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.ForwardEnumeratorBoolean.BooleanBlockGetter(this.GetFromCompactBlock);
                            }
                            else {
                                throw new System.InvalidOperationException("ForwardEnumeratorBoolean was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
            }
            
            private bool GetFromTrueBooleanBlock() {
                return this.blockArray[this.indexInCurrentBlockArray];
            }
            
            private bool GetFromBitArrayBlock() {
                if ((this.indexInCurrentBlockArray >= this.noOfValuesInBlock)) {
                    throw new System.IndexOutOfRangeException();
                }
                return (0 != (this.bitArray[(this.indexInCurrentBlockArray / 32)] & (1 << (this.indexInCurrentBlockArray % 32))));
            }
            
            private bool GetFromConstantBlock() {
                return this.constValue;
            }
            
            private bool GetFromCompactBlock() {
                return this.dataBlock[this.globalIndex];
            }
            
            public override bool Current {
                get {
                    return this.currentValue();
                }
            }
            
            private delegate bool BooleanBlockGetter();
        }
        
        /// <summary>
        /// Copies the inclusive range start..stop into storeArray from position 0, keeping one
        /// block locked at a time; storeArray must hold stop - start + 1 items.
        /// </summary>
        internal class GetValues<T> {
            
            /// <summary>
            /// -1 means no block is held, so the first FindBlock always switches and locks.
            /// </summary>
            protected int currentBlockIndex = -1;
            
            /// <summary>
            /// FirstIndex of the held block; subtracted from index for array reads.
            /// </summary>
            protected int firstIndexInBlock;
            
            /// <summary>
            /// LastIndex of the held block; an index above it calls FindBlock.
            /// </summary>
            protected int lastIndexInBlock;
            
            /// <summary>
            /// Global index being copied; also the input of FindBlock.
            /// </summary>
            protected int index;
            
            /// <summary>
            /// The held, locked block; null between calls.
            /// </summary>
            protected Elteno.Dxp.Data.Collections.DataBlock<T> dataBlock;
            
            /// <summary>
            /// Set by the base SwitchBlock; subclasses with their own decoders do not use it.
            /// </summary>
            protected bool useArray;
            
            protected T[] blockArray;
            
            /// <summary>
            /// Next slot of storeArray to write, counted from 0.
            /// </summary>
            protected int storeIndex;
            
            /// <summary>
            /// The buffer's FindBlock and DataBlocks are read at each switch.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBuffer<T> buffer;
            
            internal GetValues(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer) {
                this.buffer = buffer;
            }
            
            /// <summary>
            /// Clearing the bounds to -1 makes the first loop step compare with a known state; the
            /// block is already located before the loop.
            /// </summary>
            internal virtual void GetTheValues(int start, int stop, T[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                // index must hold start before FindBlock, which reads the field.
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                // stop is inclusive; if stop is below start nothing is copied but the first block
                // is still locked and then released.
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    // Worked case: start 998, stop 1001, blocks of 1000. Slots 0 and 1 come from
                    // block 0; at 1000 the index passes LastIndex 999, FindBlock moves to block 1,
                    // and slots 2 and 3 get the values at 1000 and 1001.
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    if (this.useArray) {
                        // Array reads subtract FirstIndex to get the local position.
                        storeArray[this.storeIndex] = this.blockArray[(this.index - this.firstIndexInBlock)];
                    }
                    else {
                        // The indexer takes the global index as it is.
                        storeArray[this.storeIndex] = this.dataBlock[this.index];
                    }
                    this.storeIndex = (this.storeIndex + 1);
                }
                // Releases the last locked block; if a read throws before this, the block stays
                // locked.
                this.Epilogue();
            }
            
            /// <summary>
            /// The buffer lookup returns -1 for an index outside the data, which is turned into an
            /// ArgumentException.
            /// </summary>
            protected void FindBlock() {
                // The buffer maps the global index to a block number.
                int blockIndex = this.buffer.FindBlock(this.index);
                // A block number past the end of the array is refused just like -1.
                if (((blockIndex == -1) 
                            || (blockIndex >= this.buffer.DataBlocks.Length))) {
                    throw new System.ArgumentException("GetValues called with illegal index");
                }
                // Staying in the same block skips the unlock, lock and SwitchBlock.
                if ((blockIndex != this.currentBlockIndex)) {
                    // The block being left is marked used before it is unlocked, the reverse of
                    // the order the enumerators use.
                    if ((this.dataBlock != null)) {
                        if (this.dataBlock.HasBeenRegistred) {
                            Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.buffer.DataBlocks[0].Storage;
                            Elteno.Dxp.Data.Collections.DataBlock[] blocks = this.buffer.DataBlocks;
                            storage.MarkBlockLRULocallyInCollection(blocks, this.currentBlockIndex);
                        }
                        this.dataBlock.Unlock();
                    }
                    // The new block is locked before its bounds and decoder are read.
                    this.dataBlock = this.buffer.DataBlocks[blockIndex];
                    this.dataBlock.Lock();
                    this.currentBlockIndex = blockIndex;
                    this.firstIndexInBlock = this.dataBlock.FirstIndex;
                    this.lastIndexInBlock = this.dataBlock.LastIndex;
                    // SwitchBlock lets each subclass cache its decode state for the new block.
                    this.SwitchBlock();
                }
            }
            
            /// <summary>
            /// Called after the copy loop: releases the held block and resets currentBlockIndex, so
            /// the same object can copy another range.
            /// </summary>
            protected void Epilogue() {
                if ((this.dataBlock != null)) {
                    if (this.dataBlock.HasBeenRegistred) {
                        Elteno.Dxp.Data.Collections.DataBlockStorage storage = this.buffer.DataBlocks[0].Storage;
                        Elteno.Dxp.Data.Collections.DataBlock[] blocks = this.buffer.DataBlocks;
                        storage.MarkBlockLRULocallyInCollection(blocks, this.currentBlockIndex);
                    }
                    this.dataBlock.Unlock();
                    this.dataBlock = null;
                    this.currentBlockIndex = -1;
                }
            }
            
            /// <summary>
            /// Compressed blocks go through the indexer; others are read from their T[] array.
            /// </summary>
            protected virtual void SwitchBlock() {
                // Here IsCompressedBlockType decides, not ContainsBlockArray as in the
                // enumerators.
                if (this.dataBlock.IsCompressedBlockType()) {
                    this.useArray = false;
                    return;
                }
                this.blockArray = ((T[])(this.dataBlock.Block));
                this.useArray = true;
            }
        }
        
        /// <summary>
        /// All blocks hold plain T[] arrays, so every copy is a direct array read.
        /// </summary>
        internal class GetValuesNoCompressedDataBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> {
            
            internal GetValuesNoCompressedDataBlocks(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer) : 
                    base(buffer) {
            }
            
            /// <summary>
            /// Same walk as the base method, without the useArray branch.
            /// </summary>
            internal override void GetTheValues(int start, int stop, T[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.storeIndex = 0;
                this.FindBlock();
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.blockArray[(this.index - this.firstIndexInBlock)];
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            /// <summary>
            /// Cast with no check; DetermineIterators picks this copier only for uniform array
            /// blocks.
            /// </summary>
            protected override void SwitchBlock() {
                this.blockArray = ((T[])(this.dataBlock.Block));
            }
        }
        
        /// <summary>
        /// Copies int values from mixed blocks, choosing a read delegate on each block switch.
        /// </summary>
        internal class GetValuesInt : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<int> {
            
            /// <summary>
            /// Per-block shift for narrow widths.
            /// </summary>
            private int offset;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private int constValue;
            
            private int startValue;
            
            private int step;
            
            /// <summary>
            /// Decoder for the held block, replaced by SwitchBlock.
            /// </summary>
            private Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter currentValue;
            
            internal GetValuesInt(Elteno.Dxp.Data.Collections.DataBuffer<int> buffer) : 
                    base(buffer) {
            }
            
            /// <summary>
            /// Same walk as the base method; only the read of each slot goes through currentValue.
            /// </summary>
            internal override void GetTheValues(int start, int stop, int[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.currentValue();
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            /// <summary>
            /// Constant and ramp blocks are decoded directly; other non-array blocks fall back to
            /// the indexer.
            /// </summary>
            protected override void SwitchBlock() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<int>).Value;
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLinearRampInt)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromLinearBlock);
                            Elteno.Dxp.Data.Collections.DataBlockLinearRampInt block = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockLinearRampInt);
                            this.startValue = block.StartValue;
                            this.step = block.Step;
                        }
                        else {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromCompactBlock);
                        }
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromTrueIntBlock);
                        this.blockArray = ((int[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockIntAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesInt.IntBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                throw new System.InvalidOperationException("GetValues was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
                this.offset = this.dataBlock.Offset;
            }
            
            private int GetFromTrueIntBlock() {
                // The local position is index minus FirstIndex, computed on every call.
                return this.blockArray[(this.index - this.firstIndexInBlock)];
            }
            
            private int GetFromByteBlock() {
                // e.g. stored 7 with offset 7 gives 0.
                return (this.byteData[(this.index - this.firstIndexInBlock)] - this.offset);
            }
            
            private int GetFromUShortBlock() {
                return (this.ushortData[(this.index - this.firstIndexInBlock)] - this.offset);
            }
            
            private int GetFromCompactBlock() {
                return this.dataBlock[this.index];
            }
            
            private int GetFromConstantBlock() {
                return this.constValue;
            }
            
            private int GetFromLinearBlock() {
                // e.g. start 7, step 3, index 1002 in a block from 1000 gives 13.
                return (this.startValue + (this.step * (this.index - this.firstIndexInBlock)));
            }
            
            private delegate int IntBlockGetter();
        }
        
        /// <summary>
        /// Bulk copy for mixed long blocks, covering the same layouts as the forward long reader.
        /// </summary>
        internal class GetValuesLong : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<long> {
            
            private long offset;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private uint[] uintData;
            
            private long constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter currentValue;
            
            internal GetValuesLong(Elteno.Dxp.Data.Collections.DataBuffer<long> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, long[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.currentValue();
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<long>).Value;
                    }
                    else {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromCompactBlock);
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromTrueLongBlock);
                        this.blockArray = ((long[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockLongAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesLong.LongBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                }
                                else {
                                    throw new System.InvalidOperationException("GetValuesLong was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                this.offset = this.dataBlock.Offset;
            }
            
            private long GetFromTrueLongBlock() {
                return this.blockArray[(this.index - this.firstIndexInBlock)];
            }
            
            private long GetFromByteBlock() {
                return (this.byteData[(this.index - this.firstIndexInBlock)] - this.offset);
            }
            
            private long GetFromUShortBlock() {
                return (this.ushortData[(this.index - this.firstIndexInBlock)] - this.offset);
            }
            
            private long GetFromUIntBlock() {
                // e.g. stored 10 with offset 4 gives 6.
                return (this.uintData[(this.index - this.firstIndexInBlock)] - this.offset);
            }
            
            private long GetFromCompactBlock() {
                return this.dataBlock[this.index];
            }
            
            private long GetFromConstantBlock() {
                return this.constValue;
            }
            
            private delegate long LongBlockGetter();
        }
        
        /// <summary>
        /// Bulk copy for mixed TimeSpan blocks; factor and offset ticks are reloaded per block.
        /// </summary>
        internal class GetValuesTimeSpan : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<System.TimeSpan> {
            
            private long offset;
            
            private long factor;
            
            private byte[] byteData;
            
            private ushort[] ushortData;
            
            private uint[] uintData;
            
            private System.TimeSpan constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter currentValue;
            
            internal GetValuesTimeSpan(Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, System.TimeSpan[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.currentValue();
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                if ((this.dataBlock.ContainsBlockArray == false)) {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromConstantBlock);
                        this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<System.TimeSpan>).Value;
                    }
                    else {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromCompactBlock);
                    }
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromTrueTimeSpanBlock);
                        this.blockArray = ((System.TimeSpan[])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsByte)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromByteBlock);
                            this.byteData = ((byte[])(this.dataBlock.Block));
                            this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUShort)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromUShortBlock);
                                this.ushortData = ((ushort[])(this.dataBlock.Block));
                                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
                            }
                            else {
                                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockTimeSpanAsUInt)) {
                                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesTimeSpan.TimeSpanBlockGetter(this.GetFromUIntBlock);
                                    this.uintData = ((uint[])(this.dataBlock.Block));
                                    this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
                                }
                                else {
                                    throw new System.InvalidOperationException("GetValuesTimeSpan was used with unknown DataBlock type: " + dataBlock.BlockType);
                                }
                            }
                        }
                    }
                }
                this.offset = this.dataBlock.Offset.Ticks;
            }
            
            private System.TimeSpan GetFromTrueTimeSpanBlock() {
                return this.blockArray[(this.index - this.firstIndexInBlock)];
            }
            
            private System.TimeSpan GetFromByteBlock() {
                // e.g. factor 600000000, stored 2, offset 0 gives 1200000000 ticks, which is 2
                // minutes.
                return new System.TimeSpan(((this.factor * this.byteData[(this.index - this.firstIndexInBlock)]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUShortBlock() {
                return new System.TimeSpan(((this.factor * this.ushortData[(this.index - this.firstIndexInBlock)]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromUIntBlock() {
                return new System.TimeSpan(((this.factor * this.uintData[(this.index - this.firstIndexInBlock)]) 
                                - this.offset));
            }
            
            private System.TimeSpan GetFromCompactBlock() {
                return this.dataBlock[this.index];
            }
            
            private System.TimeSpan GetFromConstantBlock() {
                return this.constValue;
            }
            
            private delegate System.TimeSpan TimeSpanBlockGetter();
        }
        
        /// <summary>
        /// Bulk copy for mixed string blocks: plain arrays, UTF-8 arrays and constants.
        /// </summary>
        internal class GetValuesString : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<string> {
            
            private byte[][] utf8Data;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            private string constValue;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesString.StringBlockGetter currentValue;
            
            internal GetValuesString(Elteno.Dxp.Data.Collections.DataBuffer<string> buffer) : 
                    base(buffer) {
                // One encoder for the copier's lifetime, reused across calls.
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            internal override void GetTheValues(int start, int stop, string[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.currentValue();
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.VariableSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesString.StringBlockGetter(this.GetFromTrueStringBlock);
                    this.blockArray = ((string[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStringAsUtf8)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesString.StringBlockGetter(this.GetFromUtf8Block);
                        this.utf8Data = ((byte[][])(this.dataBlock.Block));
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesString.StringBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<string>).Value;
                        }
                        else {
                            throw new System.InvalidOperationException("GetValuesString was used with unknown DataBlock type: " + dataBlock.BlockType);
                        }
                    }
                }
            }
            
            private string GetFromTrueStringBlock() {
                return this.blockArray[(this.index - this.firstIndexInBlock)];
            }
            
            private string GetFromUtf8Block() {
                byte[] bytes = this.utf8Data[(this.index - this.firstIndexInBlock)];
                if ((bytes == null)) {
                    return null;
                }
                return this.utf8Encoder.GetString(bytes);
            }
            
            private string GetFromConstantBlock() {
                return this.constValue;
            }
            
            private delegate string StringBlockGetter();
        }
        
        /// <summary>
        /// When the whole range lies in the first block, a tight loop reads local positions,
        /// skipping the subtraction when the offset is zero.
        /// </summary>
        internal class GetValuesIntAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<int> {
            
            /// <summary>
            /// Byte array of the held block.
            /// </summary>
            private byte[] byteData;
            
            /// <summary>
            /// Offset of the held block.
            /// </summary>
            private int offset;
            
            internal GetValuesIntAsByte(Elteno.Dxp.Data.Collections.DataBuffer<int> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, int[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                // Here storeIndex is reset before FindBlock; the order has no effect, since
                // FindBlock does not touch it.
                this.storeIndex = 0;
                // FindBlock calls SwitchBlock, so byteData and offset belong to the first block
                // when the fast-path test below runs.
                this.FindBlock();
                // If the range leaves the first block, the general loop searches blocks as it
                // goes.
                if ((stop <= this.lastIndexInBlock)) {
                    // localStop and the loop index are local to the block here, while the field
                    // index holds a global index elsewhere.
                    int localStop = (stop - this.firstIndexInBlock);
                    // Worked case: first block 0..999, start 10, stop 12, offset 0. localStop is
                    // 12, so the loop runs over positions 10 to 12 and copies the bytes straight
                    // into slots 0 to 2.
                    if ((this.offset == 0)) {
                        this.index = (start - this.firstIndexInBlock);
                        for (; (this.index <= localStop); this.index = (this.index + 1)) {
                            storeArray[this.storeIndex] = this.byteData[this.index];
                            this.storeIndex = (this.storeIndex + 1);
                        }
                    }
                    else {
                        this.index = (start - this.firstIndexInBlock);
                        for (; (this.index <= localStop); this.index = (this.index + 1)) {
                            // With an offset, the subtraction is done per element, in int.
                            storeArray[this.storeIndex] = (this.byteData[this.index] - this.offset);
                            this.storeIndex = (this.storeIndex + 1);
                        }
                    }
                }
                else {
                    // The general loop starts again from start as a global index.
                    this.index = start;
                    for (; (this.index <= stop); this.index = (this.index + 1)) {
                        if ((this.index > this.lastIndexInBlock)) {
                            this.FindBlock();
                        }
                        storeArray[this.storeIndex] = (this.byteData[(this.index - this.firstIndexInBlock)] - this.offset);
                        this.storeIndex = (this.storeIndex + 1);
                    }
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.byteData = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
        }
        
        /// <summary>
        /// Same single-block fast path as the byte copier, over ushort arrays.
        /// </summary>
        internal class GetValuesIntAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<int> {
            
            private ushort[] ushortData;
            
            private int offset;
            
            internal GetValuesIntAsUShort(Elteno.Dxp.Data.Collections.DataBuffer<int> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, int[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.storeIndex = 0;
                this.FindBlock();
                if ((stop <= this.lastIndexInBlock)) {
                    int localStop = (stop - this.firstIndexInBlock);
                    if ((this.offset == 0)) {
                        this.index = (start - this.firstIndexInBlock);
                        for (; (this.index <= localStop); this.index = (this.index + 1)) {
                            storeArray[this.storeIndex] = this.ushortData[this.index];
                            this.storeIndex = (this.storeIndex + 1);
                        }
                    }
                    else {
                        this.index = (start - this.firstIndexInBlock);
                        for (; (this.index <= localStop); this.index = (this.index + 1)) {
                            storeArray[this.storeIndex] = (this.ushortData[this.index] - this.offset);
                            this.storeIndex = (this.storeIndex + 1);
                        }
                    }
                }
                else {
                    this.index = start;
                    for (; (this.index <= stop); this.index = (this.index + 1)) {
                        if ((this.index > this.lastIndexInBlock)) {
                            this.FindBlock();
                        }
                        storeArray[this.storeIndex] = (this.ushortData[(this.index - this.firstIndexInBlock)] - this.offset);
                        this.storeIndex = (this.storeIndex + 1);
                    }
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.ushortData = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
        }
        
        /// <summary>
        /// Uniform long-as-byte copier; it has no single-block fast path, and every slot subtracts
        /// the offset in long.
        /// </summary>
        internal class GetValuesLongAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<long> {
            
            private byte[] byteData;
            
            private long offset;
            
            internal GetValuesLongAsByte(Elteno.Dxp.Data.Collections.DataBuffer<long> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, long[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = (this.byteData[(this.index - this.firstIndexInBlock)] - this.offset);
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.byteData = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
        }
        
        /// <summary>
        /// Uniform long-as-ushort copier.
        /// </summary>
        internal class GetValuesLongAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<long> {
            
            private ushort[] ushortData;
            
            private long offset;
            
            internal GetValuesLongAsUShort(Elteno.Dxp.Data.Collections.DataBuffer<long> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, long[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = (this.ushortData[(this.index - this.firstIndexInBlock)] - this.offset);
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.ushortData = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
        }
        
        /// <summary>
        /// Uniform long-as-uint copier; the uint widens to long before the offset is subtracted.
        /// </summary>
        internal class GetValuesLongAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<long> {
            
            private uint[] uintData;
            
            private long offset;
            
            internal GetValuesLongAsUInt(Elteno.Dxp.Data.Collections.DataBuffer<long> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, long[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = (this.uintData[(this.index - this.firstIndexInBlock)] - this.offset);
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.uintData = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset;
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-byte copier.
        /// </summary>
        internal class GetValuesTimeSpanAsByte : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<System.TimeSpan> {
            
            private byte[] byteData;
            
            private long offset;
            
            private long factor;
            
            internal GetValuesTimeSpanAsByte(Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, System.TimeSpan[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    // e.g. factor 10, stored 4, offset 0 gives 40 ticks.
                    storeArray[this.storeIndex] = new System.TimeSpan(((this.factor 
                                    * this.byteData[(this.index - this.firstIndexInBlock)]) 
                                    - this.offset));
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.byteData = ((byte[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsByte).Factor;
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-ushort copier.
        /// </summary>
        internal class GetValuesTimeSpanAsUShort : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<System.TimeSpan> {
            
            private ushort[] ushortData;
            
            private long offset;
            
            private long factor;
            
            internal GetValuesTimeSpanAsUShort(Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, System.TimeSpan[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = new System.TimeSpan(((this.factor 
                                    * this.ushortData[(this.index - this.firstIndexInBlock)]) 
                                    - this.offset));
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.ushortData = ((ushort[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUShort).Factor;
            }
        }
        
        /// <summary>
        /// Uniform TimeSpan-as-uint copier.
        /// </summary>
        internal class GetValuesTimeSpanAsUInt : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<System.TimeSpan> {
            
            private uint[] uintData;
            
            private long offset;
            
            private long factor;
            
            internal GetValuesTimeSpanAsUInt(Elteno.Dxp.Data.Collections.DataBuffer<System.TimeSpan> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, System.TimeSpan[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = new System.TimeSpan(((this.factor 
                                    * this.uintData[(this.index - this.firstIndexInBlock)]) 
                                    - this.offset));
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.uintData = ((uint[])(this.dataBlock.Block));
                this.offset = this.dataBlock.Offset.Ticks;
                this.factor = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockTimeSpanAsUInt).Factor;
            }
        }
        
        /// <summary>
        /// Uniform UTF-8 copier; the null test is written inline rather than in a delegate.
        /// </summary>
        internal class GetValuesStringAsUtf8 : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<string> {
            
            private byte[][] byteData;
            
            private System.Text.UTF8Encoding utf8Encoder;
            
            internal GetValuesStringAsUtf8(Elteno.Dxp.Data.Collections.DataBuffer<string> buffer) : 
                    base(buffer) {
                this.utf8Encoder = new System.Text.UTF8Encoding();
            }
            
            internal override void GetTheValues(int start, int stop, string[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    byte[] bytes = this.byteData[(this.index - this.firstIndexInBlock)];
                    if ((bytes == null)) {
                        storeArray[this.storeIndex] = null;
                    }
                    else {
                        storeArray[this.storeIndex] = this.utf8Encoder.GetString(bytes);
                    }
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.byteData = ((byte[][])(this.dataBlock.Block));
            }
        }
        
        /// <summary>
        /// Uniform constant copier: writes the held block's value into each slot.
        /// </summary>
        internal class GetValuesConstantBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> {
            
            private T value;
            
            internal GetValuesConstantBlock(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, T[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.value;
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.value = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<T>).Value;
            }
        }
        
        /// <summary>
        /// Uniform ramp copier; values are computed, never stored.
        /// </summary>
        internal class GetValuesLinearRampBlock : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<int> {
            
            private int startValue;
            
            private int step;
            
            internal GetValuesLinearRampBlock(Elteno.Dxp.Data.Collections.DataBuffer<int> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, int[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    // e.g. start 0, step 10, index 2004 in a block from 2000 gives 40.
                    storeArray[this.storeIndex] = (this.startValue + (this.step * (this.index - this.firstIndexInBlock)));
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                Elteno.Dxp.Data.Collections.DataBlockLinearRampInt block = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockLinearRampInt);
                this.startValue = block.StartValue;
                this.step = block.Step;
            }
        }
        
        /// <summary>
        /// Uniform step-run copier.
        /// </summary>
        internal class GetValuesStepwiseConstantDataBlock<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> {
            
            /// <summary>
            /// Run values of the held block.
            /// </summary>
            private T[] values;
            
            /// <summary>
            /// Run start indexes of the held block, compared with global indexes.
            /// </summary>
            private int[] stepIndexes;
            
            private Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T> stepBlock;
            
            /// <summary>
            /// Global start of the next run; reaching it triggers a search.
            /// </summary>
            private int nextLocalIndexValue;
            
            private int localIndex;
            
            /// <summary>
            /// Start of the current run; runs are tested in both directions, so a new search
            /// happens only when the index leaves the run.
            /// </summary>
            private int localIndexValue;
            
            internal GetValuesStepwiseConstantDataBlock(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, T[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    // Worked case: runs start at 100, 140, 200 in a block from 100. Copying 130 to
                    // 150: 130 is in run 0; 140 reaches nextLocalIndexValue, so the search runs,
                    // and for run 1 the bounds become 140 and 200.
                    if (((this.index < this.localIndexValue) 
                                || (this.index >= this.nextLocalIndexValue))) {
                        this.localIndex = this.stepBlock.FindValueIndex(this.index);
                        this.localIndexValue = this.stepIndexes[this.localIndex];
                        if ((this.localIndex < (this.stepIndexes.Length - 1))) {
                            this.nextLocalIndexValue = this.stepIndexes[(this.localIndex + 1)];
                        }
                        else {
                            // In the last run the upper bound is one past LastIndex, so no further
                            // search happens in this block.
                            this.nextLocalIndexValue = (this.stepBlock.LastIndex + 1);
                        }
                    }
                    storeArray[this.storeIndex] = this.values[this.localIndex];
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.stepBlock = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockStepwiseConstant<T>);
                this.values = stepBlock.Values;
                this.stepIndexes = stepBlock.Indexes;
                this.localIndex = 0;
                // Each block begins at run 0; assumes at least two run starts.
                this.localIndexValue = this.stepIndexes[0];
                this.nextLocalIndexValue = this.stepIndexes[1];
            }
        }
        
        /// <summary>
        /// Indexer-only copier for mixed blocks without arrays.
        /// </summary>
        internal class GetValuesNoArrayBlocks<T> : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<T> {
            
            internal GetValuesNoArrayBlocks(Elteno.Dxp.Data.Collections.DataBuffer<T> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, T[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    storeArray[this.storeIndex] = this.dataBlock[this.index];
                    this.storeIndex = (this.storeIndex + 1);
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
            }
        }
        
        /// <summary>
        /// Copies packed booleans, bit i % 32 of word i / 32 inside the block, and throws past the
        /// block's element count.
        /// </summary>
        internal class GetValuesBooleanAsBitArray : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<bool> {
            
            private uint[] bitArray;
            
            private int noOfValuesInBlock;
            
            internal GetValuesBooleanAsBitArray(Elteno.Dxp.Data.Collections.DataBuffer<bool> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, bool[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    // The local position inside the block selects the bit.
                    int localIndex = (this.index - this.firstIndexInBlock);
                    if ((localIndex >= this.noOfValuesInBlock)) {
                        throw new System.IndexOutOfRangeException();
                    }
                    // e.g. local position 33 reads word 1 with mask 1 << 1.
                    storeArray[this.storeIndex++] = (0 != (this.bitArray[(localIndex / 32)] 
                                    & (1 << (localIndex % 32))));
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                            + 1);
            }
        }
        
        /// <summary>
        /// Bulk copy for mixed bool blocks: plain bool[], bit arrays and constants are decoded,
        /// step runs go through the indexer.
        /// </summary>
        internal class GetValuesBoolean : Elteno.Dxp.Data.Collections.DataBufferIterators.GetValues<bool> {
            
            private uint[] bitArray;
            
            private bool constValue;
            
            private int noOfValuesInBlock;
            
            private Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean.BooleanBlockGetter currentValue;
            
            internal GetValuesBoolean(Elteno.Dxp.Data.Collections.DataBuffer<bool> buffer) : 
                    base(buffer) {
            }
            
            internal override void GetTheValues(int start, int stop, bool[] storeArray) {
                this.firstIndexInBlock = -1;
                this.lastIndexInBlock = -1;
                this.index = start;
                this.FindBlock();
                this.storeIndex = 0;
                this.index = start;
                for (; (this.index <= stop); this.index = (this.index + 1)) {
                    if ((this.index > this.lastIndexInBlock)) {
                        this.FindBlock();
                    }
                    // storeIndex is advanced in the same statement as the write.
                    storeArray[this.storeIndex++] = this.currentValue();
                }
                this.Epilogue();
            }
            
            protected override void SwitchBlock() {
                if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.FixedSizedDataBlock)) {
                    this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean.BooleanBlockGetter(this.GetFromTrueBooleanBlock);
                    this.blockArray = ((bool[])(this.dataBlock.Block));
                }
                else {
                    if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockBooleanAsBitArray)) {
                        this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean.BooleanBlockGetter(this.GetFromBitArrayBlock);
                        this.bitArray = ((Elteno.Dxp.Data.Collections.DataBlockBooleanAsBitArray)(this.dataBlock)).BitArray;
                        this.noOfValuesInBlock = ((this.dataBlock.LastIndex - this.dataBlock.FirstIndex) 
                                    + 1);
                    }
                    else {
                        if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockConstantValue)) {
                            this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean.BooleanBlockGetter(this.GetFromConstantBlock);
                            this.constValue = (dataBlock as Elteno.Dxp.Data.Collections.DataBlockConstantValue<bool>).Value;
                        }
                        else {
                            if ((this.dataBlock.BlockType == Elteno.Dxp.Data.Collections.DataBlock.DataBlockType.DataBlockStepwiseConstant)) {
                                this.currentValue = new Elteno.Dxp.Data.Collections.DataBufferIterators.GetValuesBoolean.BooleanBlockGetter(this.GetFromCompactBlock);
                            }
                            else {
                                // The message names GetValuesString though this is the boolean
                                // reader.
                                throw new System.InvalidOperationException("GetValuesString was used with unknown DataBlock type: " + dataBlock.BlockType);
                            }
                        }
                    }
                }
            }
            
            private bool GetFromTrueBooleanBlock() {
                return this.blockArray[(this.index - this.firstIndexInBlock)];
            }
            
            private bool GetFromBitArrayBlock() {
                int localIndex = (this.index - this.firstIndexInBlock);
                if ((localIndex >= this.noOfValuesInBlock)) {
                    throw new System.IndexOutOfRangeException();
                }
                return (0 != (this.bitArray[(localIndex / 32)] & (1 << (localIndex % 32))));
            }
            
            private bool GetFromConstantBlock() {
                return this.constValue;
            }
            
            private bool GetFromCompactBlock() {
                // Indexer reads take the global index.
                return this.dataBlock[this.index];
            }
            
            private delegate bool BooleanBlockGetter();
        }
    }
}
