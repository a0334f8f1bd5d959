/*
 * Carries what a prompt for a portfolio node needs: the node, whether editing is allowed, a title
 * and a name validator. Service lookup is inherited from PromptModelBase, which rejects a null
 * service provider before any of these fields are set.
 */
using System;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	internal class AnnotationAndPropertiesPromptContext : PromptModelBase
	{
		private readonly bool allowEdit;
		private readonly PortfolioNode node;
		private readonly string title;

		public AnnotationAndPropertiesPromptContext(IServiceProvider serviceProvider, PortfolioNode node, bool allowEdit, string title, IPortfolioNodeNameValidator nameValidator)
			: base( serviceProvider )
		{
			this.NameValidator = nameValidator;
			this.node = node;
			this.allowEdit = allowEdit;
			this.title = title;
		}

		public bool AllowEdit
		{
			get { return allowEdit; }
		}

		public IPortfolioNodeNameValidator NameValidator { get; private set; }

		public PortfolioNode Node
		{
			get { return node; }
		}

		public string Title
		{
			get { return title; }
		}
	}
}
