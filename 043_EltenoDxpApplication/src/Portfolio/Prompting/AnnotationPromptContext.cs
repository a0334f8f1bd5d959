/*
 * Bundles an annotation and a title for an annotation prompt, with service lookup forwarded
 * through PromptModelBase.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	internal class AnnotationPromptContext : PromptModelBase
	{
		private readonly PortfolioAnnotation model;
		private readonly string title;

		[SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0",
			Justification = "Validated by Robustness library" )]
		public AnnotationPromptContext( IServiceProvider serviceProvider, PortfolioAnnotation model, string title )
			: base( serviceProvider )
		{
			// The base constructor has already checked serviceProvider, so a null model or title
			// fails here before either field is assigned.
			Robustness.ValidateArgumentNotNull("model", model);
			Robustness.ValidateArgumentNotNull("title", title);
			this.title = title;
			this.model = model;
		}

		public PortfolioAnnotation Model
		{
			// Returns the same annotation object the caller passed in, so edits made through the
			// prompt change it directly.
			get { return model; }
		}

		public string Title
		{
			get { return title; }
		}
	}
}
