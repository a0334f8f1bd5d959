/*
 * Builds the companion web views for a set of scale axis properties, plus the collection and view
 * types behind the scale lists. Create yields nothing unless every property is axis formatting;
 * otherwise it yields a formatting view, three scale identifier list views (far-docked,
 * near-docked, unconfigured) and a label rendering view, in that order. ScaleAxisFormattingWebView
 * points each axis's formatter getter and setter at itself and opens the formatting dialog on
 * request. ScaleIdentifierCollectionWebView pages and searches a ScaleIdentifierCollection, raises
 * its Update event when any underlying axis configuration changes, and detaches its handlers on
 * dispose.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Configuration;
	using Elteno.Dxp.Application.Visuals.Configuration.Axes;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Data.FormattingControl;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Web.Typed;

	internal static class ScaleAxisConfigurationCompanions
	{
		internal static IEnumerable<ICompanionWebView> Create(Document document, ConfigurablePropertyWebView.VisualProperty[] properties)
		{
			// A single non-axis property cancels the whole set, so mixed selections get no
			// companions; an empty array passes this check and still yields every view.
			if (properties.Any(prop => !(prop.Property is IAxisFormatting)))
			{
				yield break;
			}

			IAxisFormatting[] axis = properties.Select(prop => prop.Property).OfType<IAxisFormatting>().ToArray();

			yield return new ScaleAxisFormattingWebView(document, axis);

			// Only properties that are ScaleAxisConfiguration feed the identifier lists; if there
			// are none, all three collections share an empty array.
			ScaleAxisConfiguration[] scaleAxisConfigurations = properties.Select(prop => prop.Property).OfType<ScaleAxisConfiguration>().ToArray();
			// The Far dock pairs with the right-hand position control and the Near dock with the
			// left-hand one.
			yield return new ScaleIdentifierCollectionWebView(document, new DockedScaleIdentifierCollection(ScaleDock.Far, scaleAxisConfigurations), WebViewKey.ScalePositionControlRight);
			yield return new ScaleIdentifierCollectionWebView(document, new DockedScaleIdentifierCollection(ScaleDock.Near, scaleAxisConfigurations), WebViewKey.ScalePositionControlLeft);
			yield return new ScaleIdentifierCollectionWebView(document, new UnConfiguredScaleIdentifierCollection(scaleAxisConfigurations), WebViewKey.AddIndividualScaleControl);

			yield return new LabelRenderingWebView(document, WebViewKey.LabelRendering);
		}
	}

	internal class ScaleAxisFormattingWebView : AxisFormattingWebView
	{
		private readonly IAxisFormatting[] scaleAxisConfigurations;

		public ScaleAxisFormattingWebView(Document document, params IAxisFormatting[] scaleAxisConfigurations)
			: base(document)
		{
			this.scaleAxisConfigurations = scaleAxisConfigurations;

			// The delegates are assigned, not added, so the most recently constructed view handles
			// formatter lookups for these axes.
			scaleAxisConfigurations.ForEach(conf =>
			{
				conf.GetFormatter = this.GetFormatter;
				conf.SetFormatter = this.SetFormatter;
			});
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			if (method.EqualsOrdinal("ShowFormattingDialog"))
			{
				ShowFormattingSettings showFormattingSettings = ShowFormattingSettings.FromJson(args);

				// First throws if no axis has the node id sent in the request arguments.
				IAxisFormatting axis = scaleAxisConfigurations.First(configuration => configuration.Node.DocumentNodeId == showFormattingSettings.NodeId);
				// Every selected axis goes to the dialog, not only the one matched by node id.
				ScaleAxisBase[] scaleAxes = scaleAxisConfigurations.Select(axisConfiguration => axisConfiguration.ScaleAxis).ToArray();
				FormattingNode formattingNode = axis.GetFormattingNode(showFormattingSettings.Key);
				CategoryKey categoryKey = axis.MergeKeyToCategoryKey(showFormattingSettings.MergeKey);
				// A merge key with no category key ends the request silently, and a null
				// formatting node below does the same.
				if (categoryKey == null)
				{
					return;
				}

				if (formattingNode != null)
				{
					formattingNode.ShowFormattingDialog(CreateFormattingWebView, this.GetFormatter, categoryKey, scaleAxes);
				}

				return;
			}

			// Method names other than ShowFormattingDialog fall through to the base handler.
			base.InvokeModifyImpl(method, args);
		}
	}

	internal abstract class ScaleIdentifierCollection
	{
		protected ScaleIdentifierCollection(ScaleAxisConfiguration[] scaleAxisConfigurations)
		{
			this.ScaleAxisConfigurations = scaleAxisConfigurations;
		}

		protected ScaleAxisConfiguration[] ScaleAxisConfigurations
		{
			get;
		}

		public void AddUpdateHandlers(EventHandler handler)
		{
			this.ScaleAxisConfigurations.ForEach(scale => scale.UpdateEvent += handler);
		}

		public Trigger GetOnChangeTrigger()
		{
			// Merges each configuration's change trigger into one composite, so a change to any
			// axis fires it.
			return Trigger.CreateCompositeTrigger(this.ScaleAxisConfigurations.Select(c => c.GetOnChangeTrigger()).ToArray());
		}

		public void RemoveUpdateHandlers(EventHandler handler)
		{
			this.ScaleAxisConfigurations.ForEach(scale => scale.UpdateEvent -= handler);
		}

		/// <summary>
		/// Counts scale identifiers that match the search pattern; the default empty pattern is
		/// passed straight to the override.
		/// </summary>
		public abstract int GetCount(string searchPattern = "");

		public abstract ScaleIdentifier[] GetSlice(int startIndex, int count, string searchPattern);


		protected class NamedCategoryKey : Elteno.Dxp.Data.Collections.INamable
		{
			public NamedCategoryKey (CategoryKey categoryKey, string name)
			{
				this.Name = name;
				this.CategoryKey = categoryKey;
			}

			public CategoryKey CategoryKey { get; }
			public string Name { get; }
		}
	}

	internal class ScaleIdentifierCollectionWebView : TypedWebView<Document, ScaleIdentifierCollectionWebView.InitArgs>, ICompanionWebView
	{
		private readonly ScaleIdentifierCollection scaleIdentifiers;
		private readonly WebViewKey webViewKey;

		public ScaleIdentifierCollectionWebView(Document document, ScaleIdentifierCollection scaleIdentifiers, WebViewKey webViewKey)
			: base(document, false)
		{
			this.scaleIdentifiers = scaleIdentifiers;
			this.webViewKey = webViewKey;
			// There are two refresh paths, the composite trigger and the direct UpdateEvent
			// subscriptions below, and both end in UpdateCount.
			this.AddEventHandler(() => this.UpdateCount(null, null), scaleIdentifiers.GetOnChangeTrigger());

			this.scaleIdentifiers.AddUpdateHandlers(this.UpdateCount);
		}

		public override InitArgs InitializationArg => new InitArgs(this.Id);

		public override string InitializationFunction => null;

		public WebViewKey Key => webViewKey;

		[Read]
		[Synchronized(null, null, null)]
		public Slice GetSlice(RemoteSearchHandle searchHandle, int startIndex, int count)
		{
			ScaleIdentifier[] slice = this.scaleIdentifiers.GetSlice(startIndex, count, searchHandle.SearchPattern);
			// A null slice from the collection is returned as null rather than as an empty Slice.
			if (slice == null)
			{
				return null;
			}

			return new Slice { Items = slice };
		}

		[Read]
		[Synchronized(null, null, null)]
		public RemoteSearchHandle Search(string searchPattern = "")
		{
			// The handle carries the pattern and its match count; GetSlice later reads the pattern
			// back from it.
			return new RemoteSearchHandle { SearchPattern = searchPattern, Count = this.scaleIdentifiers.GetCount(searchPattern) };
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribing before base disposal stops the axis configurations from keeping a
			// reference to this view.
			this.scaleIdentifiers.RemoveUpdateHandlers(this.UpdateCount);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Left empty because refreshes reach the client through the Update event instead.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		private void UpdateCount(object sender, EventArgs e)
		{
			// The sender and arguments are ignored; the client is only told to fetch its count and
			// slices again.
			this.TriggerEvent(Events.Update);
		}

		[TypedEvents]
		public static class Events
		{
			public static readonly TypedEvent Update = new TypedEvent("Update");
		}

		public sealed class Slice
		{
			public ScaleIdentifier[] Items { get; set; }
		}

		public class InitArgs
		{
			public InitArgs(Guid id)
			{
				this.Id = id;
			}

			public Guid Id { get; set; }
		}
	}
}
