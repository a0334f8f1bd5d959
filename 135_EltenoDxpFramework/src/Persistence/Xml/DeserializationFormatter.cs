using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using log4net;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.Preferences;
using System.Linq;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Persistence.Xml
{
	/// <summary>
	/// objManager and warningHasBeenLogged are created once per instance and Deserialize never
	/// resets them, so registered ids and already-logged type warnings would carry over into a
	/// second Deserialize call on the same instance.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DeserializationFormatter
	{
		private StreamingContext context;
		private readonly CompatibilityTable compatibilityTable;
		private readonly XmlReader xmlReader;
		private readonly ObjectManager objManager;
		/// <summary>
		/// Maps a FragmentHoleReference object id to the object the hole binder returned, which may
		/// be null; it is consulted before objManager when an ObjectRef is resolved.
		/// </summary>
		private Dictionary<long, object> fragmentHoleBindings;
		/// <summary>
		/// Holds, per array id, the UnknownObjectArray wrapper returned for arrays of unbindable
		/// element types, so an ObjectRef gets the wrapper rather than the raw array registered in
		/// objManager.
		/// </summary>
		private Dictionary<long, UnknownObjectArray> unknownObjectArrays;
		/// <summary>
		/// Type object ids share the id space of ObjectRef, so DeserializeObjectRef also looks here
		/// after objManager.
		/// </summary>
		private Dictionary<long, SerializedTypeInfo> typeMap;
		/// <summary>
		/// Object ids whose element subtree is read in a reduced mode: Node-derived objects inside
		/// it are wrapped rather than populated, see DeserializeObject.
		/// </summary>
		private readonly Set<long> excludedItems;
		private SystemTypeSerializationSettings systemTypeSerializationSettings;
		/// <summary>
		/// Nesting depth of excluded Object elements currently being read; nonzero means the reader
		/// is somewhere inside an excluded subtree.
		/// </summary>
		private int skipDocumentNodes;
		/// <summary>
		/// Keys are "fullTypeName, assemblyName", so each unbound type is logged once and a
		/// non-empty set triggers the summary warning in Deserialize.
		/// </summary>
		private readonly HashSet<string> warningHasBeenLogged = new();

		#region Constructors

		/// <summary>
		/// A null compatibility table becomes an empty one and null settings become defaults.
		/// Session preferences can append extra disallowed system types, and AddRange writes them
		/// into the settings object the caller passed in, not into a copy.
		/// </summary>
		internal DeserializationFormatter(StreamingContext context, CompatibilityTable compatibilityTable, XmlReader xmlReader,
			Set<long> excludedItems, SystemTypeSerializationSettings systemTypeSerializationSettings = null)
		{
			this.context = context;
			if (compatibilityTable == null)
			{
				compatibilityTable = new CompatibilityTable();
			}
			this.compatibilityTable = compatibilityTable;
			this.xmlReader = xmlReader;
			// A null surrogate selector means every object is handled by the manager's own fixup
			// and callback logic.
			objManager = new ObjectManager(null, this.context);
			this.excludedItems = excludedItems;
			this.systemTypeSerializationSettings = systemTypeSerializationSettings ?? new SystemTypeSerializationSettings();
			var overrides = SessionOverrides.CurrentOverrides;
			if (overrides != null)
			{
				var preferences = overrides.ImmutablePreferences;
				if (preferences != null && preferences.UseAdditionalSystemTypesNotAllowedToBePersisted)
					this.systemTypeSerializationSettings.TypesNotAllowedToBePersisted.AddRange(preferences.AdditionalSystemTypesNotAllowedToBePersisted);
			}
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Runs one full pass: parse, resolve fixups, raise deserialization callbacks, then
		/// post-deserialization callbacks, and returns the root value. Reflection, cast and XML
		/// failures are wrapped in SerializationException. A CanceledException found inside a
		/// TargetInvocationException is rethrown unwrapped.
		/// </summary>
		internal object Deserialize()
		{
			try
			{
				typeMap = new Dictionary<long, SerializedTypeInfo>();
				fragmentHoleBindings = new Dictionary<long, object>();
				unknownObjectArrays = new Dictionary<long, UnknownObjectArray>();
				// Read positions the reader on the first node; MoveToContent skips the declaration
				// and whitespace so the Root element is required next.
				xmlReader.Read();
				xmlReader.MoveToContent();
				xmlReader.ReadStartElement("Root");
				xmlReader.MoveToContent();
				DeserializedValue retVal = DeserializeValue(null);
				// For cross-process contexts the stream may continue past the value, so the
				// closing Root tag and end-of-file check are skipped.
				if (this.context.State != StreamingContextStates.CrossProcess)
				{
					xmlReader.ReadEndElement();
					xmlReader.MoveToContent();
					if (!xmlReader.EOF)
					{
						DeserializationMalformedXml("Expected end of file.");
					}
				}
				// A top-level struct has no containing object that would register it, so it is
				// registered here before fixups run.
				if (retVal.IsStruct)
				{
					objManager.RegisterObject(retVal.Value, retVal.Id);
				}
				// DoFixups must come before RaiseDeserializationEvent, so OnDeserialization
				// callbacks see fully linked objects.
				objManager.DoFixups();
				objManager.RaiseDeserializationEvent();
				fragmentHoleBindings = null;
				unknownObjectArrays = null;
				typeMap = null;
				object retObject;
				// When the root itself was a forward reference or is still incomplete, only the
				// manager holds the finished object after DoFixups.
				if (retVal.FixupRequired)
				{
					retObject = objManager.GetObject(retVal.Id);
				}
				else
				{
					retObject = retVal.Value;
				}

				// Post-deserialization callbacks run after all fixups and OnDeserialization
				// callbacks, so they see the complete graph.
				if (context.Context is DeserializationContext deserializationContext)
					deserializationContext.InvokePostDeserializationCallbacks();

				// One summary warning per call, only when BindType logged at least one unbound
				// type during persistence serialization.
				if (context.IsPersistenceSerialization() && warningHasBeenLogged.Count > 0 && log.IsWarnEnabled)
					log.Warn("The document contains objects that cannot be correctly deserialized. See prior log entries with message 'Cannot bind type'. These object have likely been created by extensions that where deployed when the document was saved, but are not available in the current runtime. The result is an inconsistent document and may result in incorrect behavior or even crashes.");

				return retObject;
			}
			catch (TargetInvocationException e)
			{
				// Exceptions thrown by constructors or callbacks through reflection arrive
				// wrapped; the inner exception decides whether this is a cancellation.
				Exception ex = ExceptionHelper.Unwrap(e);
				if (ExceptionHelper.IsOfType(typeof(ApplicationModel.CanceledException), ex, true))
					throw ex;
				throw new SerializationException(Localization.Format("Deserialization failed."), ex);
			}
			catch (InvalidCastException e)
			{
				throw new SerializationException(Localization.Format("Deserialization failed."), e);
			}
			catch (XmlException e)
			{
				throw new SerializationException(Localization.Format("The deserialized XML is malformed: {0}.", e.Message), e);
			}
		}

		#endregion

		#region private Methods

		/// <summary>
		/// Always throws, so code after a call to it never runs; the null return in
		/// DeserializePrimitive exists only to satisfy the compiler.
		/// </summary>
		private static void DeserializationMalformedXml(string message)
		{
			throw new SerializationException(Localization.Format("The deserialized XML is malformed: {0}.", message));
		}

		private static void DeserializationUnexpectedElement(string elementName)
		{
			DeserializationMalformedXml(Localization.Format("Unexpected element {0}.", elementName));
		}

		/// <summary>
		/// The Context parameter carries the enclosing type and field name so DeserializeType can
		/// apply per-field type overrides; it is null for the root and for values nested in arrays
		/// of the root. Any element name not listed falls to DeserializePrimitive, which throws for
		/// unknown names.
		/// </summary>
		private DeserializedValue DeserializeValue(Context context)
		{
			string valueType = xmlReader.Name;
			if (valueType.Equals("Object"))
			{
				return DeserializeObject(context);
			}
			else if (valueType.Equals("Array"))
			{
				return DeserializeArray(context);
			}
			else if (valueType.Equals("MultiDimensionalArray"))
			{
				return DeserializeMultiDimensionalArray(context);
			}
			else if (valueType.Equals("String"))
			{
				return DeserializeString();
			}
			else if (valueType.Equals("Struct"))
			{
				return DeserializeStruct(context);
			}
			else if (valueType.Equals("TypeObject"))
			{
				// A type used as a value gets id 0 and is not registered in objManager; later
				// ObjectRefs to its id are answered from typeMap instead.
				return new DeserializedReference(DeserializeTypeObject().BoundType, 0, false);
			}
			else if (valueType.Equals("Enum"))
			{
				return DeserializeEnum(context);
			}
			else if (valueType.Equals("NullableNull"))
			{
				return DeserializeNullableNull();
			}
			else if (valueType.Equals("ObjectRef"))
			{
				return DeserializeObjectRef();
			}
			else
			{
				return new DeserializedNonAgggregate(DeserializePrimitive());
			}
		}

		/// <summary>
		/// Reads a wrapper element such as Type, BaseType or GenericArgument that holds either a
		/// TypeRef or a full TypeObject. When a field context is given, the compatibility table may
		/// replace the bound type for that field. The replacement info keeps the stored names and
		/// version but has hadMissingAssemblies false, and it is not written back into typeMap.
		/// </summary>
		private SerializedTypeInfo DeserializeType(string typeElementName, Context context)
		{
			xmlReader.ReadStartElement(typeElementName);
			xmlReader.MoveToContent();
			string valueType = xmlReader.Name;
			SerializedTypeInfo typeInfo = null;
			if (valueType.Equals("TypeRef"))
			{
				typeInfo = DeserializeTypeRef();
			}
			else if (valueType.Equals("TypeObject"))
			{
				typeInfo = DeserializeTypeObject();
			}
			else
			{
				DeserializationUnexpectedElement(valueType);
			}
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			if (context != null)
			{
				Type returnType = compatibilityTable.LookupFieldType(context.EnclosingType.BoundType, context.FieldName);
				if (returnType != null)
				{
					typeInfo = new SerializedTypeInfo(typeInfo.FullAssemblyName, typeInfo.UnversionedAssemblyName, typeInfo.FullName, typeInfo.NonSystemTypeInfo, returnType, false);
				}
			}
			return typeInfo;
		}

		/// <summary>
		/// A TypeRef may only point to a TypeObject that appeared earlier in document order,
		/// because typeMap is filled as TypeObjects are read.
		/// </summary>
		private SerializedTypeInfo DeserializeTypeRef()
		{
			// Attributes are only readable while the reader is on the start tag, so every reader
			// method fetches them before ReadStartElement.
			long refId = GetRequiredLong("Value");
			xmlReader.ReadStartElement("TypeRef");
			xmlReader.MoveToContent();

			if (typeMap.ContainsKey(refId) == false)
			{
				throw new SerializationException(Localization.Format("The type with id={0} is not bound.", refId.ToString(CultureInfo.InvariantCulture)));
			}

			return typeMap[refId];
		}

		/// <summary>
		/// Reads the type description: AssemblyName and FullTypeName attributes, then optional
		/// NonSystemTypeInfo (persistence version, base type, extension name) and optional
		/// GenericTypeInfo with its argument list. Nested types are bound first, so base and
		/// argument infos are complete before BindType runs on this type. A self-closing TypeObject
		/// is consumed by a single ReadStartElement.
		/// </summary>
		private SerializedTypeInfo DeserializeTypeObject()
		{
			long id = GetId();

			string assemblyName = GetRequiredAttribute("AssemblyName");
			string typeName = GetRequiredAttribute("FullTypeName");

			NonSystemTypeInfo nspInfo = null;
			List<SerializedTypeInfo> genericArguments = null;

			if (xmlReader.IsEmptyElement == false)
			{
				xmlReader.ReadStartElement("TypeObject");
				xmlReader.MoveToContent();
				if (xmlReader.Name.Equals("NonSystemTypeInfo"))
				{
					xmlReader.ReadStartElement("NonSystemTypeInfo");
					xmlReader.MoveToContent();

					int major = GetRequiredInt("Major");
					int minor = GetRequiredInt("Minor");
					PersistenceVersionAttribute persistenceVersion = new PersistenceVersionAttribute(major, minor);

					// PersistenceVersion and Extension are consumed as self-closing elements, so
					// BaseType and Extension follow as siblings inside NonSystemTypeInfo before
					// its end tag.
					xmlReader.ReadStartElement("PersistenceVersion");
					xmlReader.MoveToContent();
					SerializedTypeInfo baseTypeInfo = null;
					if (xmlReader.Name.Equals("BaseType"))
					{
						baseTypeInfo = DeserializeType("BaseType", null);
					}

					bool isExtension = false;
					string extensionName = null;
					if (xmlReader.Name.Equals("Extension"))
					{
						isExtension = true;
						extensionName = GetRequiredAttribute("Name");
						xmlReader.ReadStartElement("Extension");
						xmlReader.MoveToContent();
					}

					xmlReader.ReadEndElement();
					xmlReader.MoveToContent();

					nspInfo = new NonSystemTypeInfo(persistenceVersion, baseTypeInfo, isExtension, extensionName);
				}

				if (xmlReader.Name.Equals("GenericTypeInfo"))
				{
					xmlReader.ReadStartElement("GenericTypeInfo");
					xmlReader.MoveToContent();
					xmlReader.ReadStartElement("GenericArguments");
					xmlReader.MoveToContent();

					genericArguments = new List<SerializedTypeInfo>();
					// Arguments are collected in document order; MakeGenericType in BindType
					// relies on that order matching the generic parameters.
					while (xmlReader.Name.Equals("GenericArgument"))
					{
						SerializedTypeInfo argInfo = DeserializeType("GenericArgument", null);
						genericArguments.Add(argInfo);
					}

					xmlReader.ReadEndElement();
					xmlReader.MoveToContent();
					xmlReader.ReadEndElement();
					xmlReader.MoveToContent();
				}

				xmlReader.ReadEndElement();
				xmlReader.MoveToContent();
			}
			else
			{
				xmlReader.ReadStartElement("TypeObject");
				xmlReader.MoveToContent();
			}

			SerializedTypeInfo typeInfo =
			   BindType(assemblyName, typeName, nspInfo, genericArguments);
			// Stored by id so that later TypeRef and ObjectRef elements with this id resolve to
			// the same binding; an indexer assignment means a repeated id overwrites the earlier
			// entry.
			typeMap[id] = typeInfo;
			return typeInfo;
		}

		/// <summary>
		/// Resolves serialized names to a runtime type and never returns a null BoundType. The
		/// order is: compatibility table, application or loaded assembly, system-type restriction,
		/// forwarding replacement, then fallbacks for unbound types and construction of closed
		/// generic types. hadMissingAssemblies marks every result that is not the stored type
		/// itself.
		/// </summary>
		private SerializedTypeInfo BindType(string assemblyName,
												   string fullTypeName,
												   NonSystemTypeInfo nonSystemTypeInfo,
												   List<SerializedTypeInfo> genericArguments)
		{
			string unversionedAssemblyName = CompatibilityTable.ToUnVersionedAssemblyName(assemblyName);
			string typeNameNonGeneric;
			// For a name such as "A`2[[X, a],[Y, b]]" the backtick gives genericIndex 1 and
			// bracketIndex 3, so typeNameNonGeneric is "A`2".
			int genericIndex = fullTypeName.IndexOf('`');
			if (genericIndex > 0)
			{
				int bracketIndex = fullTypeName.IndexOf('[', genericIndex);
				typeNameNonGeneric = fullTypeName.Substring(0, bracketIndex);
				// Without GenericTypeInfo the arguments are parsed out of the bracketed name.
				// tCount tracks nested brackets so commas inside nested generics are skipped. The
				// first depth-0 comma ends the type name; the rest up to the closing bracket,
				// including any further commas of the assembly name, is the assembly.
				if (genericArguments == null)
				{
					genericArguments = new List<SerializedTypeInfo>();
					int start = bracketIndex + 1;
					int index = start;
					int tCount = 0;
					int commaIndex = -1;
					for (; ; )
					{
						index++;
						if (fullTypeName[index] == '[') { tCount++; }
						else if (fullTypeName[index] == ',')
						{
							if (commaIndex < 0)
							{
								if (tCount == 0)
								{
									commaIndex = index;
								}
							}
						}
						else if (fullTypeName[index] == ']')
						{
							// Tracing "A`2[[X, a],[Y, b]]": the ']' at index 9 yields name "X"
							// (start 5, comma 6) and assembly "a". The ',' at 10 restarts at 11.
							// The ']' at 16 yields "Y" and "b", and the ']' at 17 ends the loop.
							// Each argument is bound recursively.
							if (tCount == 0)
							{
								start++;
								string name = fullTypeName.Substring(start, commaIndex - start);
								string assembly = fullTypeName.Substring(commaIndex + 2, (index - commaIndex) - 2);
								genericArguments.Add(BindType(assembly, name, null, null));
								commaIndex = -1;
								index++;
								if (fullTypeName[index] != ',')
								{
									break;
								}
								else
								{
									index++;
									start = index;
								}
							}
							else
							{
								tCount--;
							}
						}
					}
				}
			}
			else
			{
				typeNameNonGeneric = fullTypeName;
			}

			Type boundType;
			bool hadMissingAssemblies = false;
			// Extension-aware lookup tries the full constructed name first; a hit already names
			// the closed type, so the arguments are dropped to avoid a second MakeGenericType.
			if (nonSystemTypeInfo != null)
			{
				boundType = compatibilityTable.LookupType(assemblyName, unversionedAssemblyName, fullTypeName, nonSystemTypeInfo.PersistenceVersion);
				if (boundType != null)
				{
					genericArguments = null;
				}
				else
				{
					boundType = compatibilityTable.LookupType(assemblyName, unversionedAssemblyName, typeNameNonGeneric, nonSystemTypeInfo.PersistenceVersion);
				}
			}
			else
			{
				boundType = compatibilityTable.LookupType(assemblyName, unversionedAssemblyName, typeNameNonGeneric);
			}

			if (boundType == null)
			{
				// Can not find the assembly in the xml instance.  Try application assemblies.
				Assembly assembly = compatibilityTable.LookupAssembly(assemblyName);
				// Load failures are swallowed so a missing assembly leads to the fallback path
				// below instead of aborting deserialization.
				if (assembly == null)
				{
					try
					{
						assembly = Assembly.Load(assemblyName);
					}
					catch (FileLoadException)
					{
						// For some reason, the assembly cannot be loaded in this appdomain.  Treat it like it does not exist.
						assembly = null;
					}
					catch (FileNotFoundException)
					{
						assembly = null;
					}
				}

				if (assembly != null)
				{
					// Use false to not throw if assembly contains type incompatible with bounded type
					boundType = assembly.GetType(typeNameNonGeneric, false);
				}
			}

			// Non-interface types in the System namespace that the settings do not allow are
			// discarded here and then handled like unbound types.
			if (boundType != null && boundType.IsInterface == false && boundType.FullName.StartsWithOrdinal("System.") && !SerializedTypeInfo.IsSystemTypeAllowedToBePersisted(boundType, systemTypeSerializationSettings))
				boundType = null;

			// A forwarding replacement overrides any binding found above, and it is still flagged
			// as a missing-assembly case.
			if (TypeSerializationForwarding.TryGetReplacementType(fullTypeName, out Type forwardingResult))
			{
				hadMissingAssemblies = true;
				boundType = forwardingResult;
			}

			// The stored base-type chain is walked to the first entry with a BoundType. With no
			// such entry the result is UnknownObject, or UnknownEnum for enums that
			// TypeSerializationForwarding reports as moved. With an entry, its runtime ancestors
			// are searched for an ExtensionBaseAttribute type and
			// ExtensionBaseAttribute.GetStandIn supplies the type; an enum base gives UnknownEnum.
			if (boundType == null)
			{
				hadMissingAssemblies = true;
				SerializedTypeInfo currentInfo = null;
				if (nonSystemTypeInfo != null)
				{
					currentInfo = nonSystemTypeInfo.BaseType;
				}
				while (currentInfo != null && currentInfo.BoundType == null)
				{
					if (currentInfo.NonSystemTypeInfo != null)
					{
						currentInfo = currentInfo.NonSystemTypeInfo.BaseType;
					}
					else
					{
						currentInfo = null;
					}
				}
				if (currentInfo == null)
				{
					if (TypeSerializationForwarding.IsMovedInternalEnum(fullTypeName))
						boundType = typeof(UnknownEnum);
					else
						boundType = typeof(UnknownObject);
				}
				else
				{
					// Find nearest extension base type
					Type currentType = currentInfo.BoundType;
					Type extensionBase = currentType;
					while (extensionBase != null && !ExtensionBaseAttribute.IsExtensionBase(extensionBase))
					{
						extensionBase = extensionBase.BaseType;
					}

					if (extensionBase != null)
					{
						boundType = ExtensionBaseAttribute.GetStandIn(extensionBase);
					}
					else if (currentType.Equals(typeof(System.Enum)))
					{
						boundType = typeof(UnknownEnum);
					}
					else
					{
						boundType = typeof(UnknownObject);
					}
				}

				if (log.IsWarnEnabled)
				{
					string warning = fullTypeName + ", " + assemblyName;
					if (!warningHasBeenLogged.Contains(warning))
					{
						log.Warn(Localization.Format("Cannot bind type '{0}, {1}'. Using {2}.", fullTypeName, assemblyName, boundType.FullName));
						warningHasBeenLogged.Add(warning);
					}
				}
			}
			else if (genericArguments != null)
			{
				Type[] generics = new Type[genericArguments.Count];
				bool unknownGeneric = false;
				bool isKeyValuePair = (boundType == typeof(KeyValuePair<,>));
				for (int i = 0; i < generics.Length; i++)
				{
					Type argumentType = genericArguments[i].BoundType;
					if ((argumentType == typeof(UnknownObject)) || (argumentType == typeof(UnknownEnum)))
					{
						unknownGeneric = true;
						break;
					}
					if (ExtensionStandInAttribute.IsExtensionStandIn(argumentType) && isKeyValuePair)
					{
						argumentType = argumentType.BaseType;
					}
					generics[i] = argumentType;
				}

				if (unknownGeneric)
				{
					boundType = typeof(UnknownObject);
					hadMissingAssemblies = true;
				}
				else
				{
					boundType = boundType.MakeGenericType(generics);
				}
			}
			return new SerializedTypeInfo(assemblyName, unversionedAssemblyName, fullTypeName, nonSystemTypeInfo, boundType, hadMissingAssemblies);
		}

		/// <summary>
		/// Strings get ids and are registered with objManager so several ObjectRefs can share one
		/// instance. When IsEmpty is present the Value attribute is not read and the result is an
		/// empty string; otherwise Value is decoded with XmlStringConvert.Decode.
		/// </summary>
		private DeserializedValue DeserializeString()
		{
			string value = null;
			long id = GetId();

			string empty = xmlReader.GetAttribute("IsEmpty");
			if (empty != null)
			{
				if (XmlConvert.ToBoolean(empty))
					value = string.Empty;
				else
					value = "";
			}
			else
			{
				value = XmlStringConvert.Decode(GetRequiredAttribute("Value"));
			}

			string isInterned = xmlReader.GetAttribute("IsInterned");
			// IsInterned makes the result the runtime's interned instance, so reference
			// comparisons with literals of the same text hold after loading.
			if ((isInterned != null) && (XmlConvert.ToBoolean(isInterned) == true))
			{
				value = string.Intern(value);
			}
			xmlReader.ReadStartElement("String");
			xmlReader.MoveToContent();

			objManager.RegisterObject(value, id);
			return new DeserializedReference(value, id, false);
		}

		/// <summary>
		/// Resolution order is: id 0 means null, then fragment hole bindings (which may hold null),
		/// then unknown-array wrappers, then objManager, then typeMap. An id found nowhere is
		/// treated as a forward reference, and the caller records a fixup for it.
		/// </summary>
		private DeserializedValue DeserializeObjectRef()
		{
			long refId = GetRequiredLong("Value");
			xmlReader.ReadStartElement("ObjectRef");
			xmlReader.MoveToContent();

			if (refId == 0)
			{
				return new DeserializedReference(null, 0, false);
			}
			else if (fragmentHoleBindings.ContainsKey(refId))
			{
				return new DeserializedReference(fragmentHoleBindings[refId], refId, false);
			}
			else if (unknownObjectArrays.TryGetValue(refId, out var unknownObjectArray))
			{
				return new DeserializedReference(unknownObjectArray, refId, false);
			}
			else
			{
				object refObj = objManager.GetObject(refId);
				if (refObj != null)
				{
					return new DeserializedReference(refObj, refId, false);
				}
				else
				{
					if (typeMap.ContainsKey(refId))
					{
						return new DeserializedReference(typeMap[refId].BoundType, 0, false);
					}
					return new DeserializedReference(null, refId, true);
				}
			}
		}

		/// <summary>
		/// Value holds the member name text. UnknownEnum keeps that text and the type info when the
		/// type could not be bound; otherwise the name is mapped through EnumVersionConvert using
		/// the stored persistence version.
		/// </summary>
		private DeserializedValue DeserializeEnum(Context context)
		{
			string value = GetRequiredAttribute("Value");
			xmlReader.ReadStartElement("Enum");
			xmlReader.MoveToContent();
			SerializedTypeInfo type =
			   DeserializeType("Type", context);
			Type objType = type.BoundType;
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			if (objType == typeof(UnknownEnum))
			{
				return new DeserializedNonAgggregate(new UnknownEnum(value, type));
			}
			PersistenceVersionAttribute persVer = ((IPersistedType)type).PersistenceVersion;
			object retVal = EnumVersionConvert(objType, persVer, value);
			return new DeserializedNonAgggregate(retVal);
		}

		/// <summary>
		/// Represents a Nullable&lt;T&gt; without a value; it has no id and nothing is registered.
		/// </summary>
		private DeserializedValue DeserializeNullableNull()
		{
			xmlReader.ReadStartElement("NullableNull");
			xmlReader.MoveToContent();

			return new DeserializedNonAgggregate(null);
		}

		/// <summary>
		/// Each primitive is an empty element with a Value attribute in XmlConvert's invariant
		/// format. Char is stored as its UInt16 code. DateTime uses RoundtripKind so the stored
		/// Kind (UTC, local or unspecified) is preserved. Unknown element names throw.
		/// </summary>
		private object DeserializePrimitive()
		{
			string valueType = xmlReader.Name;

			if (valueType.Equals("Bool"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Bool");
				xmlReader.MoveToContent();
				return XmlConvert.ToBoolean(value);
			}
			else if (valueType.Equals("Byte"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Byte");
				xmlReader.MoveToContent();
				return XmlConvert.ToByte(value);
			}
			else if (valueType.Equals("Int"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Int");
				xmlReader.MoveToContent();
				return XmlConvert.ToInt32(value);
			}
			else if (valueType.Equals("Short"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Short");
				xmlReader.MoveToContent();
				return XmlConvert.ToInt16(value);
			}
			else if (valueType.Equals("Long"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Long");
				xmlReader.MoveToContent();
				return XmlConvert.ToInt64(value);
			}
			else if (valueType.Equals("Float"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Float");
				xmlReader.MoveToContent();
				return XmlConvert.ToSingle(value);
			}
			else if (valueType.Equals("Double"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Double");
				xmlReader.MoveToContent();
				return XmlConvert.ToDouble(value);
			}
			else if (valueType.Equals("SByte"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("SByte");
				xmlReader.MoveToContent();
				return XmlConvert.ToSByte(value);
			}
			else if (valueType.Equals("UShort"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("UShort");
				xmlReader.MoveToContent();
				return XmlConvert.ToUInt16(value);
			}
			else if (valueType.Equals("UInt"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("UInt");
				xmlReader.MoveToContent();
				return XmlConvert.ToUInt32(value);
			}
			else if (valueType.Equals("ULong"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("ULong");
				xmlReader.MoveToContent();
				return XmlConvert.ToUInt64(value);
			}
			else if (valueType.Equals("TimeSpan"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("TimeSpan");
				xmlReader.MoveToContent();
				return XmlConvert.ToTimeSpan(value);
			}
			else if (valueType.Equals("DateTime"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("DateTime");
				xmlReader.MoveToContent();
				return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			else if (valueType.Equals("Char"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Char");
				xmlReader.MoveToContent();
				return System.Convert.ToChar(XmlConvert.ToUInt16(value));
			}
			else if (valueType.Equals("Decimal"))
			{
				string value = GetRequiredAttribute("Value");
				xmlReader.ReadStartElement("Decimal");
				xmlReader.MoveToContent();
				return XmlConvert.ToDecimal(value);
			}
			else
			{
				DeserializationUnexpectedElement(valueType);
				return null;
			}
		}

		/// <summary>
		/// Reads the element type, then one Dimension per rank with Length and LowerBound, creates
		/// the array, then reads sparse IndexedElement children. Each Index attribute holds
		/// comma-separated indices such as "0,2", and slots without an element keep their default
		/// value. The array is registered only after its elements, so elements referring back to it
		/// become fixups.
		/// </summary>
		private DeserializedValue DeserializeMultiDimensionalArray(Context context)
		{
			long id = GetId();
			xmlReader.ReadStartElement("MultiDimensionalArray");
			xmlReader.MoveToContent();
			SerializedTypeInfo type =
			   DeserializeType("Type", context);
			Type elemType = type.BoundType;
			xmlReader.ReadStartElement("Dimensions");
			xmlReader.MoveToContent();
			List<int> lengths = new List<int>();
			List<int> lowerBounds = new List<int>();
			while (xmlReader.Name.Equals("Dimension"))
			{
				lengths.Add(GetRequiredInt("Length"));
				lowerBounds.Add(GetRequiredInt("LowerBound"));
				xmlReader.ReadStartElement("Dimension");
				xmlReader.MoveToContent();
			}
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			Array arrObj = Array.CreateInstance(elemType, lengths.ToArray(), lowerBounds.ToArray());

			if (xmlReader.IsEmptyElement == false)
			{
				xmlReader.ReadStartElement("Elements");
				xmlReader.MoveToContent();
				while (xmlReader.Name.Equals("IndexedElement"))
				{
					// Simple parsing of indexes.  does not handle xml encoded items.
					string indexes = GetRequiredAttribute("Index");
					int[] elementIndexes = Array.ConvertAll(indexes.Split(new char[] { ',' }), int.Parse);
					xmlReader.ReadStartElement("IndexedElement");
					xmlReader.MoveToContent();
					DeserializedValue element = DeserializeValue(context);
					// A struct element is registered with the array as its container and its
					// index, so the manager writes the completed value back into that slot.
					if (element.IsStruct)
					{
						objManager.RegisterObject(element.Value, element.Id, element.SerializationInfo, id, null, elementIndexes);
					}
					if (element.FixupRequired)
					{
						objManager.RecordArrayElementFixup(id, elementIndexes, element.Id);
					}
					else
					{
						arrObj.SetValue(element.Value, elementIndexes);
					}
					xmlReader.ReadEndElement();
					xmlReader.MoveToContent();
				}
				xmlReader.ReadEndElement();
				xmlReader.MoveToContent();
			}
			else
			{
				xmlReader.ReadStartElement("Elements");
				xmlReader.MoveToContent();
			}
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			objManager.RegisterObject(arrObj, id);
			return new DeserializedReference(arrObj, id, false);
		}

		/// <summary>
		/// Reads a one-dimensional array with LowerBound and Length. Elements arrive either as
		/// comma-separated primitive text or as child value elements. For unbindable or extension
		/// element types the caller receives an UnknownObjectArray wrapper, while objManager holds
		/// the raw array under the same id.
		/// </summary>
		private DeserializedValue DeserializeArray(Context context)
		{
			object returnObject;
			int _lowerBound;
			int[] lb;
			int[] len;
			Type _elemType;
			Array arrObj;

			long id = GetId();
			_lowerBound = GetRequiredInt("LowerBound");
			int length = GetRequiredInt("Length");
			lb = new int[] { _lowerBound };
			len = new int[] { length };

			xmlReader.ReadStartElement("Array");
			xmlReader.MoveToContent();
			SerializedTypeInfo type =
			   DeserializeType("Type", context);
			_elemType = type.BoundType;
			arrObj = Array.CreateInstance(_elemType, len, lb);
			returnObject = arrObj;
			if (_elemType.Equals(typeof(UnknownObject)))
			{
				returnObject = UnknownObjectArray.Objects(type, arrObj);
			}
			else if (_elemType.Equals(typeof(UnknownEnum)))
			{
				returnObject = UnknownObjectArray.Enums(type, arrObj);
			}
			else if (ExtensionStandInAttribute.IsExtensionStandIn(_elemType))
			{
				returnObject = UnknownObjectArray.Objects(type, arrObj);
			}

			if (xmlReader.IsEmptyElement == false)
			{
				xmlReader.ReadStartElement("Elements");
				xmlReader.MoveToContent();

				if (xmlReader.HasValue)
				{
					// Attempt to read the array contents in chunks that are split on commas
					if (xmlReader.CanReadValueChunk)
					{
						// Text is scanned chunk by chunk and inprog carries a partial value across
						// chunk boundaries: text "1,23,4" read as "1,2" and "3,4" parses 1 and 23
						// at the commas, and the final 4 after the loop. More values than Length
						// make SetValue throw.
						char[] buffer = new char[8192];
						int idx = 0;
						int charsRead = xmlReader.ReadValueChunk(buffer, 0, buffer.Length);
						StringBuilder inprog = new StringBuilder();
						while (charsRead > 0)
						{
							for (int i = 0; i < charsRead; i++)
							{
								char c = buffer[i];
								if (c == ',')
								{
									ParseElemString(inprog.ToString(), idx);
									inprog.Clear();
									idx++;
								}
								else
								{
									inprog.Append(c);
								}
							}
							charsRead = xmlReader.ReadValueChunk(buffer, 0, buffer.Length);
						}
						ParseElemString(inprog.ToString(), idx);

						// Skips the end of the element
						xmlReader.Skip();
					}
					else
					{
						// Otherwise, read array contents by splitting the (presumably short) list in memory
						string[] strElem = xmlReader.ReadString().Split(new char[] { ',' });
						// Exactly Length items are parsed from the split text; extra items are
						// ignored, and fewer make the index into strElem throw.
						for (int index = 0; index < length; index++)
						{
							ParseElemString(strElem[index], index);
						}
					}
				}
				else // Otherwise deserialize each element on its own
				{
					// If an element does not fit the declared element type, the array is recreated
					// once with the element's runtime type and the loop continues. A second cast
					// failure rethrows, and Deserialize wraps it in a SerializationException.
					bool rebuilt = false;
					for (int index = 0; index < length; index++)
					{
						int[] elementIndex = new int[] { _lowerBound + index };
						DeserializedValue element = DeserializeValue(context);
						if (element.IsStruct)
						{
							objManager.RegisterObject(element.Value, element.Id, element.SerializationInfo, id, null, elementIndex);
						}
						if (element.FixupRequired)
						{
							// Fixups use the absolute index, lower bound plus offset, because the
							// array may not start at zero.
							objManager.RecordArrayElementFixup(id, _lowerBound + index, element.Id);
						}
						else
						{
							try
							{
								arrObj.SetValue(element.Value, _lowerBound + index);
							}
							catch (InvalidCastException ex)
							{
								if (rebuilt) // Abort after rebuilding array once
									throw;
								if (log.IsWarnEnabled) log.Warn(Localization.FormatInvariant("Found incorrectly serialized array - switching type to {0}.", element.Value.GetType().FullName), ex);
								returnObject = arrObj = Array.CreateInstance(element.Value.GetType(), len, lb);
								arrObj.SetValue(element.Value, _lowerBound + index);
								rebuilt = true;
							}
						}
					}
				}
				xmlReader.ReadEndElement();
				xmlReader.MoveToContent();
			}
			else
			{
				xmlReader.ReadStartElement("Elements");
				xmlReader.MoveToContent();
			}
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			// Registration happens after the elements and after any rebuild, so the id maps to the
			// final array instance.
			objManager.RegisterObject(arrObj, id);

			if (returnObject is UnknownObjectArray unknownObjectArray)
			{
				unknownObjectArrays.Add(id, unknownObjectArray);
			}

			return new DeserializedReference(returnObject, id, false);

			// Parses one text item into the element type and stores it at lower bound plus i. A
			// literal ".." stands for a comma character because commas separate the items. Element
			// types other than the listed primitives cannot use the text form and throw.
			void ParseElemString(string s, int i)
			{
				object o = null;
				if (_elemType.Equals(typeof(bool)))
				{
					o = XmlConvert.ToBoolean(s);
				}
				else if (_elemType.Equals(typeof(byte)))
				{
					o = XmlConvert.ToByte(s);
				}
				else if (_elemType.Equals(typeof(SByte)))
				{
					o = XmlConvert.ToSByte(s);
				}
				else if (_elemType.Equals(typeof(short)))
				{
					o = XmlConvert.ToInt16(s);
				}
				else if (_elemType.Equals(typeof(ushort)))
				{
					o = XmlConvert.ToUInt16(s);
				}
				else if (_elemType.Equals(typeof(int)))
				{
					o = XmlConvert.ToInt32(s);
				}
				else if (_elemType.Equals(typeof(uint)))
				{
					o = XmlConvert.ToUInt32(s);
				}
				else if (_elemType.Equals(typeof(long)))
				{
					o = XmlConvert.ToInt64(s);
				}
				else if (_elemType.Equals(typeof(ulong)))
				{
					o = XmlConvert.ToUInt64(s);
				}
				else if (_elemType.Equals(typeof(nint)))
				{
					// nint values are stored as 64-bit integers and narrowed by the IntPtr
					// conversion.
					o = (IntPtr)XmlConvert.ToInt64(s);
				}
				else if (_elemType.Equals(typeof(double)))
				{
					o = XmlConvert.ToDouble(s);
				}
				else if (_elemType.Equals(typeof(float)))
				{
					o = XmlConvert.ToSingle(s);
				}
				else if (_elemType.Equals(typeof(char)))
				{
					if (s == "..")
					{
						o = ',';
					}
					else
					{
						o = XmlConvert.ToChar(s);
					}
				}
				else
				{
					DeserializationMalformedXml("Unexpected value type");
				}
				arrObj.SetValue(o, _lowerBound + i);
			}
		}

		/// <summary>
		/// With no stored version, 0.0 is assumed. Matching versions parse the name directly.
		/// Otherwise it returns MapToValue of an EnumVersionMapAttribute whose MapFromValue equals
		/// the text and whose FromVersion is newer than the stored version; if several match, the
		/// last in attribute order wins. Unmatched names go to Enum.Parse, which throws for names
		/// the enum lacks.
		/// </summary>
		private static object EnumVersionConvert(Type type, PersistenceVersionAttribute perVersion, string valueIn)
		{

			PersistenceVersionAttribute masterVersion = PersistenceVersionAttribute.Get(type);

			if (perVersion == null)
			{
				perVersion = new PersistenceVersionAttribute(0, 0);
			}

			if (perVersion.MajorVersion == masterVersion.MajorVersion && perVersion.MinorVersion == masterVersion.MinorVersion)
			{
				//Same version, no conversion needed
				return Enum.Parse(type, valueIn);
			}
			else
			{
				//Newer version of enum, search for remap
				EnumVersionMapAttribute[] conversions = (EnumVersionMapAttribute[])type.GetCustomAttributes(typeof(EnumVersionMapAttribute), false);
				EnumVersionMapAttribute correctEnumConversion = null;
				foreach (EnumVersionMapAttribute conversion in conversions)
				{
					if (conversion.MapFromValue == valueIn && perVersion.IsLessThan(conversion.FromVersion))
					{
						correctEnumConversion = conversion;
					}
				}
				if (correctEnumConversion != null)
				{
					return correctEnumConversion.MapToValue;
				}
				else
				{
					return Enum.Parse(type, valueIn);
				}
			}
		}

		/// <summary>
		/// ISerializable types are rebuilt through a SerializationInfo and the manager's
		/// constructor call; all other types have their fields set by reflection.
		/// </summary>
		private static bool CustomSerialized(Type objType)
		{
			bool custom = typeof(ISerializable).IsAssignableFrom(objType);
			return custom;
		}

		/// <summary>
		/// Creates the instance without running a constructor, raises OnDeserializing, reads
		/// fields, then either builds a SerializationInfo or sets fields, and registers the object
		/// under its id. Inside an excluded subtree, Node-derived objects still have their fields
		/// read to advance the reader, but are only wrapped. The finally block restores the counter
		/// even when reading throws.
		/// </summary>
		private DeserializedValue DeserializeObject(Context context)
		{
			long id = GetId();

			bool shouldExcludeItem = excludedItems != null && excludedItems.Contains(id);

			if (shouldExcludeItem)
				skipDocumentNodes++;
			try
			{
				xmlReader.ReadStartElement("Object");
				xmlReader.MoveToContent();
				SerializedTypeInfo typeInfo =
				   DeserializeType("Type", context);
				// this.context is the StreamingContext; the context parameter is the field Context
				// used for type lookups.
				typeInfo.ValidateDeserializationAllowed(this.context, systemTypeSerializationSettings);
				Type boundType = typeInfo.BoundType;
				if (boundType == typeof(UnknownEnum))
				{
					// UnknownEnum is a value-shaped placeholder, so an Object element bound to it
					// is materialized as UnknownObject.
					boundType = typeof(UnknownObject);
				}

#pragma warning disable SYSLIB0050
				object newObject = FormatterServices.GetUninitializedObject(boundType);
#pragma warning restore SYSLIB0050

				bool shouldRaiseDeserializationEvent = (skipDocumentNodes == 0) || !typeof(Node).IsAssignableFrom(boundType);

				if (shouldRaiseDeserializationEvent)
				{
					objManager.RaiseOnDeserializingEvent(newObject);
				}

				Dictionary<string, DeserializedValue> fields = DeserializeFields(typeInfo);
				xmlReader.ReadEndElement();
				xmlReader.MoveToContent();

				if (shouldRaiseDeserializationEvent)
				{
					if (CustomSerialized(boundType))
					{
						SerializationInfo serializationInfo =
							BuildSerializationInfo(typeInfo, id, fields);

						if (boundType.Equals(typeof(FragmentHoleReference)))
						{
							// Fragment hole references are resolved to their bound objects
							// immediately instead of being registered as FragmentHoleReference
							// instances.
							return (FragmentHoleReferenceFix(serializationInfo, id));
						}
						objManager.RegisterObject(newObject, id, serializationInfo);
						// Do not neccesary register with the same id as when recording fixups.
						bool fixupRequired = objManager.GetObject(id) == null;
						return new DeserializedReference(newObject, id, fixupRequired);
					}
					else
					{
						PopulateFieldsWithReflection(newObject, boundType, id, fields);
						objManager.RegisterObject(newObject, id);
						// Do not neccesary register with the same id as when recording fixups.
						bool fixupRequired = objManager.GetObject(id) == null;
						return new DeserializedReference(newObject, id, fixupRequired);
					}
				}
				else
				{
					// The manager resolves references to this id through GetRealObject to the raw
					// instance, on which no OnDeserializing ran and no fields were set.
					newObject = new BoundObjectReference(newObject);
					objManager.RegisterObject(newObject, id);
					bool fixupRequired = objManager.GetObject(id) == null;
					return new DeserializedReference(newObject, id, fixupRequired);
				}
			}
			finally
			{
				if (shouldExcludeItem)
					skipDocumentNodes--;
			}
		}

		/// <summary>
		/// Structs are not registered here: the returned DeserializedStruct is registered by
		/// whoever owns it (field, array slot, SerializationInfo or Deserialize for the root), so
		/// the manager can copy the completed value into the container. OnDeserializing is always
		/// raised, with no exclusion handling.
		/// </summary>
		private DeserializedValue DeserializeStruct(Context context)
		{
			long id = GetId();
			xmlReader.ReadStartElement("Struct");
			xmlReader.MoveToContent();
			SerializedTypeInfo typeInfo =
			   DeserializeType("Type", context);
			typeInfo.ValidateDeserializationAllowed(this.context, systemTypeSerializationSettings);
			Type boundType = typeInfo.BoundType;
#pragma warning disable SYSLIB0050
			object newObject = FormatterServices.GetUninitializedObject(boundType);
#pragma warning restore SYSLIB0050
			objManager.RaiseOnDeserializingEvent(newObject);
			Dictionary<string, DeserializedValue> fields = DeserializeFields(typeInfo);
			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();

			if (CustomSerialized(boundType))
			{
				SerializationInfo serializationInfo =
					BuildSerializationInfo(typeInfo, id, fields);

				return new DeserializedStruct(newObject, id, serializationInfo);
			}
			else
			{
				PopulateFieldsWithReflection(newObject, boundType, id, fields);
				return new DeserializedStruct(newObject, id, null);
			}
		}

		/// <summary>
		/// Walks the serializable fields of the runtime type. Serialized fields the type lacks are
		/// ignored, and fields missing from the data throw unless marked with
		/// OptionalFieldAttribute. Forward references become fixups keyed by FieldInfo.
		/// </summary>
		private void PopulateFieldsWithReflection(object obj, Type objType, long id, Dictionary<string, DeserializedValue> fields)
		{
			foreach (FieldInfo fInfo in FormatterServices.GetSerializableMembers(objType))
			{
				if (fields.ContainsKey(fInfo.Name))
				{
					DeserializedValue fieldPair =
						fields[fInfo.Name];
					if (fieldPair.IsStruct)
					{
						// The boxed struct is also assigned immediately below, since its
						// FixupRequired is false; the recorded fixup later writes the completed
						// struct into the field.
						objManager.RegisterObject(fieldPair.Value,
							fieldPair.Id,
							fieldPair.SerializationInfo,
							id,
							fInfo);
						objManager.RecordFixup(id, fInfo, fieldPair.Id);
					}

					if (fieldPair.FixupRequired)
					{
						objManager.RecordFixup(id, fInfo, fieldPair.Id);
					}
					else
					{
						try
						{
							fInfo.SetValue(obj, fieldPair.Value);
						}
						catch (ArgumentException)
						{
							// Throws an exception if the types cannot be unified

							Type ty = fInfo.FieldType;
							if (ty.IsArray)
							{
								// An empty UnknownObjectArray is replaced by an empty array of the
								// field's element type with the same lengths and lower bounds; a
								// non-empty one, or any other mismatch, rethrows the
								// ArgumentException.
								UnknownObjectArray unknownObjectArray = fieldPair.Value as UnknownObjectArray;
								if (unknownObjectArray != null)
								{
									Array a = unknownObjectArray.Array;

									if (a.GetLength(0) > 0)
										throw;
									Type at = ty.GetElementType();

									int[] lengths = new int[a.Rank];
									int[] lowerBounds = new int[a.Rank];
									for (int i = 0; i < a.Rank; i++)
									{
										lengths[i] = a.GetLength(i);
										lowerBounds[i] = a.GetLowerBound(i);
									}

									fInfo.SetValue(obj, Array.CreateInstance(at, lengths, lowerBounds));
								}
								else
									throw;
							}
							else
								throw;
						}
					}
				}
				else if (IsRequiredField(fInfo))
				{
					throw new SerializationException(Localization.Format("Cannot deserialize {0}. Required field '{1}' not found in serialized data.", objType.FullName, fInfo.Name));
				}
			}
		}

		/// <summary>
		/// Values are added with their runtime type, or object for null. Structs and forward
		/// references are recorded as delayed fixups by member name, so the manager fills them into
		/// the SerializationInfo before the deserialization constructor runs. The info is also
		/// recorded on the DeserializationContext together with its type info.
		/// </summary>
		private SerializationInfo BuildSerializationInfo(SerializedTypeInfo typeInfo, long id, Dictionary<string, DeserializedValue> fields)
		{
			SerializationInfo serializationInfo =
						new SerializationInfo(typeInfo.BoundType,
						   PersistenceManager.FormatterConverter);

			foreach (KeyValuePair<string, DeserializedValue> pair in fields)
			{
				DeserializedValue val = pair.Value;
				if (val.IsStruct)
				{
					objManager.RegisterObject(val.Value,
						val.Id,
						val.SerializationInfo);
					objManager.RecordDelayedFixup(id,
						pair.Key, val.Id);
				}

				if (val.FixupRequired)
				{
					objManager.RecordDelayedFixup(id, pair.Key, val.Id);
				}
				else
				{
					object value = val.Value;

					if (value == null)
						serializationInfo.AddValue(pair.Key, value, typeof(object));
					else
						serializationInfo.AddValue(pair.Key, value, value.GetType());
				}
			}

			if (context.Context is DeserializationContext deserializationContext)
				deserializationContext.RecordSerializedType(serializationInfo, typeInfo);

			return serializationInfo;
		}

		/// <summary>
		/// A self-closing Fields element yields an empty dictionary. Two fields that end up with
		/// the same name after renaming make Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, DeserializedValue> DeserializeFields(SerializedTypeInfo enclosingType)
		{
			Dictionary<string, DeserializedValue> fields = new Dictionary<string, DeserializedValue>();
			if (xmlReader.IsEmptyElement == false)
			{
				xmlReader.ReadStartElement("Fields");
				xmlReader.MoveToContent();
				while (xmlReader.IsStartElement())
				{
					DeserializeField(fields, enclosingType);
				}
				xmlReader.ReadEndElement();
				xmlReader.MoveToContent();
			}
			else
			{
				xmlReader.ReadStartElement("Fields");
				xmlReader.MoveToContent();
			}
			return fields;
		}

		/// <summary>
		/// Renames are looked up on the enclosing type info and then on each stored base type in
		/// turn; the first non-null answer wins, while startType stays the most-derived bound type.
		/// The new name is also passed in the Context, so per-field type overrides are keyed by the
		/// current field name.
		/// </summary>
		private void DeserializeField(Dictionary<string, DeserializedValue> fields, SerializedTypeInfo enclosingType)
		{
			string fieldName = GetRequiredAttribute("Name");
			xmlReader.ReadStartElement("Field");
			xmlReader.MoveToContent();

			//Check to see if the field name has changed
			SerializedTypeInfo startClass = enclosingType;
			Type startType = enclosingType.BoundType;
			string newFieldName = null;
			while (startClass != null && newFieldName == null)
			{
				PersistenceVersionAttribute startVersion = null;
				if (startClass.NonSystemTypeInfo != null)
				{
					startVersion = startClass.NonSystemTypeInfo.PersistenceVersion;
				}
				newFieldName = compatibilityTable.LookupRenamedFieldName(startClass, startVersion, startType, fieldName);
				if (startClass.NonSystemTypeInfo != null)
				{
					startClass = startClass.NonSystemTypeInfo.BaseType;
				}
				else
				{
					startClass = null;
				}
			}
			if (newFieldName == null)
			{
				newFieldName = fieldName;
			}
			fields.Add(newFieldName,
						 DeserializeValue(new Context(enclosingType, newFieldName)));

			xmlReader.ReadEndElement();
			xmlReader.MoveToContent();
		}

		/// <summary>
		/// Builds the FragmentHoleReference from its SerializationInfo and asks the
		/// DeserializationContext's HoleBinder for the object with its Id. The result is stored
		/// even when null, so later ObjectRefs to this id get the same answer. A null result is
		/// returned as a null reference with id 0 and nothing registered.
		/// </summary>
		private DeserializedValue FragmentHoleReferenceFix(SerializationInfo sInfo, long id)
		{
			// get bound fragment from holeReference
			FragmentHoleReference fragHoleReference =
				   new FragmentHoleReference(sInfo, context);
			object newObject = (context.Context as DeserializationContext).HoleBinder.GetBoundObject(fragHoleReference.Id);
			fragmentHoleBindings[id] = newObject;
			if (newObject != null)
			{
				if (newObject is ISerializable)
				{
					// ISerializable bound objects are registered through a BoundObjectReference,
					// so the manager resolves the id to the existing object through GetRealObject.
					newObject = new BoundObjectReference(newObject);
				}
				if (TraceLogger.IsTraceEnabled(log))
					TraceLogger.Trace(log, Localization.Format("Registering object*4. Id = {0}, Type = {1}.{2}",
						id, newObject.GetType().Namespace,
						newObject.GetType().Name));
				objManager.RegisterObject(newObject, id);
				// Do not neccesary register with the same id as when recording fixups.
				bool fixupRequired = objManager.GetObject(id) == null;
				return new DeserializedReference(newObject, id, fixupRequired);
			}
			else
			{
				return new DeserializedReference(null, 0, false);
			}
		}

		/// <summary>
		/// Must be called while the reader is on the element's start tag; a missing attribute
		/// throws a SerializationException.
		/// </summary>
		private string GetRequiredAttribute(string name)
		{
			string val = xmlReader.GetAttribute(name);
			if (val == null)
			{
				DeserializationMalformedXml(Localization.Format("The required attribute {0} is missing.", name));
			}
			return val;
		}

		private int GetRequiredInt(string name)
		{
			// Malformed numbers make XmlConvert throw FormatException or OverflowException, which
			// Deserialize does not wrap.
			return XmlConvert.ToInt32(GetRequiredAttribute(name));
		}

		private long GetRequiredLong(string name)
		{
			return XmlConvert.ToInt64(GetRequiredAttribute(name));
		}

		private long GetId()
		{
			return GetRequiredLong("Id");
		}

		/// <summary>
		/// A field is required unless it, or an inherited declaration, carries
		/// OptionalFieldAttribute.
		/// </summary>
		private static bool IsRequiredField(FieldInfo fInfo)
		{
			object[] fieldRequired =
				fInfo.GetCustomAttributes(typeof(OptionalFieldAttribute),
				true);
			return fieldRequired.Length == 0;
		}

		#endregion

		/// <summary>
		/// Pairs the enclosing type info with a field name for compatibility-table lookups. Methods
		/// that take a parameter of this type name it context, which hides the StreamingContext
		/// field, so the field is reached as this.context.
		/// </summary>
		private class Context
		{
			private readonly SerializedTypeInfo enclosingType;
			private readonly string fieldName;

			#region Constructors
			internal Context(SerializedTypeInfo enclosingType,
				string fieldName)
			{
				this.enclosingType = enclosingType;
				this.fieldName = fieldName;
			}
			#endregion Constructors

			#region Properties

			internal SerializedTypeInfo EnclosingType
			{
				get
				{
					return enclosingType;
				}
			}

			internal string FieldName
			{
				get
				{
					return fieldName;
				}
			}
			#endregion Properties
		}

		/// <summary>
		/// Result of reading one value. Callers check IsStruct to register the struct with its
		/// container, then FixupRequired to record a fixup against Id, and otherwise use Value
		/// directly. The three subclasses fix which combinations occur.
		/// </summary>
		private class DeserializedValue
		{
			private readonly bool isStruct;
			private readonly bool fixupRequired;
			private readonly object value;
			private readonly long id;
			private readonly SerializationInfo sInfo;
			protected DeserializedValue(bool isStruct, object value,
								long id, SerializationInfo sInfo,
								bool fixupRequired)
			{
				this.isStruct = isStruct;
				this.value = value;
				this.id = id;
				this.sInfo = sInfo;
				this.fixupRequired = fixupRequired;
			}

			public bool IsStruct
			{
				get
				{
					return isStruct;
				}
			}

			public bool FixupRequired
			{
				get
				{
					return fixupRequired;
				}
			}

			public object Value
			{
				get
				{
					return value;
				}
			}

			public long Id
			{
				get
				{
					return id;
				}
			}

			public SerializationInfo SerializationInfo
			{
				get
				{
					return sInfo;
				}
			}
		}

		/// <summary>
		/// Primitives, enums and nullable nulls: no id, never a fixup.
		/// </summary>
		private class DeserializedNonAgggregate : DeserializedValue
		{
			public DeserializedNonAgggregate(object value)
				: base(false, value, 0, null, false)
			{
			}
		}

		/// <summary>
		/// Always a struct with its id; SerializationInfo is set only for ISerializable structs.
		/// </summary>
		private class DeserializedStruct : DeserializedValue
		{
			public DeserializedStruct(object value,
							   long id,
							   SerializationInfo sInfo)
				: base(true, value, id, sInfo, false)
			{
			}
		}

		/// <summary>
		/// Reference-type results; id 0 means nothing registered, and FixupRequired asks the caller
		/// to defer the assignment.
		/// </summary>
		private class DeserializedReference : DeserializedValue
		{
			public DeserializedReference(object value, long id,
								  bool fixupRequired)
				: base(false, value, id, null, fixupRequired)
			{
			}
		}

		/// <summary>
		/// Implements IObjectReference so the ObjectManager swaps this wrapper for realObject
		/// during fixups.
		/// </summary>
		private class BoundObjectReference : IObjectReference
		{
			private readonly object realObject;

			public BoundObjectReference(object realObject)
			{
				this.realObject = realObject;
			}

			public object GetRealObject(StreamingContext context)
			{
				return realObject;
			}
		}

		/// <summary>
		/// Shared by all instances for bind warnings, the summary warning, array rebuild warnings
		/// and trace output.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(DeserializationFormatter));
	}
}
