using System;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Xunit;

namespace Elteno.Dxp.Automation.Tests
{
	/// <summary>
	/// How a job file's task elements map to registered tasks when they are written with a
	/// namespace prefix.
	/// </summary>
	public class JobTaskElementMappingTests
	{
		private sealed class Services : IServiceProvider
		{
			private readonly TaskRegistry registry = new TaskRegistry();

			public Services()
			{
				registry.Register(new ApplyBookmark());
			}

			public object GetService(Type serviceType) => serviceType == typeof(TaskRegistry) ? registry : null;
		}

		[Fact]
		public void PrefixedTaskElementLoadsAsItsRegisteredTask()
		{
			var bookmark = Guid.NewGuid();
			string xml =
				"<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\" xmlns:t=\"urn:tibco:elteno.dxp.automation.tasks\"><as:Tasks>" +
				"<t:ApplyBookmark><t:BookmarkId>" + bookmark + "</t:BookmarkId></t:ApplyBookmark>" +
				"</as:Tasks></as:Job>";

			Job loaded = Job.DeserializeXml(xml, new Services());

			Assert.Equal(bookmark, Assert.IsType<ApplyBookmark>(Assert.Single(loaded.Tasks)).BookmarkId);
		}
	}
}
