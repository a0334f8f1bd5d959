using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	/// <summary>
	/// The client as StartMain builds it, started once in a child process (<see cref="ClientChild"/>),
	/// signed in to the server stand-in (whose licence answer grants nothing): each test reads the
	/// line of its job, which the child ran on the running client's application behind the licence
	/// checks, and the files the job wrote.
	/// </summary>
	public partial class ClientJobsTests : IClassFixture<ClientJobsTests.ClientRun>
	{
		/// <summary>The five sales rows the jobs run on, as a comma separated file.</summary>
		private const string Sales = "Category,Region,Sales\r\nA,East,10\r\nB,West,20\r\nA,West,30\r\nC,East,40\r\nB,East,50\r\n";

		private readonly ClientRun run;

		public ClientJobsTests(ClientRun run)
		{
			this.run = run;
		}

		/// <summary>Starts the client once for all the tests and keeps its output and files.</summary>
		public sealed class ClientRun : IDisposable
		{
			public readonly string Folder = Path.Combine(Path.GetTempPath(), "ClientJobs-" + Path.GetRandomFileName());
			public readonly string Output;
			/// <summary>Whether the child had to be ended here, not ending by itself after "closed".</summary>
			public readonly bool Killed;

			public ClientRun()
			{
				Directory.CreateDirectory(Folder);
				string csv = Path.Combine(Folder, "sales.csv");
				File.WriteAllText(csv, Sales);
				WriteWorkbook(Path.Combine(Folder, "sales.xlsx"));
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				using (var server = new StandInServer(port, "analyst", "s3cret"))
				{
					string exe = typeof(ClientChild).Assembly.Location;
					string bin = Path.GetDirectoryName(exe);
					// The client's web server serves its pages from WebView beside the program.
					Directory.CreateDirectory(Path.Combine(bin, "WebView"));
					var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + csv + "\" \"" + Folder + "\" -server " + server.Address + " -username analyst -password s3cret")
					{
						UseShellExecute = false,
						RedirectStandardOutput = true,
						WorkingDirectory = bin
					};
					start.EnvironmentVariables["MONO_IOMAP"] = "all";
					using (Process child = Process.Start(start))
					{
						var output = new StringBuilder();
						var closed = new System.Threading.ManualResetEvent(false);
						child.OutputDataReceived += (sender, e) =>
						{
							lock (output) output.AppendLine(e.Data);
							if (e.Data == null || e.Data == "closed")
								closed.Set();
						};
						child.BeginOutputReadLine();
						// Once the main window is closed the start has ended; a process that then
						// does not end by itself is ended here.
						closed.WaitOne(240000);
						if (!child.WaitForExit(10000))
						{
							Killed = true;
							child.Kill();
						}
						child.WaitForExit();
						lock (output) Output = output.ToString();
					}
				}
			}

			/// <summary>
			/// The sales rows as an .xlsx workbook whose rows and cells leave out their references
			/// (r), which the format allows: each follows the one before it.
			/// </summary>
			private static void WriteWorkbook(string file)
			{
				const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
				const string Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
				const string Related = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
				string rows = string.Concat(Sales.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select((line, i) => "<row>" + string.Concat(line.Split(',').Select(value =>
					i > 0 && char.IsDigit(value[0]) ? "<c><v>" + value + "</v></c>" : "<c t=\"inlineStr\"><is><t>" + value + "</t></is></c>")) + "</row>"));
				var parts = new[]
				{
					Tuple.Create("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
						"<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
					Tuple.Create("_rels/.rels", "<Relationships xmlns=\"" + Relationships + "\"><Relationship Id=\"r1\" Type=\"" + Related + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
					Tuple.Create("xl/workbook.xml", "<workbook xmlns=\"" + Main + "\" xmlns:r=\"" + Related + "\"><sheets><sheet name=\"Sales\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>"),
					Tuple.Create("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + Relationships + "\"><Relationship Id=\"r1\" Type=\"" + Related + "/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
					Tuple.Create("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + Main + "\"><sheetData>" + rows + "</sheetData></worksheet>"),
				};
				using (var archive = new System.IO.Compression.ZipArchive(File.Create(file), System.IO.Compression.ZipArchiveMode.Create))
				{
					foreach (var part in parts)
					{
						using (var writer = new StreamWriter(archive.CreateEntry(part.Item1).Open()))
							writer.Write(part.Item2);
					}
				}
			}

			/// <summary>The result the child printed for <paramref name="job"/>.</summary>
			public string Result(string job)
			{
				string line = Output.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(job + ": ", StringComparison.Ordinal));
				Assert.True(line != null, "no " + job + " in: " + string.Join(" | ", Output.Split('\n').Where(l => !l.Contains(" DEBUG ")).Take(40)));
				return line.Substring(job.Length + 2);
			}

			public void Dispose()
			{
				Directory.Delete(Folder, true);
			}
		}

		[Fact]
		public void OpeningACsvFile_GivesItsTable()
		{
			Assert.Equal("5 rows, columns Category,Region,Sales", run.Result("open"));
		}

		[Fact]
		public void OpeningAnXlsxFileWhoseCellsLeaveOutTheirReferences_GivesItsTable()
		{
			Assert.Equal("5 rows, columns Category,Region,Sales, Sales 10,20,30,40,50", run.Result("open xlsx"));
		}

		[Fact]
		public void BarChart_SumsEachCategory()
		{
			Assert.Equal("A,B,C = 40,70,40", run.Result("bar chart"));
		}

		[Fact]
		public void RangeFilter_KeepsTheRowsInItsRange()
		{
			Assert.Equal("rows 1,2,3", run.Result("filter"));
		}

		[Fact]
		public void Marking_HoldsTheMarkedRows()
		{
			Assert.Equal("rows 1,3", run.Result("mark"));
		}

		[Fact]
		public void CalculatedColumn_HoldsItsValues_AndAMalformedExpressionGivesTheExpressionError()
		{
			Assert.Equal("20,40,60,80,100", run.Result("calculated column"));
			Assert.StartsWith("error: ExpressionTypeException: The expression is not valid", run.Result("malformed column"));
		}

		[Fact]
		public void SavedAnalysis_OpensAgainWithItsPageColumnAndRows()
		{
			Assert.Equal("1 page, Sum([Sales]), 5 rows, Doubled 20,40,60,80,100", run.Result("save and open"));
		}

		[Fact]
		public void PdfExport_WritesAPdfPage()
		{
			Assert.EndsWith(" bytes", run.Result("export pdf"));
			byte[] pdf = File.ReadAllBytes(Path.Combine(run.Folder, "sales.pdf"));
			string text = Encoding.ASCII.GetString(pdf);
			Assert.StartsWith("%PDF-", text);
			Assert.Contains("/Type /Page", text);
		}

		[Fact]
		public void TextExport_WritesTheTablesRows()
		{
			Assert.Equal("Category\tRegion\tSales\tDoubled|A\tEast\t10\t20|B\tWest\t20\t40|A\tWest\t30\t60|C\tEast\t40\t80|B\tEast\t50\t100", run.Result("export text"));
		}
	}
}
