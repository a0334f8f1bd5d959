/*
 * Builds a cabinet through the compression library's CabInfo. Create binds the target file name,
 * AddFiles packs files at the level given to the constructor, and Close or Dispose drop the
 * CabInfo. Create must run before AddFiles, since cab starts out null.
 */
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Deployment
{
    [DoNotUseOutsideAssembly]
    internal class CabCreator : ArchiveCreator
    {
        private readonly CabCompressionLevel level;
        private CabInfo cab;

        public CabCreator(CabCompressionLevel level)
        {
            this.level = level;
        }

        public override void Dispose()
        {
            this.Dispose(true);
        }

        internal override void Create(string cabFileName)
        { 
            this.cab = new CabInfo(cabFileName);
        }

        internal override void AddFiles(IList<string> fileNames, IList<string> pathsInCabinet)
        {
            // A null source directory means fileNames are used as given; pathsInCabinet supplies,
            // by index, the name each file gets inside the cabinet.
            this.cab.PackFiles(null, fileNames, pathsInCabinet, ToCompressionLevel(level), null);
        }

        internal override void Close()
        {
            this.cab = null;
        }

        private static CompressionLevel ToCompressionLevel(CabCompressionLevel level)
        {
            switch (level)
            {
                case CabCompressionLevel.None:
                    return CompressionLevel.None;
                case CabCompressionLevel.Min:
                    return CompressionLevel.Min;
                case CabCompressionLevel.Normal:
                    return CompressionLevel.Normal;
                case CabCompressionLevel.Max:
                    return CompressionLevel.Max;
                default:
                    // Any value outside the four known levels throws.
                    throw new ArgumentOutOfRangeException("level");
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cab = null;
            }
        }
    }
}
