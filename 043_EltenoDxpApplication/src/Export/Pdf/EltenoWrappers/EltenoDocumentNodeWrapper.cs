/*
 * Base wrapper for document nodes that resolves a few known interface types to wrappers over the
 * node context's ancestors and services. Context returns the wrapper itself, so
 * node.Context.GetAncestor<T>() and GetService<T>() run the methods below. Each call builds a new
 * wrapper; any type not listed throws ArgumentException.
 */
using System;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	internal class EltenoDocumentNodeWrapper : IEltenoDocumentNode
	{
		private readonly Framework.DocumentModel.DocumentNode documentNode;

		public EltenoDocumentNodeWrapper(DocumentNode documentNode)
		{
			this.documentNode = documentNode;
		}

		public IEltenoNodeContext Context { get { return this; } }

		/// <summary>
		/// Supported T values are IEltenoDocument and IEltenoPage, mapped to the Document and Page
		/// ancestors.
		/// </summary>
		public T GetAncestor<T>() where T : class
		{
			if (typeof(T) == typeof(IEltenoDocument))
			{
				return new EltenoDocumentWrapper(documentNode.Context.GetAncestor<Document>()) as T;
			}

			if (typeof(T) == typeof(IEltenoPage))
			{
				return new EltenoPageWrapper(documentNode.Context.GetAncestor<Page>()) as T;
			}

			throw new ArgumentException("Type is not supported!");
		}

		/// <summary>
		/// Supported T values are IEltenoBookmarkManager and IEltenoAnalysisApplication; subclasses
		/// may override to add more.
		/// </summary>
		public virtual T GetService<T>() where T : class
		{
			if (typeof(T) == typeof(IEltenoBookmarkManager))
			{
				return new EltenoBookmarkManagerWrapper(documentNode.Context.GetService<BookmarkManager>()) as T;
			}

			if (typeof(T) == typeof(IEltenoAnalysisApplication))
			{
				return new EltenoAnalysisApplicationWrapper(documentNode.Context.GetService<AnalysisApplication>()) as T;
			}

			throw new ArgumentException("Type is not supported!");
		}
	}
}
