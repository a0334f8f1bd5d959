using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Contains information about encountered verification error.
	/// </summary>
	internal sealed class ActionVerificationError
	{
		/// <summary>
		/// Only one of these four fields is set, by whichever factory method built the instance;
		/// the constructor is private so no other mix is possible.
		/// </summary>
		private readonly ImmutableList<string> serializationIssues;
		private readonly ConsistencyVerificationError consistencyVerificationError;
		private readonly RemovedSelectionError removedSelectionError;
		private readonly InformationFlowVerificationError informationFlowVerificationError;

		private ActionVerificationError(
			ImmutableList<string> serializationIssues,
			ConsistencyVerificationError consistencyVerificationError,
			RemovedSelectionError removedSelectionError,
			InformationFlowVerificationError informationFlowVerificationError)
		{
			this.serializationIssues = serializationIssues;
			this.consistencyVerificationError = consistencyVerificationError;
			this.removedSelectionError = removedSelectionError;
			this.informationFlowVerificationError = informationFlowVerificationError;
		}

		/// <summary>
		/// The serialization issues
		/// </summary>
		public ImmutableList<string> SerializationIssues
		{
			get { return serializationIssues; }
		}

		/// <summary>
		/// The consistency error
		/// </summary>
		public ConsistencyVerificationError ConsistencyVerificationError
		{
			get { return consistencyVerificationError; }
		}

		/// <summary>
		/// The removed selection error
		/// </summary>
		public RemovedSelectionError RemovedSelectionError
		{
			get { return removedSelectionError; }
		}


		/// <summary>
		/// The information flow verification error
		/// </summary>
		public InformationFlowVerificationError InformationFlowVerificationError
		{
			get { return informationFlowVerificationError; }
		}


		/// <summary>
		/// Gets a string describing the error. Intended for logging only.
		/// </summary>
		/// <returns>A description of the error(s).</returns>
		public string GetLogMessage()
		{
			var builder = new StringBuilder();
			// The checks run in field order and return on the first non-null one, so a later error
			// is never reported when an earlier one is set.
			if (serializationIssues != null)
			{
				// Append without a line break, so the first issue is on the same line as this
				// heading, while every issue ends with a line break.
				builder.Append("There are serialization issues:");
				foreach (var issue in serializationIssues)
				{
					builder.AppendLine(issue);
				}
				return builder.ToString();
			}
			if (consistencyVerificationError != null)
			{
				return consistencyVerificationError.GetLogMessage();
			}
			if (removedSelectionError != null)
			{
				return removedSelectionError.GetLogMessage();
			}
			if (informationFlowVerificationError != null)
			{
				return informationFlowVerificationError.GetLogMessage();
			}
			// This is reached only when every field is null, which the factories make possible
			// only if a null error was passed in.
			return "Unknown error";
		}

		/// <summary>
		/// Creates an action verification error indicating a serialization issue.
		/// </summary>
		/// <param name="serializationIssues"></param>
		/// <returns></returns>
		public static ActionVerificationError CreateWithSerializationIssues(ImmutableList<string> serializationIssues)
		{
			return new ActionVerificationError(serializationIssues, null, null, null);
		}

		/// <summary>
		/// Creates an action verification error indicating a consistency issue.
		/// </summary>
		/// <param name="consistencyVerificationError"></param>
		/// <returns></returns>
		public static ActionVerificationError CreateInconsistent(ConsistencyVerificationError consistencyVerificationError)
		{
			return new ActionVerificationError(null, consistencyVerificationError, null, null);
		}

		/// <summary>
		/// Creates an action verification error indicating an information flow verification issue.
		/// </summary>
		/// <param name="informationFlowVerificationError"></param>
		/// <returns>An action verification error indicating an information flow verification issue.</returns>
		public static ActionVerificationError CreateInformationFlowVerificationError(InformationFlowVerificationError informationFlowVerificationError)
		{
			return new ActionVerificationError(null, null, null, informationFlowVerificationError);
		}

		/// <summary>
		/// Creates an action verification error indicating that a selection was removed from the program-document.
		/// </summary>
		/// <param name="removedSelections"></param>
		/// <returns>An action verification error indicating a removed selection.</returns>
		public static ActionVerificationError CreateRemovedSelectionError(List<string> removedSelections)
		{
			// The list of removed selections is wrapped here, unlike the other factories that take
			// a ready error object.
			var removedSelectionError = new RemovedSelectionError(removedSelections);
			return new ActionVerificationError(null, null, removedSelectionError, null);
		}
	}
}
