/*
 * Carries the name of a dropped file as read-only event data, stored exactly as passed in.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	[DoNotUseOutsideAssembly]
	internal sealed class FileDroppedEventArgs : EventArgs
	{
		private readonly string fileName;

		public FileDroppedEventArgs(string fileName)
		{
			this.fileName = fileName;
		}

		public string FileName
		{
			get { return fileName; }
		}
	}
}
