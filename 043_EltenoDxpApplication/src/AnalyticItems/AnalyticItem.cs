/*
 * Abstract base for analytic items: it computes a hex hash once from the subclass's AddToHash and
 * keeps it in hashValue, and it decides equality by comparing, byte for byte, the XML that two
 * items write through WriteToXml. Static helpers store rectangles as semicolon-separated integers
 * in XML attributes and read them back. Subclasses that read Hash must override AddToHash, because
 * the base version throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Base class for all analytic items.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class AnalyticItem : XmlSerializableObject, IAnalyticItemElement {

		/// <summary>
		/// A 64-character long hash code that uniquely identifies the analytic item.
		/// </summary>
		public string Hash {
			get {
				// The hash is built on the first read only; later changes to the item's state do
				// not alter the returned value, since nothing in this class clears hashValue.
				if (hashValue == null) {
					var hashBuilder = HashValueBuilder.CreateHashValueBuilder();
					AddToHash(hashBuilder);
					hashValue = hashBuilder.Build();
				}
				return hashValue.AsHexString();
			}
		}

		/// <summary>
		/// Use this method when accepting an <see cref="AnalyticItemVisitor"/>.
		/// </summary>
		/// <param name="visitor"></param>
		public abstract void Accept(AnalyticItemVisitor visitor);

		protected static string Format(Rectangle rectangle) {
			// Example: a rectangle at (1,2) of size 3x4 becomes "1;2;3;4", which
			// ParseRectangleAttribute reads back.
			return Format(new []{ rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height });
		}

		protected static string Format(IEnumerable<int> ints) {
			StringBuilder builder = new StringBuilder();
			bool useComma = true;
			foreach (int i in ints) {
				// The flag is cleared after the first value, so ';' goes between values and never
				// before the first; an empty sequence yields an empty string.
				if (!useComma) {
					builder.Append(';');
				}
				builder.Append(i);
				useComma = false;
			}
			return builder.ToString();
		}

		protected static IEnumerable<int> ParseCommaSeparatedIntegers(string str) {
			string[] parts = str.Split(';');
			foreach (string part in parts) {
				// Parsing is lazy and int.Parse throws on an empty or non-numeric part, so an
				// empty attribute value fails here instead of yielding zero values.
				yield return int.Parse(part);
			}
		}

		protected static Rectangle ParseRectangleAttribute(XmlElement xmlElement, string attributeName) {
			if (xmlElement.HasAttribute(attributeName)) {
				// Building the list forces the lazy parse; a missing attribute or any count other
				// than four falls through to Rectangle.Empty.
				List<int> ints = new List<int>(ParseCommaSeparatedIntegers(xmlElement.GetAttribute(attributeName)));
				if (ints.Count == 4) {
					return new Rectangle(ints[0], ints[1], ints[2], ints[3]);
				}
			}
			return Rectangle.Empty;
		}

		internal virtual void AddToHash(HashValueBuilder hash) {
			throw ExceptionHelper.NotSupported("The analytic item '{0}' does not have a hash code.", GetType().Name);
		}

		/// <summary>
		/// Compares the delegate-written XML data for two sets of XML items.
		/// </summary>
		/// <param name="firstItemWriteToXmlDelegate"></param>
		/// <param name="secondItemWriteToXmlDelegate"></param>
		/// <returns></returns>
		protected static bool XmlEquals(WriteToXmlDelegate firstItemWriteToXmlDelegate, WriteToXmlDelegate secondItemWriteToXmlDelegate) {
			var session = GlobalServicesAccess.GlobalServiceProvider.GetService<CxxSession>();
			using (var firstItemStream = new HybridStream()) {
				using (var secondItemStream = new HybridStream()) {
					using (var textWriterFirst = new XmlTextWriter((Stream) firstItemStream, null)) {
						using (var textWriterSecond = new XmlTextWriter((Stream) secondItemStream, null)) {
							firstItemWriteToXmlDelegate(textWriterFirst, session);
							// Flushing before reading Length makes sure the written bytes have
							// reached the stream, so the length check and the reads see the whole
							// XML.
							textWriterFirst.Flush();
							secondItemWriteToXmlDelegate(textWriterSecond, session);
							textWriterSecond.Flush();

							// Different lengths settle inequality at once; equal lengths fall
							// through to rewinding and comparing chunk by chunk.
							if (firstItemStream.Length != secondItemStream.Length) {
								return false;
							}

							firstItemStream.Position = 0;
							secondItemStream.Position = 0;

							var bufferFirst = new byte[8192];
							var bufferSecond = new byte[8192];
							while (true) {
								int readFirst = firstItemStream.Read(bufferFirst, 0, bufferFirst.Length);
								int readSecond = secondItemStream.Read(bufferSecond, 0, bufferSecond.Length);
								if (readFirst != readSecond) {
									return false;
								}
								if (readFirst <= 0) {
									break;
								}
								for (int i = 0; i < readFirst; i++) {
									if (bufferFirst[i] != bufferSecond[i]) {
										return false;
									}
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Determines whether another item equals this one, excluding differences in UI name. By
		/// default the items are compared by the XML they write.
		/// </summary>
		internal virtual bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem) {
			// A null item is never equal; otherwise both items write their XML and the bytes must
			// match exactly.
			return otherAnalyticItem != null && XmlEquals(otherAnalyticItem);
		}

		protected bool XmlEquals(AnalyticItem other) {
			return XmlEquals(delegate(XmlWriter w, CxxSession s) {WriteToXml(w); },
				delegate(XmlWriter w, CxxSession s) { other.WriteToXml(w); });
		}

		protected delegate void WriteToXmlDelegate(XmlWriter writer, CxxSession session);

		private HashValue hashValue;
	}

}
