using System;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Xunit;

namespace Elteno.Dxp.Automation.Tests
{
	/// <summary>
	/// How a job file's task elements, under their current or an old name, map to registered tasks
	/// when they are written with a namespace prefix.
	/// </summary>
	public class JobTaskElementMappingTests
	{
		private sealed class Services : IServiceProvider
		{
			private readonly TaskRegistry registry = new TaskRegistry();

			public Services()
			{
				registry.Register(new ApplyBookmark());
				registry.Register(new ReplaceDataTable());
			}

			public object GetService(Type serviceType) => serviceType == typeof(TaskRegistry) ? registry : null;
		}

		[Fact]
		public void PrefixedTaskElementsLoadAsTheirRegisteredTasks()
		{
			var bookmark = Guid.NewGuid();
			string xml =
				"<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\" xmlns:t=\"urn:tibco:elteno.dxp.automation.tasks\"><as:Tasks>" +
				"<t:ApplyBookmark><t:BookmarkId>" + bookmark + "</t:BookmarkId></t:ApplyBookmark>" +
				"<t:ReplaceDataTableWithInformationLink><t:Title>Renamed</t:Title></t:ReplaceDataTableWithInformationLink>" +
				"</as:Tasks></as:Job>";

			Job loaded = Job.DeserializeXml(xml, new Services());

			Assert.Equal(2, loaded.Tasks.Count);
			Assert.Equal(bookmark, Assert.IsType<ApplyBookmark>(loaded.Tasks[0]).BookmarkId);
			// The old element name loads into the current task.
			Assert.IsType<ReplaceDataTable>(loaded.Tasks[1]);
		}
	}
}
