using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Represents info related to that data has been opened from a file.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal abstract class FileDataOrigin : DataOrigin
	{
		private readonly string fullTypeName;
		private readonly bool isCustomExtension;
		
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="fullTypeName"></param>
		/// <param name="isCustomExtension"></param>
		protected FileDataOrigin(string fullTypeName, bool isCustomExtension)
		{
			this.fullTypeName = fullTypeName;
			this.isCustomExtension = isCustomExtension;
		}

		#region Serialization

		/// <summary>
		/// Constructor to support object deserialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected FileDataOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Keys must match those written in GetObjectData. A missing key throws
			// SerializationException.
			fullTypeName = info.GetString("FullTypeName");
			isCustomExtension = info.GetBoolean("IsCustomExtension");
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only this class's two fields are written, and the base DataOrigin is not called. The
			// key names must match those read in the deserialization constructor, or saved
			// documents will not load.
			info.AddValue("FullTypeName", fullTypeName);
			info.AddValue("IsCustomExtension", isCustomExtension);
		}


		#endregion

		#region Comparing

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			// Any FileDataOrigin subclass passes this check. The subclass overrides add their own
			// exact type checks.
			var other = obj as FileDataOrigin;

			if (other == null)
			{
				return false;
			}

			// Ordinal, case-sensitive comparison: type names differing only in letter case are
			// treated as different origins. A null fullTypeName on this side throws here instead
			// of returning false.
			if(!this.fullTypeName.EqualsOrdinal(other.fullTypeName))
			{
				return false;
			}

			if (this.isCustomExtension != other.isCustomExtension)
			{
				return false;
			}

			return true;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// rather big prime number to seed for multiplications
			return 137 * fullTypeName.GetHashCode() + isCustomExtension.GetHashCode();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the data source type for a data origin.
		/// </summary>
		public string FullTypeName
		{
			get { return this.fullTypeName; }
		}

		/// <summary>
		/// Returns true if the data source type is from a custom extension, otherwise false.
		/// </summary>
		public bool IsCustomExtension
		{
			get { return isCustomExtension; }
		}
		#endregion

		#region Static Creators

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="dataSourceType">The data source type for a data origin.</param>
		/// <param name="path">The path to the file.</param>
		/// <param name="isCustomExtension">Indicates if this data origin is a custom extension.</param>
		public static FileDataOrigin Path(Type dataSourceType, string path, bool isCustomExtension)
		{
			// Only the FullName of the type is stored, not the Type. A null dataSourceType throws
			// NullReferenceException.
			return new PathOrigin(dataSourceType.FullName, path, isCustomExtension);
		}
		
		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="dataSourceType">The data source type for a data origin.</param>
		/// <param name="createdDate">The date and time that the created data was uploaded</param>
		/// <param name="isCustomExtension">Indicates if this data origin is a custom extension.</param>
		public static FileDataOrigin Clipboard(Type dataSourceType, DateTime createdDate, bool isCustomExtension)
		{
			return new ClipboardOrigin(dataSourceType.FullName, createdDate, isCustomExtension);
		}
		
		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="dataSourceType">The data source type for a data origin.</param>
		/// <param name="createdDate">The date and time that the created data was uploaded</param>
		/// <param name="isCustomExtension">Indicates if this data origin is a custom extension.</param>
		public static FileDataOrigin Stream(Type dataSourceType, DateTime createdDate, bool isCustomExtension)
		{
			return new StreamOrigin(dataSourceType.FullName, createdDate, isCustomExtension);
		}
		
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="dataSourceType">The data source type for a data origin.</param>
		/// <param name="createdDate">The date and time that the created data was uploaded</param>
		/// <param name="fileName">The original file name</param>
		/// <param name="isCustomExtension">Indicates if this data origin is a custom extension.</param>
		public static FileDataOrigin Uploaded(Type dataSourceType, DateTime createdDate, string fileName, bool isCustomExtension)
		{
			// fileName is stored as given and is not checked for null.
			return new UploadedOrigin(dataSourceType.FullName, createdDate, fileName, isCustomExtension);
		}
		#endregion

		#region PathOrigin

		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal sealed class PathOrigin : FileDataOrigin
		{
			private readonly string path;

			public PathOrigin(string fullTypeName, string path, bool isCustomExtension) : base(fullTypeName, isCustomExtension)
			{
				this.path = path;
			}

			public string FilePath
			{
				get { return path; }
			}

			public override T Accept<T>(DataOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			#region Serialization

			/// <summary>
			/// Private constructor used by the formatter through reflection. It has to exist, or
			/// deserialization fails.
			/// </summary>
			PathOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				path = info.GetString("Path");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				// The base fields are written first. The "Path" key must match the one read in the
				// deserialization constructor.
				info.AddValue("Path", path);
			}
			#endregion


			public override bool Equals(object obj)
			{
				var other = obj as PathOrigin;

				if (other == null)
				{
					return false;
				}

				if (!this.path.EqualsOrdinal(other.path))
				{
					return false;
				}

				// Passes the original obj so the base checks run against the same object. Each
				// level only confirms its own type, so a PathOrigin never equals another subclass.
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// Each level multiplies the parent hash by 137 and adds its own field, following
				// the pattern of the base GetHashCode. Overflow wraps silently because the project
				// does not use checked arithmetic. A null path throws here.
				return 137 * base.GetHashCode() + path.GetHashCode();
			}
		}
		#endregion

		#region NonLinkableOrigin

		/// <summary>
		/// Shared base for origins with no file to link back to. They store the creation time
		/// instead of a path.
		/// </summary>
		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal abstract class NonLinkableOrigin : FileDataOrigin
		{
			private readonly DateTime createdDate;
			
			protected NonLinkableOrigin(string fullTypeName, DateTime createdDate, bool isCustomExtension) : base(fullTypeName, isCustomExtension)
			{
				this.createdDate = createdDate;
			}
			
			#region Serialization
			
			protected NonLinkableOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				createdDate = info.GetDateTime("CreatedDate");
			}
			#endregion
			
			/// <summary>
			/// Returns the date and time when the created data was uploaded.
			/// </summary>
			public DateTime CreatedDate
			{
				get
				{
					return this.createdDate;
				}
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				info.AddValue("CreatedDate", createdDate);
			}

			public override bool Equals(object obj)
			{
				var other = obj as NonLinkableOrigin;

				if (other == null)
				{
					return false;
				}

				// The DateTime comparison uses ticks only and ignores Kind, so a local and a UTC
				// value with the same ticks compare equal.
				return this.createdDate.Equals(other.createdDate) && base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return 137 * base.GetHashCode() + createdDate.GetHashCode();
			}
		}
		#endregion


		#region UploadedOrigin
		
		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal sealed class UploadedOrigin : NonLinkableOrigin
		{
			private readonly string fileName;

			public UploadedOrigin(string fullTypeName, DateTime createdDate, string fileName, bool isCustomExtension) : base(fullTypeName, createdDate, isCustomExtension)
			{
				this.fileName = fileName;
			}
			
			#region Serialization
			
			public UploadedOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				fileName = info.GetString("FileName");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				info.AddValue("FileName", fileName);
			}
			#endregion


			public string FileName
			{
				get { return fileName; }
			}

			public override T Accept<T>(DataOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				var other = obj as UploadedOrigin;

				if (other == null)
				{
					return false;
				}

				if (!this.fileName.EqualsOrdinal(other.fileName))
				{
					return false;
				}

				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// Same chaining as the other levels. A null fileName throws here, while Equals
				// with a null fileName on this side throws in EqualsOrdinal.
				return 137 * base.GetHashCode() + fileName.GetHashCode();
			}
		}
		#endregion


		#region ClipboardOrigin

		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal sealed class ClipboardOrigin : NonLinkableOrigin
		{
			public ClipboardOrigin(string fullTypeName, DateTime createdDate, bool isCustomExtension) : base(fullTypeName, createdDate, isCustomExtension)
			{
			}

			#region Serialization
			
			public ClipboardOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
			#endregion


			public override T Accept<T>(DataOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				var other = obj as ClipboardOrigin;

				if (other == null)
				{
					return false;
				}

				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// ClipboardOrigin and StreamOrigin hold the same fields, so the constants 137 and
				// 139 give their hashes different values for identical data. Equals already keeps
				// them apart by type.
				return 137 * base.GetHashCode() + 137;
			}
		}
		#endregion

		#region StreamOrigin

		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal sealed class StreamOrigin : NonLinkableOrigin
		{
			public StreamOrigin(string fullTypeName, DateTime createdDate, bool isCustomExtension) : base(fullTypeName, createdDate, isCustomExtension)
			{
			}

			#region Serialization

			/// <summary>
			/// Private constructor used by the formatter through reflection. StreamOrigin stores no
			/// fields of its own, so everything is read by the base constructors.
			/// </summary>
			StreamOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
			#endregion


			public override T Accept<T>(DataOriginVisitor<T> visitor)
			{
				return visitor.Visit(this);
			}

			public override bool Equals(object obj)
			{
				var other = obj as StreamOrigin;

				if (other == null)
				{
					return false;
				}

				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				// Uses 139 rather than ClipboardOrigin's 137, so the hash differs from a
				// ClipboardOrigin with the same fields.
				return 137 * base.GetHashCode() + 139;
			}
		}
		#endregion
	}
}
