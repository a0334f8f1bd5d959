/*
 * A value source that supplies no value: TryGetValue succeeds with null, it reports the None input
 * type, counts as undefined and combines its column origin from an empty list. When a document is
 * saved in a file version older than 58.0, Rewrite switches the owning ValueInput to the Column
 * input type and records an issue for the user.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions {
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(58, 0)]
	internal sealed class NoneValueSource : ValueSource, PersistenceManager.IRewriteForOlderFileVersion {

		#region Construction

		/// <summary>
		/// Holds no state of its own, so Clone only needs a new instance.
		/// </summary>
		public NoneValueSource() {}

		private NoneValueSource(SerializationInfo info, StreamingContext context) :
			base(info, context) {}

		#endregion

		#region ValueSource Members

		public override SignableValueSource CreateSignable() {
			return new SignableNoneValueSource();
		}
		
		public override void VerifySelections(List<string> removedSelections) { }

		/// <summary>
		/// Succeeds with a null value and no message, so callers get "no value" rather than a
		/// failure.
		/// </summary>
		public override bool TryGetValue(ActionUserInputs actionUserInputs, out object value, out string userMessage) {
			value = null;
			userMessage = null;
			return true;
		}

		public override void PopulateInputState(DataFunctionInputStateBundle bundle) {
			bundle.SetInputType(DataFunctionInputType.None);
		}

		public override void SetInputType(DataFunctionInputType inputType) { }

		public override bool SupportsInputType(DataFunctionInputType inputType) {
			return inputType == DataFunctionInputType.None;
		}

		/// <summary>
		/// No preview exists, so this returns false with both outputs null.
		/// </summary>
		public override bool TryGetFormattedPreview(TypeHandler typeHandler, out string formattedPreview,
			out string errorMessage) {
			formattedPreview = null;
			errorMessage = null;
			return false;
		}

		public override bool TryGetColumnOrigin(out ColumnOrigin columnOrigin,
			out InformationFlowVerificationError error) {
			error = null;
			// The origin is combined from an empty list, because this source reads no column.
			columnOrigin = ColumnOrigin.Combine(new ColumnOrigin[0]);
			return true;
		}

		public override bool IsUndefined() {
			return true;
		}

		public override ValueSource Clone() {
			return new NoneValueSource();
		}
		#endregion

		void PersistenceManager.IRewriteForOlderFileVersion.Rewrite(PersistenceVersionAttribute olderVersion,
			string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext) {
			// Versions 58.0 and newer can store this type, so nothing is rewritten for them.
			if (olderVersion.IsGreaterThanOrEqual(58, 0)) return;
			Context.GetAncestor<ValueInput>().SetInputType(DataFunctionInputType.Column);
			rewriteContext.AddIssue(Resources.NoneValueSourceIsNotSerializable);
		}
	}

}
