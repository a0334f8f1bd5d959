/*
 * Describes a type as it is named in a serialization stream, together with the runtime type it was
 * bound to, and decides whether that type may cross a persistence boundary. NonSystemTypeInfo
 * exists only for non-system types. It carries their persistence version, extension data and
 * described base type, and these base types form a chain that ToString walks. The two Validate
 * methods combine attribute checks, the deny-list in SystemTypeSerializationSettings and a fixed
 * allow-list. They cache success in a flag they share, so once either succeeds, both skip every
 * check on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Text;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.OAuth2;
using static Elteno.Dxp.Framework.DocumentModel.DocumentState;

namespace Elteno.Dxp.Framework.Persistence
{
	[DoNotUseOutsideAssembly]
	internal class NonSystemTypeInfo
	{
		private bool isExtension;
		private string extensionName;
		private PersistenceVersionAttribute persistenceVersion;
		/// <summary>
		/// Described base type; it is null at the top of the chain, which ToString checks before
		/// recursing.
		/// </summary>
		private SerializedTypeInfo baseType;

		internal NonSystemTypeInfo(PersistenceVersionAttribute persistenceVersion, SerializedTypeInfo baseType, bool isExtension, string extensionName)
        {
            this.persistenceVersion = persistenceVersion;
            this.baseType = baseType;
            this.isExtension = isExtension;
            this.extensionName = extensionName;
        }

		internal PersistenceVersionAttribute PersistenceVersion { get { return persistenceVersion; } }
        internal SerializedTypeInfo BaseType { get { return baseType; } }
        internal bool IsExtension { get { return isExtension; } }
        internal string ExtensionName { get { return extensionName; } }
	}

	/// <summary>
	/// Represents a serialized type. Also holds information about the type, such as whether it is an extension, and persistence type version.
	/// </summary>
	internal class SerializedTypeInfo : IPersistedType
	{
		private readonly string assemblyName;
		private readonly string fullName;
        private readonly string unversionedAssemblyName;
        /// <summary>
        /// A null value marks a system type for the IPersistedType members below.
        /// </summary>
        private readonly NonSystemTypeInfo nonSystemTypeInfo;
        /// <summary>
        /// Set after the first successful validation and never reset, so later calls return at once
        /// whatever context or settings they pass.
        /// </summary>
        private bool isSerializationAllowed;
        private readonly Type boundType;
        private readonly bool replaced;

		// Types not part of the .NET Framework that may be used during a deserialize.
        private static readonly HashSet<Type> FrameworkInternalTypeUsedDuringDeserialization = new HashSet<Type>
        {
            typeof(UnknownObject),
            typeof(UnknownObjectArray),
            typeof(UnknownEnum),
            typeof(TypeSerializationForwarding.FontProxy),
        };

        internal SerializedTypeInfo(string assemblyName, string unversionedAssemblyName, string fullName, NonSystemTypeInfo nonSystemTypeInfo, System.Type boundType, bool replaced)
        {
            this.assemblyName = assemblyName;
            this.fullName = fullName;
            this.unversionedAssemblyName = unversionedAssemblyName;
            this.nonSystemTypeInfo = nonSystemTypeInfo;
            this.boundType = boundType;
            this.replaced = replaced;
            this.isSerializationAllowed = false;
        }

		internal NonSystemTypeInfo NonSystemTypeInfo { get { return nonSystemTypeInfo; } }
		internal string FullName { get { return fullName; } }
		internal string FullAssemblyName { get { return assemblyName; } }
        internal string UnversionedAssemblyName { get { return unversionedAssemblyName; } }
        internal Type BoundType { get { return boundType; } }
        internal bool Replaced { get { return replaced; } }

        public void ValidateAssemblyIsKnownInNetFramework()
        {
            // Only names beginning with System. are checked; any other name passes. The trailing
            // comma in each prefix matters: System.Int32 from "mscorlib, ..." passes, while a
            // System. type from "System.Xml, ..." throws because that assembly name does not start
            // with "System,".
            if (FullName.StartsWith("System."))
            {
                if (FullAssemblyName.StartsWithOrdinal("mscorlib,") ||
                    FullAssemblyName.StartsWithOrdinal("System,") ||
                    FullAssemblyName.StartsWithOrdinal("System.Core,") ||
                    FullAssemblyName.StartsWithOrdinal("System.Drawing,"))
                {
                    return;
                }

                throw new SerializationException(Localization.FormatInvariant("Attempt to serialize {0} from unsupported system assembly: {1}", FullName, FullAssemblyName));
            }
        }

		/// <summary>
		/// This includes .NET Framework types and information on if this type should be persisted.
		/// </summary>
		public static bool IsSystemTypeAllowedToBePersisted(System.Type systemType, SystemTypeSerializationSettings settings)
		{
			// A type carrying SystemEnumCopy is judged as the type it copies, through a recursive
			// call.
			SystemEnumCopy sysEnumCopy = systemType.GetCustomAttributes(typeof(SystemEnumCopy), false).Cast<SystemEnumCopy>().FirstOrDefault();
			if(sysEnumCopy != null)
			{
				return IsSystemTypeAllowedToBePersisted(sysEnumCopy.CopyOf, settings);
			}

			if (!TypeSerializationForwarding.OriginatesFromSystemAssemblyWithTypesAllowedToBePersisted(systemType))
			{
				return false;
			}

			// Handle classes in the seialization whitelist
			if (typeof(ClaimsIdentity).IsAssignableFrom(systemType))
			{
				// ClaimsIdentity and every type derived from it need the explicit setting, even
				// after the origin check passed.
				if (!settings.AllowClaimsIdentity)
				{
					return false;
				}
			}

			// An empty deny-list skips the name checks entirely.
			if (settings.TypesNotAllowedToBePersisted.Count > 0)
			{
				Type genTypeDef = systemType;
				// A generic type is checked through its definition, so List<int> is matched by the
				// name System.Collections.Generic.List`1 and its type arguments are not checked.
				// An array is checked through its element type.
				if (systemType.IsGenericType)
				{
					genTypeDef = systemType.GetGenericTypeDefinition();
				}
				else if (systemType.IsArray && systemType.HasElementType)
				{
					genTypeDef = systemType.GetElementType();
					if (genTypeDef == null)
					{
						return false;
					}
				}

				// Walks the base chain, so denying a class by full name also denies every class
				// derived from it.
				for (Type type = genTypeDef; type != null; type = type.BaseType)
				{
					if (settings.TypesNotAllowedToBePersisted.Contains(type.FullName))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Uses exact type equality: subclasses of listed types are not allowed, and
		/// SerializedFragment passes only as the PersistedChange[] instantiation.
		/// </summary>
		private static bool IsTypeAllowedToBePersisted(System.Type type)
		{
			// Types in list do not originate from an assembly using the PersistenceVersionAttribute
			// or is an internal .Net Framework type. Example include inner serialization DTOs.
			if (typeof(SerializedFragment<PersistedChange[]>).Equals(type)) return true;
			if (typeof(FragmentHoleInfo).Equals(type)) return true;
			if (typeof(OAuth2AuthorizationServerMetadata).Equals(type)) return true;
			if (typeof(OAuth2ClientRegistrationInformationResponse).Equals(type)) return true;
			if (typeof(ServerInformation).Equals(type)) return true;
			if (typeof(InnerManifest).Equals(type)) return true;
			if (typeof(SerializableIdentity).Equals(type)) return true;
			if (typeof(OAuth2Identity).Equals(type)) return true;
            if (typeof(WindowsIntegratedIdentity).Equals(type)) return true;
			if (typeof(ClientCertificateIdentity).Equals(type)) return true;
			if (typeof(EltenoIdentity).Equals(type)) return true;
			if (typeof(AuthenticationScheme).Equals(type)) return true;
			if (typeof(AuthenticationSchemeSubType).Equals(type)) return true;
			if (typeof(LoginFormShowStyle).Equals(type)) return true;
			return false;
		}

		public void ValidateDeserializationAllowed(StreamingContext context, SystemTypeSerializationSettings settings)
        {
            if (isSerializationAllowed) return;

            var deserializedType = BoundType;
            // Interfaces, and contexts other than Persistence, pass unchecked. Otherwise the bound
            // type must carry its own PersistenceVersionAttribute (inheritance is not considered),
            // be an allowed system type, be on the fixed list, be in
            // FrameworkInternalTypeUsedDuringDeserialization, or satisfy
            // ExtensionStandInAttribute.IsExtensionStandIn. If it meets none of the five, this
            // throws.
            if (deserializedType.IsInterface == false && context.State == StreamingContextStates.Persistence && 
                !PersistenceVersionAttribute.IsMarkedWithPersistenceVersion(deserializedType) &&
                !IsSystemTypeAllowedToBePersisted(deserializedType, settings) &&
                !IsTypeAllowedToBePersisted(deserializedType) &&
                !FrameworkInternalTypeUsedDuringDeserialization.Contains(deserializedType) &&
                !ExtensionStandInAttribute.IsExtensionStandIn(deserializedType))
            {
                throw new SerializationException(Localization.Format("Objects of type '{0}' may not be deserialized in a persistence context.", deserializedType.FullName));
            }
            isSerializationAllowed = true;
        }

		public void ValidateSerializationAllowed(StreamingContext context, SystemTypeSerializationSettings settings)
		{
			if (isSerializationAllowed) return;

			var serializedType = BoundType;
			// Unknown objects and enums are always allowed.
			if (serializedType.IsInterface == false && !ExtensionStandInAttribute.IsExtensionStandIn(serializedType) &&
				serializedType != typeof(UnknownObject) && serializedType != typeof(UnknownEnum))
			{
				// The Serializable check applies in every context, not only in persistence.
				if (serializedType.IsSerializable == false)
				{
					throw new SerializationException(Localization.Format("Type '{0}' is not serializable. The type is not marked with a '{1}'.", serializedType.FullName, typeof(SerializableAttribute).FullName));
				}
				if (context.State == StreamingContextStates.Persistence)
				{
					// NotPersistedAttribute is looked up with inheritance, so marking a base class
					// also excludes its subclasses. This check runs before the allowances below
					// and overrides them.
					if (NotPersistedAttribute.IsMarkedWithNotPersistedAttribute(serializedType))
					{
						throw new SerializationException(Localization.Format("Objects of type '{0}' may not be serialized for persistence. The type is marked with a '{1}'.", serializedType.FullName, typeof(NotPersistedAttribute).FullName));
					}

					// PersistenceVersionAttribute is looked up without inheritance, so a subclass
					// of a persisted class needs its own attribute unless one of the other two
					// allowances applies.
					if (!PersistenceVersionAttribute.IsMarkedWithPersistenceVersion(serializedType) &&
						!IsSystemTypeAllowedToBePersisted(serializedType, settings) &&
						!IsTypeAllowedToBePersisted(serializedType))
					{
						throw new SerializationException(Localization.Format("Objects of type '{0}' may not be serialized for persistence. The type is not marked with a '{1}'.", serializedType.FullName, typeof(PersistenceVersionAttribute).FullName));
					}

					PersistenceVersionAttribute persistingVersion = StreamingContextExtensions.GetPersistingVersion(context);

					// When serializing for an older persistence version, types introduced after that
					// version may not be serialized, unless they are document independent and have a stand-in.

					if (persistingVersion.IsLessThan(PersistenceVersionAttribute.Current))
					{
						if (!serializedType.IsAbstract)
						{
							var attrCompatTypeAdded = PersistenceCompatibilityTypeAddedAttribute.Get(serializedType);
							bool isDocumentIndependent = PersistanceCompatibilityDocumentIndependentAttribute.IsDocumentIndependent(serializedType);
							bool hasStandIn = HasStandIn(serializedType);
							if (attrCompatTypeAdded != null && persistingVersion.IsLessThan(attrCompatTypeAdded.MajorVersion, attrCompatTypeAdded.MinorVersion)
								&& !(isDocumentIndependent && hasStandIn)
								)
							{
								throw ExceptionHelper.InvalidOperation("Attempt to serialize {0} for compatibility with persistence version {1}, but this type was introduced after {1}.", serializedType.Name, persistingVersion);
							}
						}
					}
				}
			}
			// Also reached for the exempt types at the top, so those are cached as allowed too.
			isSerializationAllowed = true;
		}

		private static bool HasStandIn(Type type)
		{
			// Needs to take in account that a hierarchy can be extended.
			Type extBaseTypes = type;
			while (extBaseTypes != null && !ExtensionBaseAttribute.IsExtensionBase(extBaseTypes))
			{
				extBaseTypes = extBaseTypes.BaseType;
			}
			if (extBaseTypes == null)
			{
				return false; // no standins
			}
			return ExtensionBaseAttribute.GetStandIn(extBaseTypes) != null;
		}

		#region IPersistedType Members

		string IPersistedType.FullTypeName
		{
			get { return fullName; }
		}

		string IPersistedType.AssemblyName
		{
			get { return assemblyName; }
		}

		bool IPersistedType.IsSystemType
		{
			// The version and base-type members below return null for system types.
			get { return nonSystemTypeInfo == null; }
		}

		PersistenceVersionAttribute IPersistedType.PersistenceVersion
		{
			get { return nonSystemTypeInfo == null ? (PersistenceVersionAttribute)null : nonSystemTypeInfo.PersistenceVersion; }
		}

		IPersistedType IPersistedType.BaseType
		{
			get { return nonSystemTypeInfo == null ? (IPersistedType)null : nonSystemTypeInfo.BaseType; }
		}

		#endregion

		#region ToString/ToString

		public override string ToString()
		{
			var sb = new StringBuilder();
			this.ToString(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Recurses through the described base types, producing for example "Ns.Derived, 5.0", then
		/// a new line and " inherited from: Ns.Base, 3.0". System types print only their full name.
		/// </summary>
		private void ToString(StringBuilder stringBuilder)
		{
			stringBuilder.Append(FullName);
			if (this.NonSystemTypeInfo != null)
			{
				stringBuilder.Append(", ");
				stringBuilder.Append(this.NonSystemTypeInfo.PersistenceVersion.ToString());
				if (this.NonSystemTypeInfo.BaseType != null)
				{
					stringBuilder.AppendLine().Append(" inherited from: ");
					this.NonSystemTypeInfo.BaseType.ToString(stringBuilder);
				}
			}
		}

		#endregion
	}
}
