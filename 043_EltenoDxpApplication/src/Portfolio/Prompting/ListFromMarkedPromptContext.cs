/*
 * Pairs a ListFromMarked model with a table information provider for its prompt; the model must
 * not be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	internal class ListFromMarkedPromptContext : PromptModelBase
	{
		private readonly ListFromMarked model;

		public ListFromMarkedPromptContext(IServiceProvider serviceProvider, ListFromMarked model,
		                                    ITableInformationProvider tableProvider)
			: base(serviceProvider)
		{
			// TableProvider is assigned before the checks and is never checked itself, so it may
			// hold null.
			TableProvider = tableProvider;
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			Robustness.ValidateArgumentNotNull("model", model);
			this.model = model;
		}

		public ListFromMarked Model
		{
			get { return model; }
		}

		public ITableInformationProvider TableProvider { get; private set; }
	}
}
