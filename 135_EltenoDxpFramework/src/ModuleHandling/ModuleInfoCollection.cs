/*
 * Collects ModuleInfo snapshots keyed by series id, built from server or client module lists, and
 * turns them into ModuleReference objects. It serializes as a single ModuleInfo array. On
 * deserialization it refills its dictionary only inside a post-deserialization callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	[Serializable, PersistenceVersion( 4, 0 )]
	internal class ModuleInfoCollection : ISerializable, IEnumerable<ModuleInfo>
	{
		private readonly Dictionary<Guid, ModuleInfo> moduleInfos;

		/// <summary>
		/// A repeated module Id in the source makes Dictionary.Add throw ArgumentException, so
		/// construction fails on duplicate ids.
		/// </summary>
		public ModuleInfoCollection( ServerModules serverModules )
		{
			this.moduleInfos = new Dictionary<Guid, ModuleInfo>();

			foreach ( ServerModule module in serverModules )
			{
				this.moduleInfos.Add( module.Id, new ModuleInfo( module ) );
			}
		}

		public ModuleInfoCollection( ClientModuleCollection clientModules )
		{
			this.moduleInfos = new Dictionary<Guid, ModuleInfo>();

			foreach ( ClientModule module in clientModules )
			{
				this.moduleInfos.Add( module.Id, new ModuleInfo(module.Id, module.Name, module.Version ));
			}
		}

		public bool IsEmpty
		{
			get { return this.moduleInfos.Count == 0; }
		}

		public int Count
		{
			get { return this.moduleInfos.Count; }
		}

		public bool Contains( Guid seriesId )
		{
			return this.moduleInfos.ContainsKey( seriesId );
		}

		/// <summary>
		/// True only when the id is present and both the name (ordinal string equality) and the
		/// version match. A null version argument throws NullReferenceException when the id exists.
		/// </summary>
		public bool Contains( Guid seriesId, string name, Version version )
		{
			ModuleInfo moduleInfo;
			if ( this.moduleInfos.TryGetValue( seriesId, out moduleInfo ) )
			{
				return name == moduleInfo.Name && version.Equals( moduleInfo.Version );
			}

			return false;
		}

		/// <summary>
		/// An exact duplicate is skipped silently. The same id with a different name or version
		/// reaches Dictionary.Add and throws ArgumentException.
		/// </summary>
		public void Add(ModuleInfo moduleInfo)
		{
			if (this.Contains(moduleInfo.Id, moduleInfo.Name, moduleInfo.Version))
			{
				return;
			}

			this.moduleInfos.Add(moduleInfo.Id, moduleInfo);
		}

		/// <summary>
		/// Uses the three-argument ModuleReference constructor, so every reference gets an empty
		/// path hint.
		/// </summary>
		public ModuleReferenceCollection ToModuleReferences()
		{
			ModuleReferenceCollection moduleReferences = new ModuleReferenceCollection();
			foreach ( ModuleInfo moduleInfo in this )
			{
				moduleReferences.Add( new ModuleReference( moduleInfo.Id, moduleInfo.Name, moduleInfo.Version ) );
			}
			return moduleReferences;
		}

		protected ModuleInfoCollection( SerializationInfo info, StreamingContext context )
		{
			this.moduleInfos = new Dictionary<Guid, ModuleInfo>();

			ModuleInfo[] modulesInfo = (ModuleInfo[])info.GetValue( "ModuleInfos", typeof( ModuleInfo[] ) );

			// The array is read now, but its elements are added later. Deferring lets each
			// ModuleInfo finish deserializing, so its Id is set before it is used as the key.
			// Until the callback runs, the collection reports Count 0.
			Persistence.DeserializationContext.AddPostDeserializationCallback( context, delegate
			{
				foreach ( ModuleInfo moduleInfo in modulesInfo )
				{
					this.moduleInfos.Add( moduleInfo.Id, moduleInfo );
				}
			} );
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Copies the values into an array in dictionary enumeration order, the form the
			// serialization constructor reads back under ModuleInfos.
			ModuleInfo[] modulesInfo = new ModuleInfo[this.moduleInfos.Count];

			int i = 0;
			foreach ( ModuleInfo moduleInfo in this.moduleInfos.Values )
			{
				modulesInfo[i] = moduleInfo;
				++i;
			}

			info.AddValue( "ModuleInfos", modulesInfo, typeof( ModuleInfo[] ) );
		}

		public IEnumerator<ModuleInfo> GetEnumerator()
		{
			return this.moduleInfos.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
