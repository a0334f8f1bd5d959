using System;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Data.LibraryXmlSerialization
{
	/// <summary>
	/// LibraryXmlDeserializer class that contains base logic for deserializing
	/// XML objects with limited namespace overhead.
	/// </summary>
	internal sealed class LibraryXmlDeserializer
	{
		private readonly LibraryXmlDeserializationNode root;

		private readonly int majorFormatVersion;

		private readonly int minorFormatVersion;

		/// <summary>
		/// Initializes a new instance of the LibraryXmlDeserializer class.
		/// </summary>
		/// <param name="stream">stream to read the XML from.</param>
		/// <exception cref="StdfException">If the XML retrived from the
		/// stream could not be deserialized.</exception>
		private LibraryXmlDeserializer(Stream stream)
		{
			// Starts null so the navigator step after the catch is only reached when the document
			// was built; any XmlException becomes a serialization exception.
			XPathDocument xPathDocument = null;
			try
			{
				xPathDocument = SafeXmlHelper.GetXPathDocument(stream);
			}
			catch (System.Xml.XmlException e)
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException(e, "Failed to create xml document from stream");
			}

			var navigator = xPathDocument.CreateNavigator();
			// The first element must be the format header; any other root element is rejected
			// here.
			if (!navigator.MoveToChild("XmlFormat", string.Empty))
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("Failed to find expected format header.");
			}

			// The clone reads the version values without moving this navigator, which still has to
			// walk past them.
			var formatHeader = new LibraryXmlDeserializationNode(navigator.Clone(), false);
			majorFormatVersion = formatHeader.DeserializeInteger("MajorFormatVersion");
			minorFormatVersion = formatHeader.DeserializeInteger("MinorFormatVersion");

			// Steps over the two version elements in document order: major first, then minor, then
			// the content element that becomes the root.
			if (!navigator.MoveToFirstChild())
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("Failed to find expected format major version.");
			}

			if (!navigator.MoveToNext())
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("Failed to find expected format minor version.");
			}

			if (!navigator.MoveToNext())
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("Failed to find expected format content.");
			}

			// Only the third child of the header is read; elements after it are ignored.
			root = new LibraryXmlDeserializationNode(navigator, true);
		}

		/// <summary>
		/// Deserializes xml using the underlying deserialization logic.
		/// </summary>
		/// <typeparam name="T">Deserializable type to deserialize our object into.</typeparam>
		/// <param name="stream">stream to read the XML from.</param>
		/// <exception cref="StdfException">If the XML retrived from the
		/// stream could not be deserialized.</exception>
		/// <returns>The deserialized type.</returns>
		public static T Deserialize<T>(Stream stream) where T : ILibraryXmlSerializable
		{
			var deserializer = new LibraryXmlDeserializer(stream);
			return Deserialize<T>(deserializer.Root);
		}

		public int MajorFormatVersion
		{
			get { return majorFormatVersion; }
		}

		public int MinorFormatVersion
		{
			get { return minorFormatVersion; }
		}

		public LibraryXmlDeserializationNode Root
		{
			get { return root; }
		}

		/// <summary>
		/// Helper method for getting a specific <see cref="DataType"/> based on its name.
		/// </summary>
		/// <param name="name">Name of the datatype.</param>
		/// <returns>The corresponding <see cref="DataType"/>.</returns>
		/// <exception cref="LibraryXmlSerializationException">Thrown if
		/// <paramref name="name"/> is not a recognized DataType name.</exception>
		public static DataType GetDataType(string name)
		{
			DataType result;
			if (!DataType.TryGetFromName(name, out result))
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("{0} is not a recognized datatype name", name);
			}

			return result;
		}

		[DoNotUseOutsideAssembly]
		internal static T Deserialize<T>(LibraryXmlDeserializationNode node) where T : ILibraryXmlSerializable
		{
			// DeclaredOnly with NonPublic lets a type keep its deserialization constructor
			// private, and base-class constructors are never picked up.
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;

			ConstructorInfo info = typeof(T).GetConstructor(
				flags, null, new Type[] { typeof(LibraryXmlDeserializationNode) }, null);
			// Every serializable type must declare a constructor taking exactly one
			// LibraryXmlDeserializationNode.
			if (info == null)
			{
				throw ExceptionHelper.InvalidOperation("{0} does not have a deserialization constructor taking a single LibraryXmlDeserializationNode", typeof(T).FullName);
			}

			T result = default(T);
			try
			{
				result = (T)info.Invoke(new object[] { node });
			}
			catch (TargetInvocationException e)
			{
				// Unwraps reflection's wrapper so callers see the exception the constructor threw,
				// though its original stack trace is lost.
				throw e.InnerException;
			}

			return result;
		}
	}
}
