/*
 * Converts job states between the Status enum and their upper-case text codes, and builds a
 * message with the code on its own first line. The two mappings do not round-trip for every value:
 * NotSet is written as "NOSTATUS", which reads back as Missing.
 */
using System;

namespace Elteno.Dxp.Automation.Framework
{
	internal static class JobStatus
	{
		internal enum Status
		{
			NotSet = -1,
			Queued = 0,
			InProgress = 1,
			Finished = 2,
			Failed = 3,
			Missing = 4
		}

		internal const string InProgress = "INPROGRESS";
		internal const string Finished = "FINISHED";
		internal const string Failed = "FAILED";
		internal const string Missing = "NOSTATUS";
		internal const string Queued = "QUEUED";

		/// <summary>
		/// Matching is exact and case-sensitive, so null or any unlisted text, such as "queued",
		/// gives NotSet.
		/// </summary>
		internal static Status GetStatus(string text)
		{
			switch (text)
			{
				case InProgress:
					return Status.InProgress;
				case Finished:
					return Status.Finished;
				case Missing:
					return Status.Missing;
				case Failed:
					return Status.Failed;
				case Queued:
					return Status.Queued;
				default:
					return Status.NotSet;
			}
		}

		internal static string GetStatusText(Status status)
		{
			switch (status)
			{
				case Status.InProgress:
					return InProgress;
				case Status.Finished:
					return Finished;
				case Status.Failed:
					return Failed;
				case Status.Queued:
					return Queued;
				case Status.NotSet:
				case Status.Missing:
					return Missing;
				default:
					throw new ArgumentOutOfRangeException("status", status, "Status code not implemented.");
			}
		}

		/// <summary>
		/// Example: Failed with "disk full" gives "FAILED", a newline, then "disk full".
		/// </summary>
		internal static string FormatStatusMessage(JobStatus.Status status, string message)
		{
			return GetStatusText(status) + Environment.NewLine + message;
		}
	}
}
