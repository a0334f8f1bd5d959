/*
 * Base for writers that emit an MdolapMetadata to an XmlWriter. Subclasses supply the format
 * version text and the content serialization, and share the writer and logger given at
 * construction.
 */
#region Imports

using log4net;
using System.Xml;

#endregion

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	internal abstract class MdolapMetadataSerializer
	{
		public const string InternalVersionNumberAttributeName = "FormatVersion";

		protected MdolapMetadataSerializer(XmlWriter writer, ILog logger)
		{
			Writer = writer;
			Logger = logger;
		}

		protected XmlWriter Writer { get; private set; }
		protected ILog Logger { get; private set; }

		protected abstract string InternalVersionNumber { get; }

		public abstract void SerializeMetadataContents(MdolapMetadata metadata);

		/// <summary>
		/// Writes the FormatVersion attribute only when the version is non-empty. The writer must
		/// be inside an element start tag, because XmlWriter.WriteAttributeString throws there
		/// otherwise.
		/// </summary>
		public virtual void WriteInternalVersionNumber() {

			string version = InternalVersionNumber;
			if (!string.IsNullOrEmpty(version))
				Writer.WriteAttributeString(InternalVersionNumberAttributeName, version);
		}
	}
}
