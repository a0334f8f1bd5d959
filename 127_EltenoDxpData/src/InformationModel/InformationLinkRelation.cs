using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Describes how two information links are related.
	/// </summary>
	internal class InformationLinkRelation
	{
		private string leftInformationLink;
		private string rightInformationLink;
		private IList<string> leftColumnIds;
		private IList<string> rightColumnIds;
		private bool isMasterDetail;

		/// <summary>
		/// Initializes a new instance of the <see cref="InformationLinkRelation"/> class.
		/// </summary>
		/// <param name="leftInformationLink">Unique identifier to the left information link</param>
		/// <param name="leftColumnIds">Column identifiers in the left information link</param>
		/// <param name="rightInformationLink">Unique identifier to the right information link</param>
		/// <param name="rightColumnIds">Column identifiers in the right information link</param>
		/// <param name="isMasterDetail"><code>true</code> if the relation is master detail, e.g. an inner join, otherwise <code>false</code></param>
		public InformationLinkRelation(string leftInformationLink, IList<string> leftColumnIds, string rightInformationLink, IList<string> rightColumnIds, bool isMasterDetail)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("leftInformationLink", leftInformationLink);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("rightInformationLink", rightInformationLink);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("leftColumnIds", leftColumnIds);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("rightColumnIds", rightColumnIds);

			// Both lists pair up by index, the n-th left column matching the n-th right column, so
			// their lengths have to agree; the check runs after the null checks, which guarantee
			// both counts can be read.
			if (leftColumnIds.Count != rightColumnIds.Count)
			{
				throw new ArgumentException("Lenght of leftColumnIds and rightColumnIds lists differ");
			}

			this.leftInformationLink = leftInformationLink;
			// The ids are copied before being wrapped read-only, so a later change to the caller's
			// list cannot alter the relation and callers of LeftColumnIds cannot add or remove
			// entries.
			this.leftColumnIds = new List<string>(leftColumnIds).AsReadOnly();
			this.rightInformationLink = rightInformationLink;
			// Same copy and read-only wrap as the left ids, keeping the two lists the same length
			// for the life of the object.
			this.rightColumnIds = new List<string>(rightColumnIds).AsReadOnly();
			this.isMasterDetail = isMasterDetail;
		}

		/// <summary>
		/// Gets left information link
		/// </summary>
		public string LeftInformationLink
		{
			get { return leftInformationLink; }
		}

		/// <summary>
		/// Gets right information link
		/// </summary>
		public string RightInformationLink
		{
			get { return rightInformationLink; }
		}

		/// <summary>
		/// Gets column identifiers to match in the left information link
		/// </summary>
		public IList<string> LeftColumnIds
		{
			get { return leftColumnIds; }
		}

		/// <summary>
		/// Gets column identifiers to match in the right information link
		/// </summary>
		public IList<string> RightColumnIds
		{
			get { return rightColumnIds; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the relation is master detail, e.g. an inner join.
		/// </summary>
		public bool IsMasterDetail
		{
			get { return isMasterDetail; }
			// Only the master detail flag can change after construction; the link ids and column
			// lists stay fixed.
			set { isMasterDetail = value; }
		}
	}
}
