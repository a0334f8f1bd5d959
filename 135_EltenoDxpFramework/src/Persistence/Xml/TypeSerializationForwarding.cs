/*
 * Maps framework types between their serialized form and what this library accepts or rebuilds
 * when persisted objects are written and read. A fixed table of type full names, grouped by the
 * framework assembly that defines them, lets
 * OriginatesFromSystemAssemblyWithTypesAllowedToBePersisted decide whether a type, an array of it
 * or a generic definition of it may be persisted. Two proxy classes stand in for CultureInfo and
 * System.Drawing.Font. On writing, GetSerializationProxy swaps a CultureInfo for a proxy that
 * carries only the culture name. On reading, TryGetReplacementType tells a reader which proxy type
 * to build when a stream names either framework type. Each proxy implements IObjectReference, so
 * the formatter calls GetRealObject after the proxy's deserialization constructor and puts the
 * returned culture or FontInfo into the object graph in the proxy's place.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Persistence.Xml
{
	/// <summary>
	/// Provides type serialization forwarding for the .NET Framework types initially provided by mscorlib.
	/// The purpose of this class is to provide forwarding for type serialization and deserialization, for
	/// example, facilities for mapping older types/assemblies to new locations.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TypeSerializationForwarding
	{
		/// <summary>
		/// Assembly prefixes.
		/// </summary>
		public static class AssemblyNamePrefixes
		{
			/// <summary>
			/// Each prefix is a simple assembly name followed by the comma that separates it from
			/// the version part of an assembly full name. The comma matters for any prefix test:
			/// "System.Core, ..." begins with "System." but not with "System,". So a test with the
			/// System prefix cannot also match System.Core or System.Drawing names. The four values
			/// pair one to one with the full names in AssemblyNames.
			/// </summary>
			public const string MsCorlib = "mscorlib,";
			/// <summary>
			/// This prefix matches only an assembly whose simple name is exactly System. In
			/// "System.Drawing, ..." or "System.Core, ..." the seventh character is a dot, not a
			/// comma, so a prefix test with this constant fails for them. That keeps the three
			/// System assemblies apart.
			/// </summary>
			public const string System = "System,";
			/// <summary>
			/// This prefix matches the full name of System.Core, the assembly the table below
			/// assigns HashSet`1 to. It stops at the comma, so version, culture and key token are
			/// left free.
			/// </summary>
			public const string SystemCore = "System.Core,";
			/// <summary>
			/// This prefix matches the full name of System.Drawing, the assembly that defines Font,
			/// Color and the other drawing types listed in the table. Like the others, it ends at
			/// the comma and ignores the rest of the identity.
			/// </summary>
			public const string SystemDrawing = "System.Drawing,";
		}

		/// <summary>
		/// Assembly names.
		/// </summary>
		public static class AssemblyNames
		{
			/// <summary>
			/// mscorlib Version=4.0.0.0
			/// </summary>
			public const string MsCorlib = "mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

			/// <summary>
			/// system Version=4.0.0.0
			/// </summary>
			public const string System = "System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

			/// <summary>
			/// system.core Version=4.0.0.0
			/// </summary>
			public const string SystemCore = "System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

			/// <summary>
			/// system.drawing Version=4.0.0.0
			/// </summary>
			public const string SystemDrawing = "System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
		}

		/// <summary>
		/// System Drawing Font proxy type used during deserialization in order to create a Elteno Font.
		/// </summary>
		[Serializable]
		internal sealed class FontProxy : IObjectReference, ISerializable
		{
			/// <summary>
			/// Holds the font description that the deserialization constructor builds. It is the
			/// proxy's only state and is what GetRealObject hands back to the formatter, so a graph
			/// that referenced a System.Drawing.Font ends up holding this FontInfo instead. Being
			/// readonly, it is set once during construction and never replaced.
			/// </summary>
			private readonly FontInfo fontInfo;
			/// <summary>
			/// Create a new instance of the System.Drawing.Font proxy type.
			/// </summary>
			public FontProxy(SerializationInfo info, StreamingContext context)
			{
				// The four entries are read by name from the data stored for the serialized Font.
				// SerializationInfo throws a SerializationException when a requested name is
				// absent. A stream missing Name, Size, Style or Unit therefore fails at that read,
				// and no FontInfo is created.
				var fontName = info.GetString("Name");
				// Size is read as a single-precision value and passed on unchanged. Its meaning
				// depends on the unit read below: a size of 12 with a point unit and 12 with a
				// pixel unit describe different fonts.
				var fontSize = info.GetSingle("Size");
				// GetValue is asked for the System.Drawing.FontStyle type, so it returns a boxed
				// value of that enum, which the cast unboxes. SystemDrawingEnumConverter then maps
				// it to the library's own style value. Flag combinations such as bold plus italic
				// are passed to the converter as one value.
				var fontStyle = SystemDrawingEnumConverter.ToSfFontStyle((System.Drawing.FontStyle)info.GetValue("Style", typeof(System.Drawing.FontStyle)));
				// The unit follows the same path as the style: it is requested as
				// System.Drawing.GraphicsUnit, unboxed by the cast and mapped by
				// SystemDrawingEnumConverter to the library's unit type. Size and unit are always
				// taken together from the same stream, so they stay consistent with each other.
				var graphicsUnit = SystemDrawingEnumConverter.ToSfGraphicsUnit((System.Drawing.GraphicsUnit)info.GetValue("Unit", typeof(System.Drawing.GraphicsUnit)));
				// The FontInfo is built only after all four values have been read and converted.
				// Either the proxy ends up holding a complete description, or the constructor has
				// already thrown; there is no partly filled proxy to observe later.
				fontInfo = new FontInfo(fontName, fontSize, fontStyle, graphicsUnit);
			}

			/// <summary>
			/// Gets the real object that was serialized.
			/// </summary>
			public object GetRealObject(StreamingContext context)
			{
				// The formatter calls this after construction because the class implements
				// IObjectReference. The returned FontInfo replaces the proxy wherever the
				// deserialized graph referenced it, and the proxy itself is not kept. Repeated
				// calls return the same instance held in the field.
				return fontInfo;
			}

			/// <summary>
			/// This method is not valid as we don't want to allow the serialization of font objects.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				// Writing is refused outright. ISerializable requires this method, but any attempt
				// to serialize a FontProxy ends in a SerializationException, so fonts only flow in
				// the reading direction through this proxy. No constructor shown here takes a
				// Font, so instances arise only through the deserialization constructor.
				throw new SerializationException("Font objects are not permitted to be serialized.");
			}
		}

		/// <summary>
		/// CultureInfo proxy type used during both serialization and deserialization.
		/// </summary>
		[Serializable]
		[PersistenceVersion(53, 0)]
		private sealed class CultureInfoProxy : IObjectReference, ISerializable
		{
			/// <summary>
			/// This is the single key under which the culture name is written and read.
			/// GetObjectData and the deserialization constructor both use this constant, which
			/// keeps them in step. Changing its text would make previously written data unreadable,
			/// because the constructor would ask for a name the stream does not contain.
			/// </summary>
			private const string CultureInfoNameSerializationKey = "m_name";
			/// <summary>
			/// The culture's Name is the proxy's entire state. Calendars, number formats and other
			/// settings of the original CultureInfo are not carried. On reading, the culture comes
			/// from CultureFactory for that name, not from stored settings.
			/// </summary>
			private readonly string cultureInfoName;

			/// <summary>
			/// Create a new instance of the CultureInfo proxy.
			/// </summary>
			public CultureInfoProxy(CultureInfo cultureInfo)
			{
				// GetSerializationProxy uses this constructor on the writing side. Only Name is
				// copied, so changes made to the culture object's properties after it was created
				// are lost in the stream. GetSerializationProxy never passes null here, because
				// its type test has already rejected null.
				this.cultureInfoName = cultureInfo.Name;
			}

			/// <summary>
			/// Create a new instance of the CultureInfo proxy.
			/// </summary>
			public CultureInfoProxy(SerializationInfo info, StreamingContext context)
			{
				// This is the deserialization constructor, reached because GetObjectData recorded
				// the proxy's own type in the stream. GetString throws SerializationException if
				// the key is absent, so a stream without the name entry cannot produce a proxy.
				this.cultureInfoName = info.GetString(CultureInfoNameSerializationKey);
			}

			/// <summary>
			/// Gets the real object that was serialized.
			/// </summary>
			public object GetRealObject(StreamingContext context)
			{
				// The formatter calls this through IObjectReference after the constructor.
				// Whatever CultureFactory.CreateCulture returns for the stored name replaces the
				// proxy in the graph. Each call asks the factory again with the same name; the
				// proxy caches nothing.
				return CultureFactory.CreateCulture(this.cultureInfoName);
			}

			/// <summary>
			/// Writes the culture name into the serialization info.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				// SetType records the proxy class, rather than CultureInfo, as the type of the
				// written object. That is what makes the reading side call the
				// CultureInfoProxy(SerializationInfo, StreamingContext) constructor and then
				// GetRealObject. Without it, the stream would not name the proxy, and the proxy
				// would not be involved on reading.
				info.SetType(GetType());
				// Only the name goes into the stream, under the shared key. The written form of a
				// culture is therefore one string, however the CultureInfo was configured.
				info.AddValue(CultureInfoNameSerializationKey, this.cultureInfoName);
			}
		}

		/// <summary>
		/// Gets a dictionary of types to replace and their replacements.
		/// </summary>
		public static readonly Dictionary<Type, Type> DeserializationReplacementTypes = new Dictionary<Type, Type>()
		{
			{ typeof(CultureInfo),  typeof(CultureInfoProxy) },
			{ typeof(System.Drawing.Font),  typeof(FontProxy) },
		};

		/// <summary>
		/// Maps a type to the assembly from which it originates.
		/// </summary>
		private static readonly Dictionary<string, string> typeNameToFrameworkAssemblyMap = new Dictionary<string, string>()
		{
			// mscorlib types
			{ "System.Array", AssemblyNames.MsCorlib },
			{ "System.ArraySegment`1", AssemblyNames.MsCorlib },
			{ "System.Attribute", AssemblyNames.MsCorlib },
			{ "System.AttributeTargets", AssemblyNames.MsCorlib },
			{ "System.Base64FormattingOptions", AssemblyNames.MsCorlib },
			{ "System.Boolean", AssemblyNames.MsCorlib },
			{ "System.Byte", AssemblyNames.MsCorlib },
			{ "System.Char", AssemblyNames.MsCorlib },
			{ "System.Collections.ArrayList", AssemblyNames.MsCorlib },
			{ "System.Collections.BitArray", AssemblyNames.MsCorlib },
			{ "System.Collections.Comparer", AssemblyNames.MsCorlib },
			{ "System.Collections.Concurrent.EnumerablePartitionerOptions", AssemblyNames.MsCorlib },
			{ "System.Collections.Concurrent.IProducerConsumerCollection`1", AssemblyNames.MsCorlib },
			{ "System.Collections.DictionaryEntry", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.ByteEqualityComparer", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.Comparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.Dictionary`2", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.EnumEqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.EqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.GenericComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.GenericEqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.ICollection`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IDictionary`2", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IEnumerable`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IEnumerator`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IEqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IList`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IReadOnlyCollection`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IReadOnlyDictionary`2", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.IReadOnlyList`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.KeyValuePair`2", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.List`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.NullableComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.NullableEqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.ObjectComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.ObjectEqualityComparer`1", AssemblyNames.MsCorlib },
			{ "System.Collections.Generic.Queue`1", AssemblyNames.System },
			{ "System.Collections.Generic.Stack`1", AssemblyNames.System },
			{ "System.Collections.Hashtable", AssemblyNames.MsCorlib },
			{ "System.Collections.ICollection", AssemblyNames.MsCorlib },
			{ "System.Collections.IComparer", AssemblyNames.MsCorlib },
			{ "System.Collections.IDictionary", AssemblyNames.MsCorlib },
			{ "System.Collections.IDictionaryEnumerator", AssemblyNames.MsCorlib },
			{ "System.Collections.IEnumerable", AssemblyNames.MsCorlib },
			{ "System.Collections.IEnumerator", AssemblyNames.MsCorlib },
			{ "System.Collections.IEqualityComparer", AssemblyNames.MsCorlib },
			{ "System.Collections.IHashCodeProvider", AssemblyNames.MsCorlib },
			{ "System.Collections.IList", AssemblyNames.MsCorlib },
			{ "System.Collections.IStructuralComparable", AssemblyNames.MsCorlib },
			{ "System.Collections.IStructuralEquatable", AssemblyNames.MsCorlib },
			{ "System.Collections.ListDictionaryInternal", AssemblyNames.MsCorlib },
			{ "System.Collections.ObjectModel.Collection`1", AssemblyNames.MsCorlib },
			{ "System.Collections.ObjectModel.KeyedCollection`2", AssemblyNames.MsCorlib },
			{ "System.Collections.ObjectModel.ReadOnlyCollection`1", AssemblyNames.MsCorlib },
			{ "System.Collections.ObjectModel.ReadOnlyDictionary`2", AssemblyNames.MsCorlib },
			{ "System.Collections.Queue", AssemblyNames.MsCorlib },
			{ "System.Collections.SortedList", AssemblyNames.MsCorlib },
			{ "System.Collections.Stack", AssemblyNames.MsCorlib },
			{ "System.Configuration.Assemblies.AssemblyHashAlgorithm", AssemblyNames.MsCorlib },
			{ "System.Configuration.Assemblies.AssemblyVersionCompatibility", AssemblyNames.MsCorlib },
			{ "System.ConsoleColor", AssemblyNames.MsCorlib },
			{ "System.ConsoleKey", AssemblyNames.MsCorlib },
			{ "System.ConsoleModifiers", AssemblyNames.MsCorlib },
			{ "System.ConsoleSpecialKey", AssemblyNames.MsCorlib },
			{ "System.CultureAwareComparer", AssemblyNames.MsCorlib },
			{ "System.DateTime", AssemblyNames.MsCorlib },
			{ "System.DateTimeKind", AssemblyNames.MsCorlib },
			{ "System.DateTimeOffset", AssemblyNames.MsCorlib },
			{ "System.DayOfWeek", AssemblyNames.MsCorlib },
			{ "System.DBNull", AssemblyNames.MsCorlib },
			{ "System.Decimal", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Contracts.ContractFailureKind", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.DebuggableAttribute+DebuggingModes", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.DebuggerBrowsableState", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolBinder", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolBinder1", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolDocument", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolDocumentWriter", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolMethod", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolNamespace", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolReader", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolScope", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolVariable", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.ISymbolWriter", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.SymbolStore.SymAddressKind", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventActivityOptions", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventChannel", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventCommand", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventFieldFormat", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventFieldTags", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventKeywords", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventLevel", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventManifestOptions", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventOpcode", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventSourceSettings", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventTags", AssemblyNames.MsCorlib },
			{ "System.Diagnostics.Tracing.EventTask", AssemblyNames.MsCorlib },
			{ "System.Double", AssemblyNames.MsCorlib },
			{ "System.Enum", AssemblyNames.MsCorlib },
			{ "System.Environment+SpecialFolder", AssemblyNames.MsCorlib },
			{ "System.Environment+SpecialFolderOption", AssemblyNames.MsCorlib },
			{ "System.EnvironmentVariableTarget", AssemblyNames.MsCorlib },
			{ "System.EventArgs", AssemblyNames.MsCorlib },
			{ "System.GCCollectionMode", AssemblyNames.MsCorlib },
			{ "System.GCNotificationStatus", AssemblyNames.MsCorlib },
			{ "System.Globalization.CalendarAlgorithmType", AssemblyNames.MsCorlib },
			{ "System.Globalization.CalendarWeekRule", AssemblyNames.MsCorlib },
			{ "System.Globalization.CompareInfo", AssemblyNames.MsCorlib },
			{ "System.Globalization.CompareOptions", AssemblyNames.MsCorlib },
			{ "System.Globalization.CultureTypes", AssemblyNames.MsCorlib },
			{ "System.Globalization.DateTimeStyles", AssemblyNames.MsCorlib },
			{ "System.Globalization.DigitShapes", AssemblyNames.MsCorlib },
			{ "System.Globalization.GregorianCalendarTypes", AssemblyNames.MsCorlib },
			{ "System.Globalization.NumberStyles", AssemblyNames.MsCorlib },
			{ "System.Globalization.SortVersion", AssemblyNames.MsCorlib },
			{ "System.Globalization.TimeSpanStyles", AssemblyNames.MsCorlib },
			{ "System.Globalization.UnicodeCategory", AssemblyNames.MsCorlib },
			{ "System.Guid", AssemblyNames.MsCorlib },
			{ "System.IAsyncResult", AssemblyNames.MsCorlib },
			{ "System.ICloneable", AssemblyNames.MsCorlib },
			{ "System.IComparable", AssemblyNames.MsCorlib },
			{ "System.IComparable`1", AssemblyNames.MsCorlib },
			{ "System.IConvertible", AssemblyNames.MsCorlib },
			{ "System.ICustomFormatter", AssemblyNames.MsCorlib },
			{ "System.IDisposable", AssemblyNames.MsCorlib },
			{ "System.IEquatable`1", AssemblyNames.MsCorlib },
			{ "System.IFormatProvider", AssemblyNames.MsCorlib },
			{ "System.IFormattable", AssemblyNames.MsCorlib },
			{ "System.Int16", AssemblyNames.MsCorlib },
			{ "System.Int32", AssemblyNames.MsCorlib },
			{ "System.Int64", AssemblyNames.MsCorlib },
			{ "System.IntPtr", AssemblyNames.MsCorlib },
			{ "System.IO.DriveType", AssemblyNames.MsCorlib },
			{ "System.IO.FileAccess", AssemblyNames.MsCorlib },
			{ "System.IO.FileAttributes", AssemblyNames.MsCorlib },
			{ "System.IO.FileMode", AssemblyNames.MsCorlib },
			{ "System.IO.FileOptions", AssemblyNames.MsCorlib },
			{ "System.IO.FileShare", AssemblyNames.MsCorlib },
			{ "System.IO.IsolatedStorage.INormalizeForIsolatedStorage", AssemblyNames.MsCorlib },
			{ "System.IO.IsolatedStorage.IsolatedStorageScope", AssemblyNames.MsCorlib },
			{ "System.IO.SearchOption", AssemblyNames.MsCorlib },
			{ "System.IO.SeekOrigin", AssemblyNames.MsCorlib },
			{ "System.IObservable`1", AssemblyNames.MsCorlib },
			{ "System.IObserver`1", AssemblyNames.MsCorlib },
			{ "System.IProgress`1", AssemblyNames.MsCorlib },
			{ "System.IServiceProvider", AssemblyNames.MsCorlib },
			{ "System.LoaderOptimization", AssemblyNames.MsCorlib },
			{ "System.MidpointRounding", AssemblyNames.MsCorlib },
			{ "System.Nullable`1", AssemblyNames.MsCorlib },
			{ "System.Object", AssemblyNames.MsCorlib },
			{ "System.OrdinalComparer", AssemblyNames.MsCorlib },
			{ "System.PlatformID", AssemblyNames.MsCorlib },
			{ "System.Reflection.AssemblyContentType", AssemblyNames.MsCorlib },
			{ "System.Reflection.AssemblyNameFlags", AssemblyNames.MsCorlib },
			{ "System.Reflection.BindingFlags", AssemblyNames.MsCorlib },
			{ "System.Reflection.CallingConventions", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.AssemblyBuilderAccess", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.FlowControl", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.OpCodeType", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.OperandType", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.PackingSize", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.PEFileKinds", AssemblyNames.MsCorlib },
			{ "System.Reflection.Emit.StackBehaviour", AssemblyNames.MsCorlib },
			{ "System.Reflection.EventAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.ExceptionHandlingClauseOptions", AssemblyNames.MsCorlib },
			{ "System.Reflection.FieldAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.GenericParameterAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.ICustomAttributeProvider", AssemblyNames.MsCorlib },
			{ "System.Reflection.ImageFileMachine", AssemblyNames.MsCorlib },
			{ "System.Reflection.IReflect", AssemblyNames.MsCorlib },
			{ "System.Reflection.IReflectableType", AssemblyNames.MsCorlib },
			{ "System.Reflection.MemberTypes", AssemblyNames.MsCorlib },
			{ "System.Reflection.MethodAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.MethodImplAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.ParameterAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.PortableExecutableKinds", AssemblyNames.MsCorlib },
			{ "System.Reflection.ProcessorArchitecture", AssemblyNames.MsCorlib },
			{ "System.Reflection.PropertyAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.ResourceAttributes", AssemblyNames.MsCorlib },
			{ "System.Reflection.ResourceLocation", AssemblyNames.MsCorlib },
			{ "System.Reflection.TypeAttributes", AssemblyNames.MsCorlib },
			{ "System.Resources.IResourceReader", AssemblyNames.MsCorlib },
			{ "System.Resources.IResourceWriter", AssemblyNames.MsCorlib },
			{ "System.Resources.UltimateResourceFallbackLocation", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.CompilationRelaxations", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.IAsyncStateMachine", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.ICriticalNotifyCompletion", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.INotifyCompletion", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.ITuple", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.LoadHint", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.MethodCodeType", AssemblyNames.MsCorlib },
			{ "System.Runtime.CompilerServices.MethodImplOptions", AssemblyNames.MsCorlib },
			{ "System.Runtime.ConstrainedExecution.Cer", AssemblyNames.MsCorlib },
			{ "System.Runtime.ConstrainedExecution.Consistency", AssemblyNames.MsCorlib },
			{ "System.Runtime.GCLargeObjectHeapCompactionMode", AssemblyNames.MsCorlib },
			{ "System.Runtime.GCLatencyMode", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.Architecture", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.AssemblyRegistrationFlags", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.CallingConvention", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.CharSet", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ClassInterfaceType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComInterfaceType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComMemberType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.CALLCONV", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.DESCKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.FUNCFLAGS", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.FUNCKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IBindCtx", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IConnectionPoint", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IConnectionPointContainer", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IDLFLAG", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IEnumConnectionPoints", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IEnumConnections", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IEnumMoniker", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IEnumString", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IEnumVARIANT", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IMoniker", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IMPLTYPEFLAGS", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.INVOKEKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IPersistFile", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IRunningObjectTable", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.IStream", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.ITypeComp", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.ITypeInfo", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.ITypeInfo2", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.ITypeLib", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.ITypeLib2", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.LIBFLAGS", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.PARAMFLAG", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.SYSKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.TYPEFLAGS", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.TYPEKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.VARFLAGS", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ComTypes.VARKIND", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.CustomQueryInterfaceMode", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.CustomQueryInterfaceResult", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.DllImportSearchPath", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ExporterEventKind", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.GCHandleType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ICustomAdapter", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ICustomFactory", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ICustomMarshaler", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.ICustomQueryInterface", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.IDispatchImplType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.LayoutKind", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.RegistrationClassContext", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.RegistrationConnectionType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.TypeLibFuncFlags", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.TypeLibTypeFlags", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.TypeLibVarFlags", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.UnmanagedType", AssemblyNames.MsCorlib },
			{ "System.Runtime.InteropServices.VarEnum", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.Formatters.FormatterAssemblyStyle", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.Formatters.FormatterTypeStyle", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.Formatters.IFieldInfo", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.Formatters.TypeFilterLevel", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.IDeserializationCallback", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.IFormatter", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.IFormatterConverter", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.IObjectReference", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.ISafeSerializationData", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.ISerializable", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.ISerializationSurrogate", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.ISurrogateSelector", AssemblyNames.MsCorlib },
			{ "System.Runtime.Serialization.StreamingContextStates", AssemblyNames.MsCorlib },
			{ "System.Runtime.Versioning.ComponentGuaranteesOptions", AssemblyNames.MsCorlib },
			{ "System.Runtime.Versioning.ResourceScope", AssemblyNames.MsCorlib },
			{ "System.SByte", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AccessControlActions", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AccessControlModification", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AccessControlSections", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AccessControlType", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AceFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AceQualifier", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AceType", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.AuditFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.CompoundAceType", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.ControlFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.FileSystemRights", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.InheritanceFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.ObjectAceFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.PropagationFlags", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.RegistryRights", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.ResourceType", AssemblyNames.MsCorlib },
			{ "System.Security.AccessControl.SecurityInfos", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.CipherMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.CryptoStreamMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.CspProviderFlags", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.FromBase64TransformMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.ICryptoTransform", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.ICspAsymmetricAlgorithm", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.KeyNumber", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.PaddingMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.RSAEncryptionPaddingMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.RSASignaturePaddingMode", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.X509Certificates.X509ContentType", AssemblyNames.MsCorlib },
			{ "System.Security.Cryptography.X509Certificates.X509KeyStorageFlags", AssemblyNames.MsCorlib },
			{ "System.Security.HostSecurityManagerOptions", AssemblyNames.MsCorlib },
			{ "System.Security.IEvidenceFactory", AssemblyNames.MsCorlib },
			{ "System.Security.IPermission", AssemblyNames.MsCorlib },
			{ "System.Security.ISecurityEncodable", AssemblyNames.MsCorlib },
			{ "System.Security.ISecurityPolicyEncodable", AssemblyNames.MsCorlib },
			{ "System.Security.IStackWalk", AssemblyNames.MsCorlib },
			{ "System.Security.PartialTrustVisibilityLevel", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.EnvironmentPermissionAccess", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.FileDialogPermissionAccess", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.FileIOPermissionAccess", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.HostProtectionResource", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.IsolatedStorageContainment", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.IUnrestrictedPermission", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.KeyContainerPermissionFlags", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.PermissionState", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.ReflectionPermissionFlag", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.RegistryPermissionAccess", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.SecurityAction", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.SecurityPermissionFlag", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.UIPermissionClipboard", AssemblyNames.MsCorlib },
			{ "System.Security.Permissions.UIPermissionWindow", AssemblyNames.MsCorlib },
			{ "System.Security.Policy.ApplicationVersionMatch", AssemblyNames.MsCorlib },
			{ "System.Security.Policy.IIdentityPermissionFactory", AssemblyNames.MsCorlib },
			{ "System.Security.Policy.IMembershipCondition", AssemblyNames.MsCorlib },
			{ "System.Security.Policy.PolicyStatementAttribute", AssemblyNames.MsCorlib },
			{ "System.Security.Policy.TrustManagerUIContext", AssemblyNames.MsCorlib },
			{ "System.Security.PolicyLevelType", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.IIdentity", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.IPrincipal", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.PrincipalPolicy", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.TokenAccessLevels", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.TokenImpersonationLevel", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.WellKnownSidType", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.WindowsAccountType", AssemblyNames.MsCorlib },
			{ "System.Security.Principal.WindowsBuiltInRole", AssemblyNames.MsCorlib },
			{ "System.Security.SecurityContextSource", AssemblyNames.MsCorlib },
			{ "System.Security.SecurityCriticalScope", AssemblyNames.MsCorlib },
			{ "System.Security.SecurityRuleSet", AssemblyNames.MsCorlib },
			{ "System.Security.SecurityZone", AssemblyNames.MsCorlib },
			{ "System.Single", AssemblyNames.MsCorlib },
			{ "System.String", AssemblyNames.MsCorlib },
			{ "System.StringComparer", AssemblyNames.MsCorlib },
			{ "System.StringComparison", AssemblyNames.MsCorlib },
			{ "System.StringSplitOptions", AssemblyNames.MsCorlib },
			{ "System.Text.NormalizationForm", AssemblyNames.MsCorlib },
			{ "System.Text.StringBuilder", AssemblyNames.MsCorlib },
			{ "System.Threading.ApartmentState", AssemblyNames.MsCorlib },
			{ "System.Threading.EventResetMode", AssemblyNames.MsCorlib },
			{ "System.Threading.LazyThreadSafetyMode", AssemblyNames.MsCorlib },
			{ "System.Threading.Tasks.TaskContinuationOptions", AssemblyNames.MsCorlib },
			{ "System.Threading.Tasks.TaskCreationOptions", AssemblyNames.MsCorlib },
			{ "System.Threading.Tasks.TaskStatus", AssemblyNames.MsCorlib },
			{ "System.Threading.ThreadPriority", AssemblyNames.MsCorlib },
			{ "System.Threading.ThreadState", AssemblyNames.MsCorlib },
			{ "System.TimeSpan", AssemblyNames.MsCorlib },
			{ "System.TimeZoneInfo", AssemblyNames.MsCorlib },
			{ "System.TimeZoneInfo+AdjustmentRule", AssemblyNames.MsCorlib },
			{ "System.TimeZoneInfo+TransitionTime", AssemblyNames.MsCorlib },
			{ "System.Tuple`1", AssemblyNames.MsCorlib },
			{ "System.Tuple`2", AssemblyNames.MsCorlib },
			{ "System.Tuple`3", AssemblyNames.MsCorlib },
			{ "System.Tuple`4", AssemblyNames.MsCorlib },
			{ "System.Tuple`5", AssemblyNames.MsCorlib },
			{ "System.Tuple`6", AssemblyNames.MsCorlib },
			{ "System.Tuple`7", AssemblyNames.MsCorlib },
			{ "System.Tuple`8", AssemblyNames.MsCorlib },
			{ "System.TypeCode", AssemblyNames.MsCorlib },
			{ "System.UInt16", AssemblyNames.MsCorlib },
			{ "System.UInt32", AssemblyNames.MsCorlib },
			{ "System.UInt64", AssemblyNames.MsCorlib },
			{ "System.UIntPtr", AssemblyNames.MsCorlib },
			{ "System.ValueTuple", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`1", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`2", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`3", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`4", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`5", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`6", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`7", AssemblyNames.MsCorlib },
			{ "System.ValueTuple`8", AssemblyNames.MsCorlib },
			{ "System.ValueType", AssemblyNames.MsCorlib },
			{ "System.Version", AssemblyNames.MsCorlib },

			// system types
			{ "System.CodeDom.CodeBinaryOperatorType", AssemblyNames.System },
			{ "System.CodeDom.CodeRegionMode", AssemblyNames.System },
			{ "System.CodeDom.CodeTypeReferenceOptions", AssemblyNames.System },
			{ "System.CodeDom.Compiler.GeneratorSupport", AssemblyNames.System },
			{ "System.CodeDom.Compiler.ICodeCompiler", AssemblyNames.System },
			{ "System.CodeDom.Compiler.ICodeGenerator", AssemblyNames.System },
			{ "System.CodeDom.Compiler.ICodeParser", AssemblyNames.System },
			{ "System.CodeDom.Compiler.LanguageOptions", AssemblyNames.System },
			{ "System.CodeDom.FieldDirection", AssemblyNames.System },
			{ "System.CodeDom.MemberAttributes", AssemblyNames.System },
			{ "System.Collections.Generic.ISet`1", AssemblyNames.System },
			{ "System.Collections.Generic.LinkedList`1", AssemblyNames.System },
			{ "System.Collections.Generic.SortedDictionary`2", AssemblyNames.System },
			{ "System.Collections.Generic.SortedDictionary`2+KeyValuePairComparer", AssemblyNames.System },
			{ "System.Collections.Generic.SortedList`2", AssemblyNames.System },
			{ "System.Collections.Generic.SortedList`2+KeyList", AssemblyNames.System },
			{ "System.Collections.Generic.SortedList`2+ValueList", AssemblyNames.System },
			{ "System.Collections.Generic.SortedSet`1", AssemblyNames.System },
			{ "System.Collections.Generic.TreeSet`1", AssemblyNames.System },
			{ "System.Collections.ObjectModel.ObservableCollection`1", AssemblyNames.System },
			{ "System.Collections.ObjectModel.ReadOnlyObservableCollection`1", AssemblyNames.System },
			{ "System.Collections.Specialized.HybridDictionary", AssemblyNames.System },
			{ "System.Collections.Specialized.INotifyCollectionChanged", AssemblyNames.System },
			{ "System.Collections.Specialized.IOrderedDictionary", AssemblyNames.System },
			{ "System.Collections.Specialized.ListDictionary", AssemblyNames.System },
			{ "System.Collections.Specialized.ListDictionary+DictionaryNode", AssemblyNames.System },
			{ "System.Collections.Specialized.NotifyCollectionChangedAction", AssemblyNames.System },
			{ "System.Collections.Specialized.OrderedDictionary", AssemblyNames.System },
			{ "System.Collections.Specialized.StringCollection", AssemblyNames.System },
			{ "System.Collections.Specialized.StringDictionary", AssemblyNames.System },
			{ "System.ComponentModel.BindableSupport", AssemblyNames.System },
			{ "System.ComponentModel.BindingDirection", AssemblyNames.System },
			{ "System.ComponentModel.BindingList`1", AssemblyNames.System },
			{ "System.ComponentModel.CollectionChangeAction", AssemblyNames.System },
			{ "System.ComponentModel.DataObjectMethodType", AssemblyNames.System },
			{ "System.ComponentModel.Design.HelpContextType", AssemblyNames.System },
			{ "System.ComponentModel.Design.HelpKeywordType", AssemblyNames.System },
			{ "System.ComponentModel.Design.IComponentChangeService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IComponentDiscoveryService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IComponentInitializer", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesigner", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesignerEventService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesignerFilter", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesignerHost", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesignerHostTransactionState", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDesignerOptionService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IDictionaryService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IEventBindingService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IExtenderListService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IExtenderProviderService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IHelpService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IInheritanceService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IMenuCommandService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IReferenceService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IResourceService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IRootDesigner", AssemblyNames.System },
			{ "System.ComponentModel.Design.ISelectionService", AssemblyNames.System },
			{ "System.ComponentModel.Design.IServiceContainer", AssemblyNames.System },
			{ "System.ComponentModel.Design.ITreeDesigner", AssemblyNames.System },
			{ "System.ComponentModel.Design.ITypeDescriptorFilterService", AssemblyNames.System },
			{ "System.ComponentModel.Design.ITypeDiscoveryService", AssemblyNames.System },
			{ "System.ComponentModel.Design.ITypeResolutionService", AssemblyNames.System },
			{ "System.ComponentModel.Design.SelectionTypes", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerLoaderHost", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerLoaderHost2", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerLoaderService", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerSerializationManager", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerSerializationProvider", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.IDesignerSerializationService", AssemblyNames.System },
			{ "System.ComponentModel.Design.Serialization.INameCreationService", AssemblyNames.System },
			{ "System.ComponentModel.Design.ViewTechnology", AssemblyNames.System },
			{ "System.ComponentModel.DesignerSerializationVisibility", AssemblyNames.System },
			{ "System.ComponentModel.EditorBrowsableState", AssemblyNames.System },
			{ "System.ComponentModel.IBindingList", AssemblyNames.System },
			{ "System.ComponentModel.IBindingListView", AssemblyNames.System },
			{ "System.ComponentModel.ICancelAddNew", AssemblyNames.System },
			{ "System.ComponentModel.IChangeTracking", AssemblyNames.System },
			{ "System.ComponentModel.IComNativeDescriptorHandler", AssemblyNames.System },
			{ "System.ComponentModel.IComponent", AssemblyNames.System },
			{ "System.ComponentModel.IContainer", AssemblyNames.System },
			{ "System.ComponentModel.ICustomTypeDescriptor", AssemblyNames.System },
			{ "System.ComponentModel.IDataErrorInfo", AssemblyNames.System },
			{ "System.ComponentModel.IEditableObject", AssemblyNames.System },
			{ "System.ComponentModel.IExtenderProvider", AssemblyNames.System },
			{ "System.ComponentModel.IIntellisenseBuilder", AssemblyNames.System },
			{ "System.ComponentModel.IListSource", AssemblyNames.System },
			{ "System.ComponentModel.INestedContainer", AssemblyNames.System },
			{ "System.ComponentModel.INestedSite", AssemblyNames.System },
			{ "System.ComponentModel.InheritanceLevel", AssemblyNames.System },
			{ "System.ComponentModel.INotifyDataErrorInfo", AssemblyNames.System },
			{ "System.ComponentModel.INotifyPropertyChanged", AssemblyNames.System },
			{ "System.ComponentModel.INotifyPropertyChanging", AssemblyNames.System },
			{ "System.ComponentModel.IRaiseItemChangedEvents", AssemblyNames.System },
			{ "System.ComponentModel.IRevertibleChangeTracking", AssemblyNames.System },
			{ "System.ComponentModel.ISite", AssemblyNames.System },
			{ "System.ComponentModel.ISupportInitialize", AssemblyNames.System },
			{ "System.ComponentModel.ISupportInitializeNotification", AssemblyNames.System },
			{ "System.ComponentModel.ISynchronizeInvoke", AssemblyNames.System },
			{ "System.ComponentModel.ITypeDescriptorContext", AssemblyNames.System },
			{ "System.ComponentModel.ITypedList", AssemblyNames.System },
			{ "System.ComponentModel.LicenseUsageMode", AssemblyNames.System },
			{ "System.ComponentModel.ListChangedType", AssemblyNames.System },
			{ "System.ComponentModel.ListSortDirection", AssemblyNames.System },
			{ "System.ComponentModel.MaskedTextResultHint", AssemblyNames.System },
			{ "System.ComponentModel.PropertyTabScope", AssemblyNames.System },
			{ "System.ComponentModel.RefreshProperties", AssemblyNames.System },
			{ "System.ComponentModel.ToolboxItemFilterType", AssemblyNames.System },
			{ "System.Configuration.IApplicationSettingsProvider", AssemblyNames.System },
			{ "System.Configuration.IConfigurationSectionHandler", AssemblyNames.System },
			{ "System.Configuration.IConfigurationSystem", AssemblyNames.System },
			{ "System.Configuration.IPersistComponentSettings", AssemblyNames.System },
			{ "System.Configuration.ISettingsProviderService", AssemblyNames.System },
			{ "System.Configuration.SettingsManageability", AssemblyNames.System },
			{ "System.Configuration.SettingsSerializeAs", AssemblyNames.System },
			{ "System.Configuration.SpecialSetting", AssemblyNames.System },
			{ "System.Diagnostics.EventLogEntryType", AssemblyNames.System },
			{ "System.Diagnostics.EventLogPermissionAccess", AssemblyNames.System },
			{ "System.Diagnostics.ICollectData", AssemblyNames.System },
			{ "System.Diagnostics.OverflowAction", AssemblyNames.System },
			{ "System.Diagnostics.PerformanceCounterCategoryType", AssemblyNames.System },
			{ "System.Diagnostics.PerformanceCounterInstanceLifetime", AssemblyNames.System },
			{ "System.Diagnostics.PerformanceCounterPermissionAccess", AssemblyNames.System },
			{ "System.Diagnostics.PerformanceCounterType", AssemblyNames.System },
			{ "System.Diagnostics.ProcessPriorityClass", AssemblyNames.System },
			{ "System.Diagnostics.ProcessWindowStyle", AssemblyNames.System },
			{ "System.Diagnostics.SourceLevels", AssemblyNames.System },
			{ "System.Diagnostics.ThreadPriorityLevel", AssemblyNames.System },
			{ "System.Diagnostics.ThreadState", AssemblyNames.System },
			{ "System.Diagnostics.ThreadWaitReason", AssemblyNames.System },
			{ "System.Diagnostics.TraceEventType", AssemblyNames.System },
			{ "System.Diagnostics.TraceLevel", AssemblyNames.System },
			{ "System.Diagnostics.TraceOptions", AssemblyNames.System },
			{ "System.GenericUriParserOptions", AssemblyNames.System },
			{ "System.IO.Compression.CompressionLevel", AssemblyNames.System },
			{ "System.IO.Compression.CompressionMode", AssemblyNames.System },
			{ "System.IO.NotifyFilters", AssemblyNames.System },
			{ "System.IO.WatcherChangeTypes", AssemblyNames.System },
			{ "System.Net.AuthenticationSchemes", AssemblyNames.System },
			{ "System.Net.Cache.HttpCacheAgeControl", AssemblyNames.System },
			{ "System.Net.Cache.HttpRequestCacheLevel", AssemblyNames.System },
			{ "System.Net.Cache.RequestCacheLevel", AssemblyNames.System },
			{ "System.Net.Cookie", AssemblyNames.System },
			{ "System.Net.CookieCollection", AssemblyNames.System },
			{ "System.Net.CookieContainer", AssemblyNames.System },
			{ "System.Net.CookieVariant", AssemblyNames.System },
			{ "System.Net.DecompressionMethods", AssemblyNames.System },
			{ "System.Net.FtpStatusCode", AssemblyNames.System },
			{ "System.Net.HttpRequestHeader", AssemblyNames.System },
			{ "System.Net.HttpResponseHeader", AssemblyNames.System },
			{ "System.Net.HttpStatusCode", AssemblyNames.System },
			{ "System.Net.IAuthenticationModule", AssemblyNames.System },
			{ "System.Net.ICredentialPolicy", AssemblyNames.System },
			{ "System.Net.ICredentials", AssemblyNames.System },
			{ "System.Net.ICredentialsByHost", AssemblyNames.System },
			{ "System.Net.IWebProxy", AssemblyNames.System },
			{ "System.Net.IWebProxyScript", AssemblyNames.System },
			{ "System.Net.IWebRequestCreate", AssemblyNames.System },
			{ "System.Net.Mail.DeliveryNotificationOptions", AssemblyNames.System },
			{ "System.Net.Mail.MailPriority", AssemblyNames.System },
			{ "System.Net.Mail.SmtpAccess", AssemblyNames.System },
			{ "System.Net.Mail.SmtpDeliveryFormat", AssemblyNames.System },
			{ "System.Net.Mail.SmtpDeliveryMethod", AssemblyNames.System },
			{ "System.Net.Mail.SmtpStatusCode", AssemblyNames.System },
			{ "System.Net.Mime.TransferEncoding", AssemblyNames.System },
			{ "System.Net.NetworkAccess", AssemblyNames.System },
			{ "System.Net.NetworkInformation.DuplicateAddressDetectionState", AssemblyNames.System },
			{ "System.Net.NetworkInformation.IPStatus", AssemblyNames.System },
			{ "System.Net.NetworkInformation.NetBiosNodeType", AssemblyNames.System },
			{ "System.Net.NetworkInformation.NetworkInformationAccess", AssemblyNames.System },
			{ "System.Net.NetworkInformation.NetworkInterfaceComponent", AssemblyNames.System },
			{ "System.Net.NetworkInformation.NetworkInterfaceType", AssemblyNames.System },
			{ "System.Net.NetworkInformation.OperationalStatus", AssemblyNames.System },
			{ "System.Net.NetworkInformation.PrefixOrigin", AssemblyNames.System },
			{ "System.Net.NetworkInformation.ScopeLevel", AssemblyNames.System },
			{ "System.Net.NetworkInformation.SuffixOrigin", AssemblyNames.System },
			{ "System.Net.NetworkInformation.TcpState", AssemblyNames.System },
			{ "System.Net.PathList", AssemblyNames.System },
			{ "System.Net.Security.AuthenticationLevel", AssemblyNames.System },
			{ "System.Net.Security.EncryptionPolicy", AssemblyNames.System },
			{ "System.Net.Security.ProtectionLevel", AssemblyNames.System },
			{ "System.Net.Security.SslPolicyErrors", AssemblyNames.System },
			{ "System.Net.SecurityProtocolType", AssemblyNames.System },
			{ "System.Net.Sockets.AddressFamily", AssemblyNames.System },
			{ "System.Net.Sockets.IOControlCode", AssemblyNames.System },
			{ "System.Net.Sockets.IPProtectionLevel", AssemblyNames.System },
			{ "System.Net.Sockets.ProtocolFamily", AssemblyNames.System },
			{ "System.Net.Sockets.ProtocolType", AssemblyNames.System },
			{ "System.Net.Sockets.SelectMode", AssemblyNames.System },
			{ "System.Net.Sockets.SocketAsyncOperation", AssemblyNames.System },
			{ "System.Net.Sockets.SocketError", AssemblyNames.System },
			{ "System.Net.Sockets.SocketFlags", AssemblyNames.System },
			{ "System.Net.Sockets.SocketInformationOptions", AssemblyNames.System },
			{ "System.Net.Sockets.SocketOptionLevel", AssemblyNames.System },
			{ "System.Net.Sockets.SocketOptionName", AssemblyNames.System },
			{ "System.Net.Sockets.SocketShutdown", AssemblyNames.System },
			{ "System.Net.Sockets.SocketType", AssemblyNames.System },
			{ "System.Net.Sockets.TransmitFileOptions", AssemblyNames.System },
			{ "System.Net.TransportType", AssemblyNames.System },
			{ "System.Net.WebExceptionStatus", AssemblyNames.System },
			{ "System.Net.WebSockets.WebSocketCloseStatus", AssemblyNames.System },
			{ "System.Net.WebSockets.WebSocketError", AssemblyNames.System },
			{ "System.Net.WebSockets.WebSocketMessageType", AssemblyNames.System },
			{ "System.Net.WebSockets.WebSocketState", AssemblyNames.System },
			{ "System.Reflection.ICustomTypeProvider", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.ADVF", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.DATADIR", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.DVASPECT", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.IAdviseSink", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.IDataObject", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.IEnumFORMATETC", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.IEnumSTATDATA", AssemblyNames.System },
			{ "System.Runtime.InteropServices.ComTypes.TYMED", AssemblyNames.System },
			{ "System.Security.Authentication.CipherAlgorithmType", AssemblyNames.System },
			{ "System.Security.Authentication.ExchangeAlgorithmType", AssemblyNames.System },
			{ "System.Security.Authentication.ExtendedProtection.ChannelBindingKind", AssemblyNames.System },
			{ "System.Security.Authentication.ExtendedProtection.PolicyEnforcement", AssemblyNames.System },
			{ "System.Security.Authentication.ExtendedProtection.ProtectionScenario", AssemblyNames.System },
			{ "System.Security.Authentication.HashAlgorithmType", AssemblyNames.System },
			{ "System.Security.Authentication.SslProtocols", AssemblyNames.System },
			{ "System.Security.Cryptography.OidGroup", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.OpenFlags", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.StoreLocation", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.StoreName", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X500DistinguishedNameFlags", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509ChainStatusFlags", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509FindType", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509IncludeOption", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509KeyUsageFlags", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509NameType", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509RevocationFlag", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509RevocationMode", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509SubjectKeyIdentifierHashAlgorithm", AssemblyNames.System },
			{ "System.Security.Cryptography.X509Certificates.X509VerificationFlags", AssemblyNames.System },
			{ "System.Security.Permissions.StorePermissionFlags", AssemblyNames.System },
			{ "System.Security.Permissions.TypeDescriptorPermissionFlags", AssemblyNames.System },
			{ "System.Text.RegularExpressions.RegexOptions", AssemblyNames.System },
			{ "System.Uri", AssemblyNames.System },
			{ "System.UriComponents", AssemblyNames.System },
			{ "System.UriFormat", AssemblyNames.System },
			{ "System.UriHostNameType", AssemblyNames.System },
			{ "System.UriIdnScope", AssemblyNames.System },
			{ "System.UriKind", AssemblyNames.System },
			{ "System.UriPartial", AssemblyNames.System },
			{ "System.Web.AspNetHostingPermissionLevel", AssemblyNames.System },
			{ "System.Windows.Input.ICommand", AssemblyNames.System },

			// System Drawing types
			{ "System.Drawing.Bitmap", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Color", AssemblyNames.SystemDrawing },
			{ "System.Drawing.ContentAlignment", AssemblyNames.SystemDrawing },
			{ "System.Drawing.CopyPixelOperation", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.CombineMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.CompositingMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.CompositingQuality", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.CoordinateSpace", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.DashCap", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.DashStyle", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.FillMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.FlushIntention", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.HatchStyle", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.InterpolationMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.LinearGradientMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.LineCap", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.LineJoin", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.MatrixOrder", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.PathPointType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.PenAlignment", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.PenType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.PixelOffsetMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.QualityMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.SmoothingMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.WarpMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Drawing2D.WrapMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Font", AssemblyNames.SystemDrawing },
			{ "System.Drawing.FontStyle", AssemblyNames.SystemDrawing },
			{ "System.Drawing.GraphicsUnit", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Icon", AssemblyNames.SystemDrawing },
			{ "System.Drawing.IDeviceContext", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Image", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ColorAdjustType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ColorChannelFlag", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ColorMapType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ColorMatrixFlag", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ColorMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.EmfPlusRecordType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.EmfType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.EncoderParameterValueType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.EncoderValue", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ImageCodecFlags", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ImageFlags", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.ImageLockMode", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.Metafile", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.MetafileFrameUnit", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.MetafileType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.PaletteFlags", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Imaging.PixelFormat", AssemblyNames.SystemDrawing },
			{ "System.Drawing.KnownColor", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Point", AssemblyNames.SystemDrawing },
			{ "System.Drawing.PointF", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.Duplex", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PaperKind", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PaperSourceKind", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PrintAction", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PrinterResolutionKind", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PrinterUnit", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PrintingPermissionLevel", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Printing.PrintRange", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Rectangle", AssemblyNames.SystemDrawing },
			{ "System.Drawing.RectangleF", AssemblyNames.SystemDrawing },
			{ "System.Drawing.RotateFlipType", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Size", AssemblyNames.SystemDrawing },
			{ "System.Drawing.SizeF", AssemblyNames.SystemDrawing },
			{ "System.Drawing.StringAlignment", AssemblyNames.SystemDrawing },
			{ "System.Drawing.StringDigitSubstitute", AssemblyNames.SystemDrawing },
			{ "System.Drawing.StringFormatFlags", AssemblyNames.SystemDrawing },
			{ "System.Drawing.StringTrimming", AssemblyNames.SystemDrawing },
			{ "System.Drawing.StringUnit", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Text.GenericFontFamilies", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Text.HotkeyPrefix", AssemblyNames.SystemDrawing },
			{ "System.Drawing.Text.TextRenderingHint", AssemblyNames.SystemDrawing },

			// system.core types
			{ "System.Collections.Generic.HashSet`1", AssemblyNames.SystemCore },
		};

		/// <summary>
		/// Determines if a serialized object originates from an assembly that was delivered by Microsoft .NET and not has not been serialized into an incorrect location.
		/// </summary>
		public static bool OriginatesFromSystemAssemblyWithTypesAllowedToBePersisted(Type type)
		{
			// Arrays have no entry of their own in the table; an array is admitted exactly when
			// its element type is. Element types are unwrapped one rank at a time. For example,
			// int[][] recurses to int[] and then to int, whose full name System.Int32 is in the
			// table, giving true. A jagged array of a type that is absent gives false.
			if (type.IsArray)
			{
				// Recursion depth equals the nesting of array types, one level per pair of
				// brackets, and each chain ends in the lookup below for a non-array type. A
				// multi-dimensional array such as int[,] has a single element type, so it takes
				// one step.
				return OriginatesFromSystemAssemblyWithTypesAllowedToBePersisted(type.GetElementType());
			}

			// FullName uses '+' for nested types, which is why entries such as
			// System.Environment+SpecialFolder are written that way in the table. For a closed
			// generic such as List<string>, FullName also lists the type arguments with their
			// assembly names. No key in the table has that form, hence the branch below.
			string typeName = type.FullName;
			// Generic types are looked up by their definition. The type arguments are not examined
			// by this method, so List<T> gives the same answer for every T. A caller that needs
			// the arguments checked has to check them separately.
			if (type.IsGenericType)
			{
				// GetGenericTypeDefinition drops the arguments, so List<string> and List<int> both
				// become System.Collections.Generic.List`1. The backtick and digit give the count
				// of type parameters; Dictionary<K,V> becomes Dictionary`2. Nullable<int> becomes
				// System.Nullable`1, which the table also lists.
				typeName = type.GetGenericTypeDefinition().FullName; // otherwise types like List<T> are not found
			}
			// FullName is null for a generic type parameter and for some types built from one. The
			// null check turns those into false instead of letting ContainsKey throw
			// ArgumentNullException. Only the keys matter here; the assembly name each key maps to
			// is not read. The lookup uses the default string comparer, so case must match
			// exactly. Because the table's initializer fills it through Add, a duplicate key added
			// to it would make type initialization throw.
			return typeName != null && typeNameToFrameworkAssemblyMap.ContainsKey(typeName);
		}

		/// <summary>
		/// Gets the full name of the assembly that defines the type.
		/// </summary>
		public static string GetOriginatingAssemblyFullName(Type type)
		{
			// The assembly is read from the runtime Type, not from the table. The result is
			// whatever identity the loaded assembly reports, which need not equal the
			// AssemblyNames constants. The table is not consulted, so every type, framework or
			// not, gives an answer.
			return type.Assembly.FullName;
		}

		/// <summary>
		/// Gets the full name of the type.
		/// </summary>
		public static string GetOriginatingTypeFullName(Type type)
		{
			// Returns Type.FullName as it stands: nested types use '+', a closed generic includes
			// its type arguments with their assembly names in brackets, and a generic type
			// parameter yields null. Unlike the admission check above, generic types are not
			// reduced to their definitions here.
			return type.FullName;
		}

		/// <summary>
		/// Gets a <see cref="Type"/> for a replacement of the user stated <see cref="Type"/>.
		/// </summary>
		public static bool TryGetReplacementType(string fullTypeName, out Type replacementType)
		{
			// Scans the two entries of DeserializationReplacementTypes in turn, comparing each
			// key's full name with the given name. The keys' full names are
			// System.Globalization.CultureInfo and System.Drawing.Font, which differ. At most one
			// entry can match, so the dictionary's enumeration order does not change the result.
			foreach (var replacement in DeserializationReplacementTypes)
			{
				// Key.FullName carries no assembly name. For a match, the value it is compared
				// with needs to be the bare namespace-qualified name, such as System.Drawing.Font.
				if (replacement.Key.FullName.EqualsOrdinal(fullTypeName))
				{
					// System.Drawing.Font yields FontProxy, and System.Globalization.CultureInfo
					// yields CultureInfoProxy. When a formatter instantiates the proxy type, the
					// proxy hands back the real object through GetRealObject.
					replacementType = replacement.Value;
					// Returns at the first match; with distinct keys there can be no second one.
					return true;
				}
			}

			// The out parameter must be assigned on every path, so the no-match case sets it to
			// null. Callers should read replacementType only when the method returns true.
			replacementType = null;
			// False means the name is neither of the two replaced framework types, for example
			// System.String or any type of this library. This method leaves the type named in the
			// stream as it is.
			return false;
		}

		/// <summary>
		/// Determines if the type is an internal enum of the assembly System that was moved to System.Globalization.
		/// </summary>
		public static bool IsMovedInternalEnum(string fullTypeName)
		{
			// True for exactly one type name; every other name, including other types of
			// System.Globalization, gives false. The check holds no table of its own, so adding a
			// further moved type means extending this expression.
			return "System.Globalization.DateTimeFormatFlags".EqualsOrdinal(fullTypeName);
		}

		/// <summary>
		/// Gets a serialization proxy for an object.
		/// </summary>
		public static ISerializable GetSerializationProxy(object obj)
		{
			// The CultureInfo test comes first, so a culture always goes out as a
			// CultureInfoProxy, whatever interfaces the culture object itself implements. The
			// pattern also matches classes derived from CultureInfo; such an object is written as
			// a plain name, and its derived type is not recorded in the stream. A null obj fails
			// the test and falls through.
			if (obj is CultureInfo ci)
			{
				// The proxy copies only the culture name, and its GetObjectData writes the proxy
				// type plus that name. Fonts have no branch here: FontProxy is only ever built
				// from a stream and throws if asked to serialize.
				return new CultureInfoProxy(ci);
			}
			// Any other object is returned as its own ISerializable when it implements the
			// interface. For an object that does not, and for null, the as-cast yields null, so
			// callers receive null rather than an exception and need to handle that case
			// themselves.
			return obj as ISerializable;
		}
	}
}
