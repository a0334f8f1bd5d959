using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// This task type represents a task that is unknown to the currently executing automation framework.
	/// </summary>
	[XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation")]
	[ApiVersion("1.0")]
	public sealed class UnknownTask : Task
	{
		/// <summary>
		/// Identifies the unrecognized task in the execute error and the editor label. These fields
		/// are null unless set after creation.
		/// </summary>
		private string originalElementName;
		private string originalNamespace;
		private XmlElement[] unknownTaskElements;
		private XmlAttribute[] unknownTaskAttributes;
		
		/// <summary>
		/// Creates a new instance of the <see cref="UnknownTask"/> class.
		/// </summary>
		[ApiVersion("1.0")]
		public UnknownTask()
			: base("Unknown Task", "An unknown task")
		{ }

		/// <summary>
		/// The local name of the xml element which was parsed into this task object.
		/// </summary>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		public string OriginalElementName
		{
			[ApiVersion("1.0")]
			get { return originalElementName; }
			[ApiVersion("1.0")]
			set { originalElementName = value; }
		}

		/// <summary>
		/// The namespace of the element which was parsed into this task object.
		/// </summary>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		public string OriginalNamespace
		{
			[ApiVersion("1.0")]
			get { return originalNamespace; }
			[ApiVersion("1.0")]
			set { originalNamespace = value; }
		}

		/// <summary>
		/// Pass-through of unknown elements in the specification. (non-versioned API)
		/// </summary>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		[XmlAnyElement]
		public XmlElement[] UnknownTaskElements
		{
			// XmlAnyElement collects child elements that match no member when reading and writes
			// them back when saving, so an unknown task keeps its content through a load and save.
			[ApiVersion("1.0")]
			get { return unknownTaskElements; }
			[ApiVersion("1.0")]
			set { unknownTaskElements = value; }
		}

		/// <summary>
		/// Pass-through of unknown attributes in the specification. (non-versioned API)
		/// </summary>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		[XmlAnyAttribute]
		public XmlAttribute[] UnknownTaskAttributes
		{
			// Same for attributes: unmatched ones are kept and written back when saving.
			[ApiVersion("1.0")]
			get { return unknownTaskAttributes; }
			[ApiVersion("1.0")]
			set { unknownTaskAttributes = value; }
		}

		/// <summary>
		/// Clones a task.
		/// </summary>
		/// <param name="memberWiseClone">The member that should be populated with the cloned fields.</param>
		protected override void CloneFieldsToCore(Task memberWiseClone)
		{
			// Cloning always throws, so anything that copies tasks fails on an unknown one.
			throw new System.NotSupportedException("You cannot clone an UnknownTask instance");
		}
		
		/// <summary>
		/// Execute the specified script.
		/// </summary>
		/// <param name="context">The context for the execution providing access to platform services, etc.</param>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			// Always throws, so a job holding this task fails with the title, element name and
			// namespace in the message.
			throw new System.NotImplementedException(
				string.Format(CultureInfo.InvariantCulture,
					"An unknown Automation Services task '{0}' ({1}, {2}) could not be executed", Title, OriginalElementName, OriginalNamespace));
		}
	}
}
