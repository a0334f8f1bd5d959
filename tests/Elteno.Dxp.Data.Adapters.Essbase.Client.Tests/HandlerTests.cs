/*
 * Tests the out-of-process client. Its handlers turn native query results and request errors into
 * Response objects. The executable reads binary requests on standard input and writes binary
 * responses on standard output. Put and Pointers build native structures in unmanaged memory and
 * record every allocation in one list, which the test frees in a finally block. Sent writes a
 * response to a memory stream and rewinds it, so the test reads back exactly the bytes the adapter
 * would receive. The last tests start the real executable, through mono when that runtime is
 * detected, and talk to it over redirected streams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;
using Xunit;
using NativeCell = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxCell;
using NativeDimension = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxDimension;
using NativeMember = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxMember;
using NativeMemberProperty = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxMemberProperty;
using NativeQueryResult = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxQueryResult;
using NativeAxis = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxAxis;
using NativeTuple = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.MdxTuple;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Tests
{
	/// <summary>
	/// The Essbase client's command handlers and the responses they write for the adapter.
	/// </summary>
	public class HandlerTests
	{
		/// <summary>
		/// Every unmanaged block handed out by Put and Pointers, freed together once the native
		/// graph is no longer read.
		/// </summary>
		private readonly List<IntPtr> allocated = new List<IntPtr>();

		/// <summary>
		/// Copies a struct into a fresh block sized by Marshal.SizeOf. fDeleteOld is false because
		/// the new block holds nothing to release.
		/// </summary>
		private IntPtr Put<T>(T value)
		{
			IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
			allocated.Add(pointer);
			Marshal.StructureToPtr(value, pointer, false);
			return pointer;
		}

		/// <summary>
		/// A native array with one pointer-sized slot per element, which is how the member, tuple,
		/// dimension and cell lists are referenced here.
		/// </summary>
		private IntPtr Pointers(params IntPtr[] pointers)
		{
			IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * pointers.Length);
			allocated.Add(array);
			for (int i = 0; i < pointers.Length; i++)
			{
				Marshal.WriteIntPtr(array, i * IntPtr.Size, pointers[i]);
			}
			return array;
		}

		/// <summary>
		/// Flush before rewinding so that everything the writer produced is in the stream before
		/// reading starts.
		/// </summary>
		private static BinaryReader Sent(Response response)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			response.Write(writer);
			writer.Flush();
			stream.Position = 0;
			return new BinaryReader(stream);
		}

		[Fact]
		public void QueryResultReachesTheAdapterWithMembersLinkedByAddress()
		{
			// Year is Qtr1's parent and also sits in the member list and the second tuple, so the
			// same address is reached along several paths.
			IntPtr year = Put(new NativeMember { Name = "Year", QualifiedName = "[Year]", GenerationNumber = 1, SolveOrder = 3 });
			IntPtr level = Put(new NativeMemberProperty { Name = "LEVEL_NUMBER", Type = NativeMemberProperty.UnsignedLongType, DoubleValue = 1 });
			// An alias of a single space is expected to arrive as null on the reading side.
			IntPtr qtr1 = Put(new NativeMember { Name = "Qtr1", QualifiedName = "[Year].[Qtr1]", AliasName = " ", GenerationNumber = 2, Parent = year, PropertiesCount = 1, Properties = Pointers(level) });
			IntPtr tuple1 = Put(new NativeTuple { Members = Pointers(qtr1) });
			IntPtr tuple2 = Put(new NativeTuple { Members = Pointers(year) });
			IntPtr dimension = Put(new NativeDimension { Name = "Year", UniqueName = "[Year]" });
			IntPtr axis = Put(new NativeAxis { DimensionsCount = 1, Dimensions = Pointers(dimension), TuplesCount = 2, Tuples = Pointers(tuple1, tuple2) });
			IntPtr result = Put(new NativeQueryResult
			{
				MembersCount = 2, Members = Pointers(year, qtr1),
				AxesCount = 1, Axes = Pointers(axis),
				CellsCount = 2, CellSet = Pointers(Put(new NativeCell { DoubleValue = 12.5 }), Put(new NativeCell { IsMissing = true })),
			});
			try
			{
				// Only the private writer is called below, not Run, so the empty handle mapping is
				// never consulted.
				var handler = new ExecuteMdxQueryHandler(new ExecuteMdxQueryRequest(7, 0), new HandleMappings<MdxQueryHandle>());
				// Reflection reaches the private method, so the native result can be written
				// without running a real query.
				var writeQueryResult = typeof(ExecuteMdxQueryHandler).GetMethod("WriteQueryResult", BindingFlags.NonPublic | BindingFlags.Instance);
				// The deferred writer the handler hands to its response; it releases both handles when done.
				var response = new ExecuteMdxQueryResponse(w => writeQueryResult.Invoke(handler, new object[] { new MdxQueryResultHandle(result), new MdxQueryHandle(IntPtr.Zero), w }));

				BinaryReader reader = Sent(response);

				// The response starts with its header byte, and the reading constructor takes the
				// stream already past it.
				Assert.Equal(ExecuteMdxQueryResponse.HeaderByte, reader.ReadByte());
				var received = new ExecuteMdxQueryResponse(reader).QueryResult;
				// Position equal to Length shows that reading consumed every byte the writer
				// produced.
				Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
				var receivedAxis = Assert.Single(received.Axes);
				Assert.Equal("[Year]", Assert.Single(receivedAxis.Dimensions).UniqueName);
				Assert.Equal(2, receivedAxis.Tuples.Length);
				var receivedQtr1 = Assert.Single(receivedAxis.Tuples[0].Members);
				Assert.Equal("[Year].[Qtr1]", receivedQtr1.QualifiedName);
				Assert.Null(receivedQtr1.AliasName);
				// The same managed object: members are linked by their native address, so Qtr1's
				// parent and the second tuple's member resolve to one instance.
				Assert.Same(receivedAxis.Tuples[1].Members[0], receivedQtr1.Parent);
				// The SolveOrder of 3 set on the native Year member arrives as a byte.
				Assert.Equal((byte)3, receivedQtr1.Parent.SolveOrder);
				Assert.Equal("LEVEL_NUMBER", Assert.Single(receivedQtr1.Properties).Name);
				Assert.Equal(12.5, received.CellSet[0].DoubleValue);
				Assert.False(received.CellSet[0].IsMissing);
				// The cell marked IsMissing stays missing, and the other keeps its 12.5.
				Assert.True(received.CellSet[1].IsMissing);
			}
			finally
			{
				// Frees every block whether or not an assertion failed.
				allocated.ForEach(Marshal.FreeHGlobal);
			}
		}

		[Fact]
		public void UnknownHandlesAndLogLevelsAreAnsweredWithErrorCodes()
		{
			// Run looks up handle 99 in an empty mapping and answers with an ErrorResponse instead
			// of throwing. Query and connection handles give the same -5000.
			var unknownQuery = new ExecuteMdxQueryHandler(new ExecuteMdxQueryRequest(99, 0), new HandleMappings<MdxQueryHandle>()).Run();
			Assert.Equal(-5000L, Assert.IsType<ErrorResponse>(unknownQuery).ErrorCode);

			var unknownConnection = new ListAliasTablesHandler(new ListAliasTablesRequest(99, "Sample", "Basic", 0), new HandleMappings<ConnectionHandle>()).Run();
			Assert.Equal(-5000L, Assert.IsType<ErrorResponse>(unknownConnection).ErrorCode);

			// Rejected before anything reaches the native logging.
			var badLevel = new ConfigureLoggingHandler(new ConfigureLoggingRequest((LogLevelEnum)42, new Dictionary<string, LogLevelEnum>(), 0)).Run();
			var sent = Sent(badLevel);
			Assert.Equal(ErrorResponse.HeaderByte, sent.ReadByte());
			Assert.Equal(-3000L, new ErrorResponse(sent).ErrorCode);
		}

		[Fact]
		public void ApiStateIsReportedAsTrueOrAsTheEssbaseError()
		{
			// The handler gets the init state and an error code. When initialised it answers
			// TrueResponse, otherwise an ErrorResponse carrying the given code unchanged.
			Assert.IsType<TrueResponse>(new IsApiInitializedHandler(true, 0).Run());
			Assert.Equal(1030001L, Assert.IsType<ErrorResponse>(new IsApiInitializedHandler(false, 1030001).Run()).ErrorCode);
		}

		private static Process Start(string arguments)
		{
			// The executable is expected next to the test assembly.
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elteno.Dxp.Data.Adapters.Essbase.Client.exe");
			// The type Mono.Runtime exists only under Mono, and there the exe is run through mono
			// as a quoted first argument.
			bool onMono = Type.GetType("Mono.Runtime") != null;
			// UseShellExecute must be false for the standard streams to be redirected.
			var startInfo = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			Process process = Process.Start(startInfo);
			// Its log entries, written in the adapter's binary form.
			process.StandardError.BaseStream.CopyToAsync(Stream.Null);
			return process;
		}

		[Fact]
		public void ProcessAnswersRequestsAndReportsTheRefusedConnection()
		{
			// The native API (its stand-in) initialises; no Essbase server is reachable.
			using (var process = Start("-s"))
			{
				var requests = new BinaryWriter(process.StandardInput.BaseStream);
				var responses = new BinaryReader(process.StandardOutput.BaseStream);

				// Each request is flushed so that the child receives it before the test blocks on
				// the first response byte.
				new IsApiInitializedRequest(10000).Write(requests);
				requests.Flush();
				Assert.Equal(TrueResponse.HeaderByte, responses.ReadByte());

				// The host uses the reserved .invalid name, and the refused connection comes back
				// as an ErrorResponse with code 111.
				new OpenConnectionRequest("essbase.invalid", new AuthenticationSettings(true, "admin", "secret"), "Sample", "Basic", 10000).Write(requests);
				requests.Flush();
				Assert.Equal(ErrorResponse.HeaderByte, responses.ReadByte());
				Assert.Equal(111L, new ErrorResponse(responses).ErrorCode);

				// A lone byte 127 is written in the place of a request header, and after it the
				// process is expected to exit with code 0.
				requests.Write((byte)127);
				requests.Flush();
				// The 60000 millisecond limit bounds the wait, and false would mean that the child
				// is still running.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}

			// With these arguments the process answers with one text line instead of binary
			// responses and exits with 0.
			using (var process = Start("-sv essbase.invalid admin secret"))
			{
				Assert.Equal("Failed to connect to Essbase server 'essbase.invalid' (error: 111)", process.StandardOutput.ReadLine());
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}
		}

		[Fact]
		public void ProcessWithoutArgumentsSaysItWillDoNothing()
		{
			using (var process = Start(string.Empty))
			{
				// With no arguments the process prints one line of text and then exits with code
				// 1.
				Assert.Equal("The Client was started without command line arguments, and will do nothing.", process.StandardOutput.ReadLine());
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(1, process.ExitCode);
			}
		}
	}
}
