/*
 * Identifies a managed script by its script definition name, so a bookmark can store the name and
 * later find the script in a document.
 */
using System;
using System.Xml;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class ScriptDefinitonContextItem : AnalyticContextItem<ManagedScriptDefinition>
	{
		private readonly String name;

		public ScriptDefinitonContextItem(ManagedScriptDefinition scriptDefinition)
		{
			this.name = scriptDefinition.ScriptDefinition.Name;
		}

		public ScriptDefinitonContextItem(XmlElement xmlElement)
		{
			// The name is decoded here and encoded in WriteToXml, so the two must stay paired.
			this.name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));
		}

		/// <summary>
		/// Returns the first managed script whose definition name equals the stored name exactly.
		/// It returns null when none matches, for example after a rename.
		/// </summary>
		public override ManagedScriptDefinition GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			foreach (var env in document.ScriptManager.GetManagedScripts())
			{
				if (env.ScriptDefinition.Name == this.name)
				{
					return env;
				}
			}
			return null;
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ScriptDefinition");
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(this.name));
			writer.WriteEndElement();
		}

		
		/// <summary>
		/// Only the name feeds the hash, so two items with the same name hash the same.
		/// </summary>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(this.name);
		}
	}
}
