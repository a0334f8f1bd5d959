// A stand-in for Syncfusion.Pdf's PdfDocument, written from its callers (Elteno.Dxp.Application's
// SyncfusionPdfDocument): sections of pages, Save to a stream as a real PDF file, and Close.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Syncfusion.Pdf
{
	/// <summary>Reports how far saving has come: pages written of all pages.</summary>
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(int current, int total)
		{
			Current = current;
			Total = total;
		}

		/// <summary>The number of pages written so far.</summary>
		public int Current { get; }

		/// <summary>The number of pages of the document.</summary>
		public int Total { get; }

		/// <summary>The share written, from 0 to 1.</summary>
		public float Progress => Total == 0 ? 1f : (float)Current / Total;
	}

	/// <summary>Handles <see cref="PdfDocument.SaveProgress"/>.</summary>
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs arguments);

	/// <summary>A PDF document made of sections, each with its own page settings and templates.</summary>
	public class PdfDocument
	{
		private bool closed;

		public PdfDocument()
		{
			Sections = new PdfSectionCollection();
		}

		/// <summary>The sections of the document, in page order.</summary>
		public PdfSectionCollection Sections { get; }

		/// <summary>Raised after each page is written while saving.</summary>
		public event ProgressEventHandler SaveProgress;

		/// <summary>Writes the document as a PDF file to the stream; the stream stays open.</summary>
		public void Save(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			if (closed) throw new ObjectDisposedException(nameof(PdfDocument), "The document was closed.");
			var writer = new PdfFileWriter();
			writer.Write(this, stream, (current, total) => SaveProgress?.Invoke(this, new ProgressEventArgs(current, total)));
		}

		/// <summary>Ends the document; when <paramref name="completely"/> is set its pages are released too.</summary>
		public void Close(bool completely)
		{
			closed = true;
			if (completely)
			{
				Sections.Clear();
			}
		}
	}

	/// <summary>The sections of a document.</summary>
	public class PdfSectionCollection : IEnumerable<PdfSection>
	{
		private readonly List<PdfSection> sections = new List<PdfSection>();

		/// <summary>Adds a new, empty section at the end and returns it.</summary>
		public PdfSection Add()
		{
			var section = new PdfSection();
			sections.Add(section);
			return section;
		}

		public int Count => sections.Count;

		public PdfSection this[int index] => sections[index];

		internal void Clear() => sections.Clear();

		public IEnumerator<PdfSection> GetEnumerator() => sections.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
