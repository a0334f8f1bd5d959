/*
 * Stands in for the ODBC driver manager by overriding OdbcDriverManagerProxy calls to answer from
 * lists and dictionaries that a test fills in. Driver and data-source enumeration keep a cursor in
 * fields. The First directions reset the cursor, other directions advance it, and the call ends
 * with NoData past the last entry. Info reads return Error for anything not scripted. Every
 * diagnostic read answers the current Diagnostic pair, so a test steers how an error is classified
 * by setting Diagnostic before the call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc.Tests
{
	/// <summary>
	/// A driver manager that answers from lists set up by a test, in place of odbc32/libodbc. It
	/// intercepts the calls through the adapter's own proxy; calls it does not script are not made
	/// by the tests.
	/// </summary>
	internal sealed class ScriptedDriverManager : OdbcDriverManagerProxy
	{
		public ScriptedDriverManager() : base(null)
		{
		}

		public List<(string Description, string Attributes)> Drivers { get; } = new List<(string, string)>();

		public List<(string Name, string Description)> SystemDataSources { get; } = new List<(string, string)>();

		public List<(string Name, string Description)> UserDataSources { get; } = new List<(string, string)>();

		public Dictionary<InfoType, int> IntInfo { get; } = new Dictionary<InfoType, int>();

		public Dictionary<InfoType, string> StringInfo { get; } = new Dictionary<InfoType, string>();

		/// <summary>The SQLSTATE and message of the diagnostic record after a failed call.</summary>
		public (string State, string Message) Diagnostic { get; set; } = ("HY000", "General error");

		/// <summary>
		/// Holds the value of the last SqlSetEnvAttrLong call, whatever attribute it named.
		/// </summary>
		public long OdbcVersionSet { get; private set; }

		/// <summary>
		/// These are the enumeration cursors. driverIndex serves SqlDrivers, while sourceIndex and
		/// sources serve SqlDataSources, which walks one list at a time.
		/// </summary>
		private int driverIndex;
		private int sourceIndex;
		private List<(string, string)> sources;

		public override ReturnCode SqlAllocEnv(ref Handle envHandle)
		{
			// Every allocation hands out fixed handle values, and no call here looks at a handle
			// passed back.
			envHandle = new Handle(new IntPtr(1));
			return ReturnCode.Success;
		}

		public override ReturnCode SqlFreeHandle(HandleType handleType, Handle handle)
		{
			return ReturnCode.Success;
		}

		public override ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
		{
			outputHandle = new Handle(new IntPtr(2));
			return ReturnCode.Success;
		}

		public override ReturnCode SqlDisconnect(Handle connectionHandle)
		{
			return ReturnCode.Success;
		}

		public override ReturnCode SqlSetEnvAttrLong(Handle envHandle, EnvironmentAttribute attribute, long valuePointer, ref long valueLength)
		{
			OdbcVersionSet = valuePointer;
			return ReturnCode.Success;
		}

		public override ReturnCode SqlDrivers(Handle environment, Direction direction, StringBuilder driverDescription, ref short driverDescriptionBufferLenOut, ref char[] driverAttributes, ref short driverAttributesLenOut)
		{
			// First restarts at 0, and any other direction moves on by one, so repeated calls walk
			// the list in order.
			driverIndex = direction == Direction.First ? 0 : driverIndex + 1;
			if (driverIndex >= Drivers.Count)
			{
				return ReturnCode.NoData;
			}

			var (description, attributes) = Drivers[driverIndex];
			driverDescription.Clear().Append(description);
			driverDescriptionBufferLenOut = (short)description.Length;
			// The attributes are copied into the caller's buffer. That buffer must be at least as
			// long as the scripted string, or CopyTo throws.
			attributes.CopyTo(0, driverAttributes, 0, attributes.Length);
			driverAttributesLenOut = (short)attributes.Length;
			return ReturnCode.Success;
		}

		public override ReturnCode SqlDataSources(Handle environment, Direction direction, StringBuilder serverName, StringBuilder description)
		{
			if (direction == Direction.FirstSystem || direction == Direction.FirstUser)
			{
				// FirstSystem and FirstUser choose the list and restart; every other direction
				// steps through whichever list was chosen last.
				sources = direction == Direction.FirstSystem ? SystemDataSources : UserDataSources;
				sourceIndex = 0;
			}
			else
			{
				sourceIndex++;
			}

			if (sourceIndex >= sources.Count)
			{
				return ReturnCode.NoData;
			}

			serverName.Clear().Append(sources[sourceIndex].Item1);
			description.Clear().Append(sources[sourceIndex].Item2);
			return ReturnCode.Success;
		}

		public override ReturnCode SqlGetInfoInt(Handle connectionHandle, InfoType infoType, ref int infoValue, IntPtr stringLength1, ref IntPtr stringLength)
		{
			// An unscripted item leaves infoValue at 0 and returns Error, so the caller goes on to
			// read the diagnostic record.
			if (!IntInfo.TryGetValue(infoType, out infoValue))
			{
				return ReturnCode.Error;
			}

			return ReturnCode.Success;
		}

		public override ReturnCode SqlGetInfoString(Handle connectionHandle, InfoType infoType, StringBuilder infoValue, IntPtr stringLength1, ref IntPtr stringLength)
		{
			if (!StringInfo.TryGetValue(infoType, out var value))
			{
				return ReturnCode.Error;
			}

			infoValue.Clear().Append(value);
			return ReturnCode.Success;
		}

		public override ReturnCode GetDiagnosticRecord(HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref IntPtr nativeErrorPtr, StringBuilder messageText, ref IntPtr textLengthPtr)
		{
			// Ignores the handle and record number, so every call gives the same pair.
			sqlState.Clear().Append(Diagnostic.State);
			messageText.Clear().Append(Diagnostic.Message);
			return ReturnCode.Success;
		}
	}
}
