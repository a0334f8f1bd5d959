/*
 * Holds an immutable copy of a module's id, name and version, taken either from a Module or from
 * separate values, and serializes the three through ISerializable. The names Id, Name and Version
 * written by GetObjectData are the ones the protected constructor reads back. Renaming one on
 * either side breaks reading stored data.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	[Serializable, PersistenceVersion( 4, 0 )]
	internal class ModuleInfo : ISerializable
	{
		private readonly Guid id;
		private readonly string name;
		private readonly Version version;

		/// <summary>
		/// Reads the three properties once; later values returned by the module are not reflected.
		/// </summary>
		public ModuleInfo( Module module )
		{
			this.id = module.Id;
			this.name = module.Name;
			this.version = module.Version;
		}

		public ModuleInfo(Guid id, string name, Version version)
		{
			this.id = id;
			this.name = name;
			this.version = version;
		}

		public Guid Id
		{
			get { return this.id; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public Version Version
		{
			get { return this.version; }
		}

		protected ModuleInfo( SerializationInfo info, StreamingContext context )
		{
			this.id = (Guid)info.GetValue( "Id", typeof( Guid ) );
			this.name = info.GetString( "Name" );
			this.version = (Version)info.GetValue( "Version", typeof( Version ) );
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "Id", id, typeof( Guid ) );
			info.AddValue( "Name", name );
			info.AddValue( "Version", version, typeof( Version ) );
		}
	}
}
