/*
 * Returns a list of qualified cube names, written as an Int32 count followed by each name's own
 * serialized form. The reading constructor expects the header byte to be consumed already.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ContainsCubeResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 99;

        #endregion

        public ContainsCubeResponse(IList<QualifiedCubeName> result)
        {
            Result = result;
        }

        public ContainsCubeResponse(BinaryReader reader)
        {
            // A count of zero gives an empty list rather than null.
            Result = new List<QualifiedCubeName>();
            var n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var qcn = new QualifiedCubeName(reader);
                Result.Add(qcn);
            }
        }

        #region Public properties

        public IList<QualifiedCubeName> Result { get; private set; }

        #endregion
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(ContainsCubeResponse.HeaderByte);

            // Result must be non-null when writing, because its Count is read without a check.
            writer.Write(Result.Count);
            foreach ( var qcn in Result )
            {
                qcn.Write(writer);
            }
        }
    }
}
