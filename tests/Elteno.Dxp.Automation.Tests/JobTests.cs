/*
 * Round-trips automation jobs through Job.Serialize and Job.DeserializeXml. A private service
 * provider hands out a TaskRegistry with four task types. Both directions get the registry from
 * the same provider, so an element whose task is not registered loads as an UnknownTask. The tests
 * cover a normal save and load, unregistered and renamed elements, an empty transformation target
 * through the plain XmlSerializer, and blank job text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Xunit;

namespace Elteno.Dxp.Automation.Tests
{
	/// <summary>
	/// Job files as the job builder and the automation services read and write them: the tasks that
	/// the task add-in registers, through the job's XML (de)serialization.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Answers only for TaskRegistry and returns null for every other service type. The
		/// registry is filled once per provider and shared by the serialize and deserialize calls.
		/// </summary>
		private sealed class Services : IServiceProvider
		{
			private readonly TaskRegistry registry = new TaskRegistry();

			public Services()
			{
				registry.Register(new ApplyBookmark());
				registry.Register(new UpdateTextAreaContents());
				registry.Register(new ReplaceDataTable());
				registry.Register(new ExportDataToFile());
			}

			public object GetService(Type serviceType) => serviceType == typeof(TaskRegistry) ? registry : null;
		}

		/// <summary>
		/// Writes into a StringBuilder. The XmlWriter is disposed before ToString so that its
		/// buffered output reaches the builder.
		/// </summary>
		private static string Write(Job job, IServiceProvider services)
		{
			var text = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text))
			{
				Job.Serialize(job, writer, services);
			}
			return text.ToString();
		}

		[Fact]
		public void SavedJobLoadsBackWithItsTasksAndSettings()
		{
			var services = new Services();
			var bookmark = Guid.NewGuid();
			var textArea = Guid.NewGuid();
			var job = new Job();
			job.Tasks.Add(new ApplyBookmark(bookmark));
			job.Tasks.Add(new UpdateTextAreaContents(textArea, "Quarterly <b>report</b>"));
			// FilePath keeps its {jobid} placeholder as literal text. The check after loading
			// shows that serialization does not expand it.
			job.Tasks.Add(new ExportDataToFile { ExportTableVisualization = false, DataTableName = "Sales", FilePath = @"C:\out\{jobid}.csv", ExportFormatName = "csv" });

			// Loading reads the text that Write produced, so one registry serves both directions.
			Job loaded = Job.DeserializeXml(Write(job, services), services);

			Assert.Equal(3, loaded.Tasks.Count);
			Assert.Equal(bookmark, Assert.IsType<ApplyBookmark>(loaded.Tasks[0]).BookmarkId);
			var update = Assert.IsType<UpdateTextAreaContents>(loaded.Tasks[1]);
			Assert.Equal(textArea, update.TextAreaId);
			Assert.Equal("Quarterly <b>report</b>", update.NewContent);
			var export = Assert.IsType<ExportDataToFile>(loaded.Tasks[2]);
			Assert.False(export.ExportTableVisualization);
			Assert.Equal(@"C:\out\{jobid}.csv", export.FilePath);
			Assert.Equal("Sales", export.DataTableName);
		}

		[Fact]
		public void TasksUnknownHereSurviveAndOldNamesMapToTheirTask()
		{
			var services = new Services();
			// The first element is in a namespace that no registered task uses. The second element
			// does not carry a registered task's current name, yet it loads as ReplaceDataTable.
			const string xml =
				"<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\"><as:Tasks>" +
				"<Other xmlns=\"urn:example:tasks\" flag=\"1\"><Title>Old</Title><Setting>42</Setting></Other>" +
				"<ReplaceDataTableWithInformationLink xmlns=\"urn:tibco:elteno.dxp.automation.tasks\"><Title>Renamed</Title></ReplaceDataTableWithInformationLink>" +
				"</as:Tasks></as:Job>";

			Job loaded = Job.DeserializeXml(xml, services);

			var unknown = Assert.IsType<UnknownTask>(loaded.Tasks[0]);
			Assert.Equal("Other", unknown.OriginalElementName);
			Assert.Equal("urn:example:tasks", unknown.OriginalNamespace);
			// The old element name loads into the current task, which takes its own title.
			var replace = Assert.IsType<ReplaceDataTable>(loaded.Tasks[1]);
			// So the Renamed title in the XML is dropped: the loaded title equals that of a
			// freshly built ReplaceDataTable.
			Assert.Equal(new ReplaceDataTable().Title, replace.Title);

			// Written out again, the unknown task keeps its original element and content.
			string written = Write(loaded, services);
			var doc = new XmlDocument();
			doc.LoadXml(written);
			// Single also shows that the unknown element is written exactly once and stays in its
			// own namespace.
			XmlElement other = doc.GetElementsByTagName("Other", "urn:example:tasks").OfType<XmlElement>().Single();
			Assert.Equal("1", other.GetAttribute("flag"));
			Assert.Contains("42", other.InnerXml);
		}

		[Fact]
		public void TransformationTargetWithoutValuesReadsBackFromItsXml()
		{
			// A target with neither value is written as an empty element.
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(DataSourceTransformationTarget));
			var xml = new StringWriter();
			serializer.Serialize(xml, new DataSourceTransformationTarget());

			var read = (DataSourceTransformationTarget)serializer.Deserialize(new StringReader(xml.ToString()));

			// Both come back null, not as empty strings.
			Assert.Null(read.ConnectionString);
			Assert.Null(read.Password);
		}

		[Fact]
		public void EmptyJobFileIsRejected()
		{
			// ThrowsAny accepts any exception type. The test fixes only that whitespace-only text
			// yields no job.
			Assert.ThrowsAny<Exception>(() => Job.DeserializeXml("   ", new Services()));
		}
	}
}
