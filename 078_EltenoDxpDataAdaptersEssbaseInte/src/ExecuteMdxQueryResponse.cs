using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object to describe a MdX Querystatement, to be deserialized when executing a query
    /// from IMdxQueryService.
    /// 
    /// File MdXAxis.cs, MdXCell.cs, MdXDimension.cs, MdxMember.cs, MdxPropertyValue.cs,
    /// MdxTuple.cs,and MdxDimsion.cs are referenced by both the Essbase9 Elteno data adapter
    /// for .NET (client) and the JEssbase9 stand-alone process (server-side).  Ensure both versions
    /// are kept in sync.
    /// </summary>
    internal class ExecuteMdxQueryResponse : Response
    {
        public const byte HeaderByte = 5;

        /// <summary>
        /// Set only by the writing constructor; an instance built from a reader has none, so its
        /// Write fails.
        /// </summary>
        private readonly Action<BinaryWriter> queryResultWriter;

        public ExecuteMdxQueryResponse(Action<BinaryWriter> queryResultWriter)
        {
            this.queryResultWriter = queryResultWriter;
        }

        public ExecuteMdxQueryResponse(BinaryReader reader)
        {
            // NB: very performance-sensitive
            QueryResult = new MdxQueryResult(reader);
        }

        public MdxQueryResult QueryResult { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            // NB: very performance-sensitive
            queryResultWriter.Invoke(writer);
        }
    }
}
