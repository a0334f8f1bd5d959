using System.Xml.Serialization;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks
{
	/// <summary>
	/// Common base class for all Automation Services tasks.
	/// </summary>
	[EltenoInternal]
	public abstract class TaskBase : Task
	{
		/// <summary>
		/// Namespace used for the XML serialization of tasks.
		/// </summary>
		internal const string DefaultNamespace = "urn:tibco:elteno.dxp.automation.tasks";

		protected TaskBase(string title, string description, bool deprecated = false)
			: base(title, description)
		{
			// Deprecated is excluded from XML serialization, so it is set only through the
			// constructor.
			Deprecated = deprecated;
		}

		/// <summary>
		/// Whether or not the task is deprecated.
		/// </summary>
		[XmlIgnore]
		internal bool Deprecated { get; }

		/// <summary>
		/// All tasks that does not work in a Unix environment AND its name
		/// </summary>
		internal static string[] RemovedTasksLinux { get; } = new[] {
			nameof(ExportPdf),
		};
	}
}
