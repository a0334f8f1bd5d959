using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Contains information about if the verification succeeded, the verification result and if there was any errors
	/// </summary>
	internal sealed class ActionVerificationResult
	{
		/// <summary>
		/// The factories set either the error or the diff, never both; the constructor itself takes
		/// both as given.
		/// </summary>
		private readonly ActionVerificationError error;
		private readonly InformationFlowDiff informationFlowDiff;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="error">the error info</param>
		/// <param name="informationFlowDiff">the informationflow diff</param>
		public ActionVerificationResult(ActionVerificationError error, InformationFlowDiff informationFlowDiff)
		{
			this.error = error;
			this.informationFlowDiff = informationFlowDiff;
		}

		/// <summary>
		/// Returns a boolean which indicates if the information flow diff is executable
		/// Returns false if the informationflowdiff is null
		/// </summary>
		/// <returns>if it can be executed</returns>
		public bool CanBeExecuted()
		{
			// A result with no diff, whether failed or built from a null diff, is never
			// executable.
			if (informationFlowDiff == null)
			{
				return false;
			}
			return informationFlowDiff.CanBeExecuted();
		}

		/// <summary>
		/// tries to get an informationflowdiff
		/// if it doesnt, you can get the errorinfo from the out error object
		/// </summary>
		/// <param name="diff"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public bool TryGetInformationFlowDiff(out InformationFlowDiff diff, out ActionVerificationError error)
		{
			diff = informationFlowDiff;
			error = this.error;
			// Success depends only on the diff; error is still handed out and is null for results
			// from Create.
			return diff != null;
		}

		/// <summary>
		/// Create a serializationerror
		/// error contains information of why the verification didnt succeed
		/// the diff is null
		/// </summary>
		/// <param name="serilizationIssues">issues</param>
		/// <returns>verification error</returns>
		public static ActionVerificationResult CreateWithSerializationIssues(ImmutableList<string> serilizationIssues)
		{
			return new ActionVerificationResult(ActionVerificationError.CreateWithSerializationIssues(serilizationIssues), null);
		}

		/// <summary>
		/// Create a inconsistenterror
		///  error contains information of why the verification didnt succeed
		///  the diff is null
		/// </summary>
		/// <param name="consistencyError"></param>
		/// <returns></returns>
		public static ActionVerificationResult CreateInconsistent(ConsistencyVerificationError consistencyError)
		{
			return new ActionVerificationResult(ActionVerificationError.CreateInconsistent(consistencyError), null);
		}

		/// <summary>
		///  Create a informationFlowVerificationError
		///  error contains information of why the verification didnt succeed
		///  the diff is null
		/// </summary>
		/// <param name="informationFlowVerificationError"></param>
		/// <returns></returns>
		public static ActionVerificationResult CreateInformationFlowVerificationError(InformationFlowVerificationError informationFlowVerificationError)
		{
			return new ActionVerificationResult(ActionVerificationError.CreateInformationFlowVerificationError(informationFlowVerificationError), null);
		}

		/// <summary>
		/// create a removed selection error, diff will be null and error will not be null
		/// </summary>
		/// <param name="removedSelections"></param>
		/// <returns></returns>
		public static ActionVerificationResult CreateRemovedSelectionError(List<string> removedSelections)
		{
			return new ActionVerificationResult(ActionVerificationError.CreateRemovedSelectionError(removedSelections), null);
		}

		/// <summary>
		/// creates a ok verification result.
		/// the error is null
		/// </summary>
		/// <param name="informationFlowDiff"></param>
		/// <returns>result</returns>
		public static ActionVerificationResult Create(InformationFlowDiff informationFlowDiff)
		{
			return new ActionVerificationResult(null, informationFlowDiff);
		}

		/// <summary>
		/// Gets a string describing the error. Intended for logging only.
		/// </summary>
		/// <returns>A description of the error(s).</returns>
		public string GetLogMessage()
		{
			// The error is reported first, so an error always wins over what the diff says.
			if (error != null)
			{
				return "The external action can not be executed due to the following error:" +
					Environment.NewLine + error.GetLogMessage();
			}
			else if (informationFlowDiff == null)
			{
				// This covers a result with neither an error nor a diff, for example Create called
				// with null.
				return "The external action can not be executed, due to an unknown error.";
			}
			else if (!informationFlowDiff.CanBeExecuted())
			{
				// A diff that exists but can't execute is reported as using unsupported data
				// origins.
				return "The external action can not be executed. The external action uses unsupported data origins";
			}
			return "The external action can be executed";
		}
	}

}
