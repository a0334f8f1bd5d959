/*
 * FileWrapper binds an IFileWrapper to one path on disk and keeps a lock file beside it, found by
 * swapping the file's extension. FileWrapperAdapter is an abstract base whose file operations
 * throw NotSupportedException, so a subclass overrides only what it backs, as
 * StringDataFileWrapper does with in-memory data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	internal class FileWrapper : IFileWrapper
	{
		private readonly string filename;

		public FileWrapper( string filename )
		{
			this.filename = filename;
		}

		public string Description
		{
			get { return filename; }
		}

		public bool Exists
		{
			get { return File.Exists( Filename ); }
		}

		public virtual DateTime LastWriteTimeUtc
		{
			get { return File.GetLastWriteTimeUtc( Filename ); }
		}

		protected string Filename
		{
			get { return filename; }
		}

		private string Directory
		{
			get{ return Path.GetDirectoryName( Filename );}
		}

		private string LockFilePath
		{
			// For example "lists.xml" gives "lists.lockfile"; a name with no extension simply
			// gains one.
			get { return Path.ChangeExtension( Filename, ".lockfile" ); }
		}

		public bool GetLockFileExists()
		{
			return File.Exists( LockFilePath );
		}

		public TextReader OpenLockFileForReading()
		{
			return File.OpenText(LockFilePath);
		}

		public Stream OpenLockFileForWriting()
		{
			// Opens or creates the lock file for reading and writing while others may only read
			// it, so a second writer cannot open it but readers can still see its contents.
			return File.Open(LockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read );
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
			Justification = "The stream must be left open and disposed by the owner")]
		public Stream OpenRead()
		{
			Stream result = File.OpenRead( Filename );
			return result;
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", 
			Justification = "The stream must be left open and disposed by the owner" )]
		public Stream OpenWrite()
		{
			// Creates a missing directory first so saving into a new folder works; FileMode.Create
			// then truncates any existing file, and FileShare.None blocks other opens until the
			// stream is disposed.
			if (!System.IO.Directory.Exists(Directory))
			{
				System.IO.Directory.CreateDirectory(Directory);
			}
			Stream result = File.Open( Filename, FileMode.Create, FileAccess.Write, FileShare.None);
			return result;
		}

		public void TryDeleteLockFile()
		{
			InternalIOUtilities.TryDeleteFile(LockFilePath);
		}

		/// <summary>
		/// Does nothing here; PortfolioSerializer calls it only after a write has completed and its
		/// stream has been closed, so subclasses can override it to react to that.
		/// </summary>
		public virtual void WriteSucceeded()
		{
		}
	}

	internal abstract class FileWrapperAdapter : IFileWrapper
	{
		public virtual string Description
		{
			get { return ToString(); }
		}

		public virtual bool Exists
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Not virtual, unlike the other members here, so a subclass cannot supply a last write
		/// time.
		/// </summary>
		public DateTime LastWriteTimeUtc
		{
			get { throw new NotSupportedException(); }
		}

		public virtual bool GetLockFileExists()
		{
			throw new NotSupportedException();
		}

		public virtual TextReader OpenLockFileForReading()
		{
			throw new NotSupportedException();
		}

		public virtual Stream OpenLockFileForWriting()
		{
			throw new NotSupportedException();
		}

		public virtual Stream OpenRead()
		{
			throw new NotSupportedException();
		}

		public virtual Stream OpenWrite()
		{
			throw new NotSupportedException();
		}

		public virtual void TryDeleteLockFile()
		{
			throw new NotSupportedException();
		}

		public virtual void WriteSucceeded()
		{
		}
	}
}
