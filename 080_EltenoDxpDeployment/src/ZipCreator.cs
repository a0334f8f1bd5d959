using System.IO;

namespace Elteno.Dxp.Deployment
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Creates zip archives.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ZipCreator : ArchiveCreator
	{
		private readonly System.IO.Compression.CompressionLevel compressionLevel;
        
        private ZipWriter zipWriter;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="compressionLevel">Optimal has best compression, but is slower</param>
        public  ZipCreator(System.IO.Compression.CompressionLevel compressionLevel)
        {
            this.compressionLevel = compressionLevel;
        }

        /// <summary>
		/// Releases all resources used by this archive.
		/// </summary>
        public override void Dispose()
        {
            Dispose( true );
        }


        /// <summary>
		/// Create Archive File
		/// </summary>
		/// <param name="fileName"></param>
		/// 
		internal override void Create(string fileName)
		{
            // The stream is owned by the ZipWriter from here on and released through Close or
            // Dispose.
            var result = new FileStream( fileName, FileMode.Create, FileAccess.Write );
		    zipWriter = new ZipWriter(result, compressionLevel);
		}

		/// <summary>
		/// Adds an array of files to the archive
		/// </summary>
		/// <param name="fileNames"> Absolute file paths to be added </param>
		/// <param name="pathsInArchive"> the target paths of all files </param>
		internal override void AddFiles( IList<string> fileNames, IList<string> pathsInArchive)
        {
            //this assumes fileNames and entriesInArchive are of same length
            for(int i = 0; i < fileNames.Count; i++)
            {
				// Paths are taken by index, so pathsInArchive needs at least as many entries as
				// fileNames or an ArgumentOutOfRangeException is thrown.
				using (var output = zipWriter.Stream4Entry(pathsInArchive[i]))
				using (var input = File.Open(fileNames[i], FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					input.CopyTo(output);
				}
			}
        }

		/// <summary>
		/// Create must be called first; calling Close twice throws NullReferenceException because
		/// the writer is cleared here.
		/// </summary>
		internal override void Close()
        {
            this.zipWriter.Dispose();
            this.zipWriter = null;
        }

        private void Dispose( bool disposing)
        {
            if ( disposing )
            { 
                // Null-conditional so Dispose is harmless after Close or without Create.
                zipWriter?.Dispose();
            }
        }



    }
}
