using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Reads and writes the XML-serialized configuration classes (licence cache, add-in registry),
	/// validating what is read against the XML schema embedded as a manifest resource.
	/// </summary>
	internal static class XmlHelper
	{
		/// <summary>
		/// Validates the XML of <paramref name="stream"/> against the schema embedded in the
		/// assembly of <typeparamref name="T"/> under <paramref name="schemaAssemblyPath"/>, then
		/// deserializes it.
		/// </summary>
		/// <exception cref="FileNotFoundException">The schema resource does not exist.</exception>
		/// <exception cref="XmlSchemaException">The XML is not valid against the schema.</exception>
		internal static T ValidateAndDeserialize<T>(Stream stream, string schemaAssemblyPath)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
			{
				return ValidateAndDeserialize<T>(reader, schemaAssemblyPath);
			}
		}

		/// <summary>
		/// Validates the XML of <paramref name="textReader"/> against the schema embedded in the
		/// assembly of <typeparamref name="T"/> under <paramref name="schemaAssemblyPath"/>, then
		/// deserializes it.
		/// </summary>
		/// <exception cref="FileNotFoundException">The schema resource does not exist.</exception>
		/// <exception cref="XmlSchemaException">The XML is not valid against the schema.</exception>
		internal static T ValidateAndDeserialize<T>(TextReader textReader, string schemaAssemblyPath)
		{
			Robustness.ValidateArgumentNotNull("textReader", textReader);
			var settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Ignore,
				XmlResolver = null,
				ValidationType = ValidationType.Schema
			};
			settings.Schemas.Add(ReadXmlSchema(typeof(T).Assembly, schemaAssemblyPath));
			settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
			// Any validation error or warning ends the read.
			settings.ValidationEventHandler += (sender, e) => throw e.Exception;

			using (var reader = XmlReader.Create(textReader, settings))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Deserializes the XML of <paramref name="textReader"/> as <typeparamref name="T"/> with
		/// the given reader settings and no schema validation, for XML from outside sources that
		/// has no embedded schema.
		/// </summary>
		internal static T DeserializeWithoutValidation<T>(TextReader textReader, XmlReaderSettings settings)
		{
			Robustness.ValidateArgumentNotNull("textReader", textReader);
			using (var reader = XmlReader.Create(textReader, settings))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads the XML schema embedded under <paramref name="schemaAssemblyPath"/> in the
		/// calling assembly.
		/// </summary>
		/// <exception cref="FileNotFoundException">The schema resource does not exist.</exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static XmlSchema ReadXmlSchemaFromManifestResource(string schemaAssemblyPath)
		{
			return ReadXmlSchema(Assembly.GetCallingAssembly(), schemaAssemblyPath);
		}

		/// <summary>
		/// Serializes <paramref name="value"/> as indented UTF-8 XML into the file
		/// <paramref name="fileName"/>, replacing it.
		/// </summary>
		internal static void Serialize(string fileName, object value)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);
			using (var stream = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				Serialize(stream, value);
			}
		}

		/// <summary>
		/// Serializes <paramref name="value"/> as indented UTF-8 XML into <paramref name="stream"/>,
		/// which is left open.
		/// </summary>
		internal static void Serialize(Stream stream, object value)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("value", value);
			var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
			using (var writer = XmlWriter.Create(stream, settings))
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			}
		}

		/// <summary>
		/// Serializes <paramref name="value"/> as indented XML into <paramref name="textWriter"/>,
		/// which is left open.
		/// </summary>
		internal static void Serialize(TextWriter textWriter, object value)
		{
			Robustness.ValidateArgumentNotNull("textWriter", textWriter);
			Robustness.ValidateArgumentNotNull("value", value);
			var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
			using (var writer = XmlWriter.Create(textWriter, settings))
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			}
		}

		private static XmlSchema ReadXmlSchema(Assembly assembly, string schemaAssemblyPath)
		{
			Robustness.ValidateArgumentNotNull("schemaAssemblyPath", schemaAssemblyPath);
			using (Stream schemaStream = assembly.GetManifestResourceStream(schemaAssemblyPath))
			{
				if (schemaStream == null)
				{
					throw new FileNotFoundException(Localization.Format("The XML schema resource '{0}' does not exist in '{1}'.", schemaAssemblyPath, assembly.GetName().Name), schemaAssemblyPath);
				}
				return SafeXmlHelper.LoadSchema(schemaStream, (sender, e) => throw e.Exception);
			}
		}

		/// <summary>
		/// The text encoding that a response's Content-Type header names in its charset; UTF-8, the
		/// encoding XML defaults to, where it names none or an unknown one.
		/// </summary>
		public static Encoding ParseContentEncoding(string contentType)
		{
			if (!string.IsNullOrEmpty(contentType))
			{
				try
				{
					string charset = new System.Net.Mime.ContentType(contentType).CharSet;
					if (!string.IsNullOrEmpty(charset))
					{
						return Encoding.GetEncoding(charset);
					}
				}
				catch (FormatException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
			return Encoding.UTF8;
		}
	
		/// <summary>
		/// The value of the attribute <paramref name="name"/> of <paramref name="element"/>, or
		/// <paramref name="defaultValue"/> when the element has no such attribute.
		/// </summary>
		internal static string GetOptionalAttribute(XmlElement element, string name, string defaultValue)
		{
			Robustness.ValidateArgumentNotNull("element", element);
			return element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
		}

		/// <summary>
		/// The boolean value of the attribute <paramref name="name"/> of <paramref name="element"/>
		/// ("true"/"false" or "1"/"0" as XML writes them), or <paramref name="defaultValue"/> when
		/// the element has no such attribute.
		/// </summary>
		internal static bool GetOptionalAttribute(XmlElement element, string name, bool defaultValue)
		{
			Robustness.ValidateArgumentNotNull("element", element);
			return element.HasAttribute(name) ? XmlConvert.ToBoolean(element.GetAttribute(name)) : defaultValue;
		}
	}
}
