/*
 * Disposable opened document file that gives its type, format match value, title and file handle,
 * and builds its document from services.
 */
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Framework.Persistence
{
	interface IDocumentFile : IDisposable
	{
		DocumentTypes DocumentType { get; }

		int FileFormatMatch { get; }

		string DocumentTitle { get; }

		IFileHandle FileHandle { get; }

		object GetDocument(IServiceProvider serviceProvider);
	}
}
