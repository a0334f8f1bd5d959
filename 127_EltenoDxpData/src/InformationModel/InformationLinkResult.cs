using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Contains the result when executing SQL using an information link with the Information Designer API.
	/// </summary>
	internal class InformationLinkResult
	{
		private const string Origin="InformationModel";

		private Stream data;
		private InformationLinkElement informationLink;
		private int formatter;
		private List<Parameter> parameters;


		/// <summary>
		/// Initializes a new instance of the <see cref="InformationLinkResult"/> class.
		/// </summary>
		/// <param name="data">Stream representing the data</param>
		/// <param name="informationLink">Information link describing the result</param>
		/// <param name="parameters">Parameters used in a parameterized information link</param>
        /// <param name="formatter">Formatter used to format the result</param>
		[DoNotUseOutsideAssemblyAttribute]
        internal InformationLinkResult(Stream data, InformationLinkElement informationLink, IList<Parameter> parameters, int formatter)
		{
			// The stream is stored as given, with no null check; the shown code neither reads nor
			// disposes it.
			this.data = data;
			this.informationLink = informationLink;
			this.formatter = formatter;

			// Copy the list if needed
			this.parameters = parameters as List<Parameter>;
			if (this.parameters == null)
			{
				if (parameters == null)
				{
					// A null parameter list becomes an empty list, so Parameters never returns
					// null.
					this.parameters = new List<Parameter>();
				}
				else
				{
					// Any other IList is copied into a new List, so the caller's collection is not
					// shared.
					this.parameters = new List<Parameter>(parameters);
				}
			}
		}

        /// <summary>
		/// Gets the data stream.
		/// </summary>
		public Stream Data
		{
			get { return data; }
		}
		
		/// <summary>
		/// Gets the parameters used.
		/// </summary>
		public IList<Parameter> Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// Gets the information link used.
		/// </summary>
		public InformationLinkElement InformationLink
		{
			get { return informationLink; }
		}
		
        /// <summary>
		/// Gets the formatter used.
		/// </summary>
		public int Formatter
		{
			get
			{
				return formatter;
			}
		}
	}
}
