/*
 * Visual on a page, with a Guid, type identifier, title, location and the underlying Visual.
 * Content and annotations are rendered by separate calls into integer bounds. As<T> reaches a
 * class or interface type from the visual.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Visual
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoVisual : IEltenoDocumentNode, IEltenoNodeContext
	{
		Guid Id
		{
			get;
		}

		IEltenoTypeIdentifier TypeId
		{
			get;
		}

		string Title
		{
			get;
		}

		Visual Visual
		{
			get;
		}

		Point Location
		{
			get;
		}

		void Render(SfGraphics graphics, Rectangle bounds);
		void RenderAnnotations(SfGraphics graphics, Rectangle bounds);
		T As<T>() where T : class;
	}
}
