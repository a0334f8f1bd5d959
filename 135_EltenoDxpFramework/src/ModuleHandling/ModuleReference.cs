/*
 * Describes a referenced module by series id, name, version and an optional path hint, and
 * converts it to and from XML. Write emits a module element with four child elements, and the
 * XmlElement constructor reads those children back by local name.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	[DebuggerDisplay("ModuleRef {name} {version}, path: {pathHint}")]
	internal class ModuleReference
	{
		private readonly Guid seriesId;
		private readonly string name;
		private readonly Version version;
		private readonly string pathHint;

		/// <summary>
		/// Reads child elements in any order and ignores unknown ones and non-element nodes. A
		/// missing child leaves its field at the default (Guid.Empty or null), and a repeated child
		/// keeps the last value. Malformed text makes XmlConvert.ToGuid or the Version constructor
		/// throw.
		/// </summary>
		public ModuleReference( XmlElement xmlElement )
		{
			foreach ( XmlNode child in xmlElement.ChildNodes )
			{
				XmlElement childElement = child as XmlElement;

				if ( childElement != null )
				{
					switch ( childElement.LocalName )
					{
						case "seriesId":
							this.seriesId = XmlConvert.ToGuid( childElement.InnerText );
							break;

						case "name":
							this.name = childElement.InnerText;
							break;

						case "version":
							this.version = new Version( childElement.InnerText );
							break;

						case "pathHint":
							this.pathHint = childElement.InnerText;
							break;
					}
				}
			}
		}

		public ModuleReference( Guid seriesId, string name, Version version, string pathHint )
		{
			this.seriesId = seriesId;
			this.name = name;
			this.version = version;
			this.pathHint = pathHint;
		}

		/// <summary>
		/// Passes string.Empty rather than null, so Write emits an empty pathHint element, which
		/// the XML constructor reads back as an empty string.
		/// </summary>
		public ModuleReference(Guid seriesId, string name, Version version )
			: this(seriesId, name, version, string.Empty)
		{
		}

		public Guid SeriesId
		{
			get { return this.seriesId; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public Version Version
		{
			get { return this.version; }
		}

		public string PathHint
		{
			get { return this.pathHint; }
		}

		/// <summary>
		/// Writes seriesId via Guid.ToString(), the hyphenated form that XmlConvert.ToGuid parses
		/// on the way back. A null version throws NullReferenceException here.
		/// </summary>
		public void Write( XmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( "module" );
			xmlWriter.WriteElementString( "seriesId", this.seriesId.ToString() );
			xmlWriter.WriteElementString( "name", this.name );
			xmlWriter.WriteElementString( "version", this.version.ToString() );
			xmlWriter.WriteElementString( "pathHint", this.pathHint );
			xmlWriter.WriteEndElement();
		}
	}
}
