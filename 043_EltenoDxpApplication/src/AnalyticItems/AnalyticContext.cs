using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Represents all contextual dependencies of an issue.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AnalyticContext : IAnalyticItemElement {

		/// <summary>
		/// Creates a new <see cref="AnalyticContext"/> using the given information.
		/// </summary>
		/// <remarks>Note: Since an <see cref="Elteno.Dxp.Framework.Plugins.AnalyticIssueProvider"/> can return
		/// multiple analytic issues, the values in <paramref name="fragmentHoleInfos"/> has to be cloned before they are set
		/// for the analytic issue using this method.</remarks>
		/// <param name="fragmentHoleInfos">All contexutal dependencies of the issue.</param>
		/// <param name="missingContextTypes">Collection of types of contexts that cannot be created.</param>
		public AnalyticContext(IEnumerable<FragmentHoleInfo> fragmentHoleInfos, Set<Type> missingContextTypes) {
			// Objects that have no context item type are not fatal; their types are recorded in
			// the caller's set instead, with each type listed once.
			foreach (FragmentHoleInfo fragmentHoleInfo in fragmentHoleInfos) {
				AnalyticContextItem item = AnalyticContextItem.Create(fragmentHoleInfo);
				if (item == null) {
					Type objectType = fragmentHoleInfo.ReplacedObject.GetType();
					if (!missingContextTypes.Contains(objectType)) {
						missingContextTypes.Add(objectType);
					}
				} else {
					items.Add(item);
				}
			}
		}

		public AnalyticContext(XmlElement xmlElement) {
			// Only element children are read; text, comment and whitespace nodes are skipped, and
			// elements the reader maps to null are dropped.
			foreach (object node in xmlElement.ChildNodes) {
				XmlElement itemNode = node as XmlElement;
				if (itemNode != null) {
					AnalyticContextItem item = AnalyticContextItem.ReadFromXml(itemNode);
					if (item != null) {
						items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// The hash depends on item order, so the same items in a different order give a different
		/// hash.
		/// </summary>
		public void AddToHash(HashValueBuilder hash) {
			foreach (AnalyticContextItem item in items) {
				item.AddToHash(hash);
			}
		}

		public FragmentHoleBinder GetFragmentHoleBinder(Document document, BookmarkApplyContext applyContext) {
			FragmentHoleBinder holeBinder = new FragmentHoleBinder();
			// Hole ids are handed out in item order starting at 0, for example three items get ids
			// 0, 1 and 2. This keeps binding positional.
			long id = 0;
			foreach (AnalyticContextItem item in items) {
				FragmentHoleInfo fragmentHoleInfo = new FragmentHoleInfo(null) {Id = id++};
				holeBinder.Bind(fragmentHoleInfo, item.GetUntypedObjectToBind(document, applyContext));
			}
			return holeBinder;
		}

		/// <summary>
		/// The context is valid only when every item is valid, and an empty context counts as
		/// valid.
		/// </summary>
		public bool IsValid(Document document, BookmarkApplyContext applyContext) {
			foreach (AnalyticContextItem item in items) {
				if (!item.IsValid(document, applyContext)) {
					return false;
				}
			}
			return true;
		}

		public void WriteToXml(XmlWriter writer, string elementName) {
			writer.WriteStartElement(elementName);
			foreach (AnalyticContextItem item in items) {
				item.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}

		public void Accept(AnalyticItemVisitor visitor) {
			foreach (AnalyticContextItem item in items) {
				item.Accept(visitor);
			}
		}

		private readonly List<AnalyticContextItem> items = new List<AnalyticContextItem>();
	}
}
