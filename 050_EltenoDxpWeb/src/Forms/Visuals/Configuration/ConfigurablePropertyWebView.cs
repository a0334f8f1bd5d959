/*
 * Exposes one or more configurable visualization properties, possibly multi-selected across
 * several visualizations, to the web client as a single typed web view. The constructor wraps each
 * property tuple in a VisualProperty. It subscribes to each property's update event and change
 * trigger, builds one child axis tray view per axis key through AxisTrayAdapter, and adds
 * companion views chosen by the first property's invariant name. GetSettings serializes every
 * property's current state with its node id. Set and SetTransient push one serialized settings
 * string to every property inside a sticky transaction keyed by stickyGuid. Update and Error
 * events echo the last generation received from the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Typed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class ConfigurablePropertyWebView : TypedWebView<Document, IdInitSettings>, INamable
    {
        /// <summary>
        /// Pairs a property with handles to its node and axes, so that reads resolve nodes through
        /// the handles at call time rather than holding node references taken at construction.
        /// </summary>
        internal sealed class VisualProperty
        {
            internal VisualProperty(IConfigurableProperty property, bool shared, ConfigurableNodeMetadata nodeMetadata)
            {
                NodeMetadata = nodeMetadata;
                Shared = shared;
                Property = property;
                Handle = new DocumentNodeHandle<DocumentNode>(property.Node);
                // A property whose GetAxes returns null gets an empty map, so it contributes no
                // axis keys and no trays.
                AxisHandles = property.GetAxes()?.Select(kvp => (kvp.Key, new DocumentNodeHandle<Axis>(kvp.Value))).ToDictionary(kvp => kvp.Key, kvp => kvp.Item2) ?? new Dictionary<AxisTrayKey, DocumentNodeHandle<Axis>>();
            }
            internal IConfigurableProperty Property { get; }
            private Dictionary<AxisTrayKey, DocumentNodeHandle<Axis>> AxisHandles { get; }
            private DocumentNodeHandle<DocumentNode> Handle { get; }
            public bool Shared { get; }
            internal ConfigurableNodeMetadata NodeMetadata { get; }

            public Dictionary<AxisTrayKey, Axis> GetAxesMapping()
            {
                return AxisHandles.Select(kvp => (kvp.Key, kvp.Value.Node)).ToDictionary(kvp => kvp.Key, kvp => kvp.Node);
            }

            public List<AxisTrayKey> GetAxisKeys()
            {
                return AxisHandles.Select(kvp => kvp.Key).ToList();
            }
            public DocumentNode GetSnapshot()
            {
                return Handle.Node;
            }
        }
        /// <summary>
        /// Builds one axis tray view per axis key and backs each with a
        /// MultiSelectExpressionAdapter that merges that axis across all wrapped properties, so a
        /// single tray edits the axis of every selected visualization.
        /// </summary>
        internal sealed class AxisTrayAdapter
        {
            public event Action OnUpdate;
            private readonly Dictionary<AxisTrayKey, AxisTrayWebView> axisTrayWebViews = new Dictionary<AxisTrayKey, AxisTrayWebView>();
            private readonly UrlGeneratorFactory urlGeneratorFactory;
            private readonly VisualProperty[] visualProperties;
            internal AxisTrayAdapter(UrlGeneratorFactory urlGeneratorFactory, VisualProperty[] visualProperties)
            {
                this.urlGeneratorFactory = urlGeneratorFactory;
                this.visualProperties = visualProperties;
            }
            internal AxisTrayWebView CreateAxisTrayWebView(AxisTrayKey key)
            {
                // A null adapter, as for an empty property array, means no view is created for
                // this key.
                var adapter = CreateAdapter(visualProperties, key);
                if (adapter == null)
                {
                    return null;
                }
                // The factory passed as the third argument rebuilds the merged adapter from the
                // current axis handles whenever the view asks for one.
                var webvView = new AxisTrayWebView(adapter.Node, adapter, (_, _) => CreateAdapter(visualProperties, key));
                // Forwards tray updates so the owning view can resend the full tray list.
                webvView.OnUpdate += () => OnUpdate?.Invoke();
                webvView.LiveContainerBox = new Box(ContainmentModel.Dialog, null);
                webvView.LockContainerBox();
                webvView.ImageUrlGeneratorFactory = urlGeneratorFactory;
                webvView.AttachEventHandlers();
                webvView.IsInAuthorMode = true;
                webvView.IsLocatedInVisPropPanel = true;
                return webvView;
            }
            internal IEnumerable<AxisTrayWebView> CreateAxisTrayWebViews()
            {
                // Keys come from the first property only. Every other property must expose each of
                // these keys too, because CreateAdapter looks each one up with the dictionary
                // indexer.
                var axisKeys = visualProperties[0].GetAxisKeys();
                foreach (var key in axisKeys)
                {
                    var axisWebView = CreateAxisTrayWebView(key);
                    if (axisWebView != null)
                    {
                        // The map fills only while the returned sequence is being enumerated.
                        // Enumerating it a second time would call Add with keys already present
                        // and throw.
                        axisTrayWebViews.Add(key, axisWebView);
                        yield return axisWebView;
                    }
                }
            }
            /// <summary>
            /// Builds one expression adapter per property for the given axis, in property order,
            /// and merges them. GetTitle takes each adapter's visualization title, or an empty
            /// string when there is none.
            /// </summary>
            private static MultiSelectExpressionAdapter CreateAdapter(VisualProperty[] visualProperties, AxisTrayKey key)
            {
                var adapters = visualProperties.Select(p => p.GetAxesMapping()).Select(dict => AxisTrayWebView.CreateExpressionAdapter(dict[key])).ToArray();
                string GetTitle(IExpressionAdapter adapter)
                {
                    return adapter.Visualization?.Title ?? string.Empty;
                }
                // Returns null when there are no properties.
                if (adapters.Length != visualProperties.Length || adapters.Length == 0)
                {
                    return null;
                }
                return MultiSelectExpressionAdapter.Create(GetTitle, adapters);
            }
            /// <summary>
            /// Yields one Tray per tray view built so far, in dictionary order. The break ends the
            /// whole sequence at the first key that yields no adapter, rather than skipping only
            /// that key.
            /// </summary>
            internal IEnumerable<Tray> CreateTrays()
            {
                foreach (var entry in axisTrayWebViews)
                {
                    var axisKey = entry.Key;
                    var webView = entry.Value;
                    var adapter = CreateAdapter(visualProperties, axisKey);
                    if (adapter == null)
                    {
                        break;
                    }
                    var id = webView.Id;
                    Box containerBox = new Box(ContainmentModel.Dialog, null);
                    // Hides the slider when the merged adapter reports that its values are
                    // indeterminate.
                    var settings = new AxisTrayWebView.AxisTraySettings
                    {
                        SuppressSlider = adapter.IsIndeterminate
                    };
                    var settingsJson = AxisTrayWebView.CreateSettings(containerBox, out _, adapter, true, settings);
                    yield return new Tray(id, settingsJson.ToJson(), axisKey);

                }
            }
            /// <summary>
            /// Reads the dictionary, so it must be called after CreateAxisTrayWebViews has been
            /// enumerated, or it returns no triggers.
            /// </summary>
            internal IEnumerable<Trigger> GetTriggers()
            {
                return axisTrayWebViews.Select(kvp => kvp.Value.LiveAdapter.ModificationTrigger);
            }
        }
        /// <summary>
        /// Order matters here. visualProperties must exist before the tray adapter is built, and
        /// AddAxisTrayWebViews must run before GetTriggers so that tray triggers are included in
        /// the handler registered below.
        /// </summary>
        public ConfigurablePropertyWebView(Document document, params (IConfigurableProperty, bool, ConfigurableNodeMetadata)[] properties) : base(document, false)
        {
            visualProperties = properties.Select(prop => new VisualProperty(prop.Item1, prop.Item2, prop.Item3)).ToArray();
            properties.ForEach(prop =>
            {
                if (prop.Item1 is IUpdateEventRaiser o)
                {
                    o.UpdateEvent += UpdateEventHandler;
                }
            });
            stickyGuid = Guid.NewGuid();
            var triggers = new List<Trigger>();
            properties.ForEach(prop => triggers.Add(prop.Item1.GetOnChangeTrigger()));

            // The URL generator factory is read once here, so the tray views get whatever value it
            // has at construction.
            axisTrayAdapter = new AxisTrayAdapter(this.ImageUrlGeneratorFactory, visualProperties);
            // Any tray update rebuilds every tray and sends them all to the client.
            axisTrayAdapter.OnUpdate += () => TriggerEvent(Events.Trays, axisTrayAdapter.CreateTrays().ToArray());
            AddAxisTrayWebViews();
            triggers.AddRange(axisTrayAdapter.GetTriggers());

            // A change to any property or to any tray's expression raises OnChanged.
            AddEventHandler(OnChanged, triggers.ToArray());
            companionWebViews = AddCompanionWebViews();
        }
        /// <summary>
        /// The distinct search strings of all properties, joined with commas.
        /// </summary>
        string INamable.Name => string.Join(",", GetSearchStrings());
        private readonly AxisTrayAdapter axisTrayAdapter;
        private readonly VisualProperty[] visualProperties;
        /// <summary>
        /// The last generation sent by the client. Set and SetTransient write it, and the Update
        /// and Error events read it.
        /// </summary>
        private volatile int generation;
        /// <summary>
        /// Keys the sticky transaction. Successive edits run under the same key until Set replaces
        /// it.
        /// </summary>
        private Guid stickyGuid;
        /// <summary>
        /// While true, OnChanged raises no Update events. The flag is recomputed on every Set.
        /// </summary>
        private bool hasInvalidInput;
        private readonly CompanionWebView[] companionWebViews;
        private void AddAxisTrayWebViews()
        {
            foreach (var webView in axisTrayAdapter.CreateAxisTrayWebViews())
            {
                AddChild(webView);
            }
        }

        /// <summary>
        /// Only the type name, id and key of each companion view are kept, for the client's
        /// initialization data.
        /// </summary>
        private CompanionWebView[] AddCompanionWebViews()
        {
            // just take the first one for now
            var creator = GetCompanionCreator(visualProperties.First().Property.InvariantName);
            if (creator == null)
            {
                return Array.Empty<CompanionWebView>();
            }
            var webviews = creator(Model, visualProperties).ToArray();
            foreach (var webView in webviews)
            {
                AddChild(webView);
            }
            return webviews.Select(wv=> new CompanionWebView(wv.GetType().Name, wv.Id, wv.Key)).ToArray();
        }
        private static Func<Document, VisualProperty[], IEnumerable<ICompanionWebView>> GetCompanionCreator(PropertyInvariantName propertyInvariantName)
        {
            switch (propertyInvariantName)
            {
                case PropertyInvariantName.Axis:
                    return ScaleAxisConfigurationCompanions.Create;
                case PropertyInvariantName.Data:
                    return DataCardWebView.Create;
                case PropertyInvariantName.KpiYAxis:
                    return KpiYAxisConfigurationCompanions.Create;
                case PropertyInvariantName.KpiComparativeAxis:
                    return KpiComparativeAxisConfigurationCompanion.Create;
                default:
                    return null;
            }
        }
        private void UpdateEventHandler(object sender, EventArgs e)
        {
            OnChanged();
        }
        /// <summary>
        /// allAreShared is true when every property is shared, null when only some are, and false
        /// when none are. For example, two shared properties and one unshared property give null.
        /// GetMultiSelectId throws unless all properties share one id.
        /// </summary>
        public ConfigurableProperty GetInitializationSettings()
        {
            ProgressService.CurrentProgress.CheckCancel();
            var invariantName = visualProperties.First().Property.InvariantName;
            var multiSelectId = GetMultiSelectId();
            var axisTrays = axisTrayAdapter.CreateTrays().ToArray();
            var allAreShared = visualProperties.All(p => p.Shared) ? true : (visualProperties.Any(p => p.Shared) ? default(bool?) : false);
            // The settings are embedded with generation -1.
            return new ConfigurableProperty(Id, invariantName, multiSelectId, GetSettings(-1), companionWebViews, axisTrays, allAreShared);
        }
        internal static bool NotNull(object o) => o != null;
        /// <summary>
        /// Captures each property's JSON before setProperties runs, then compares it with the
        /// incoming settings after the first property strips its multi-select fields. A diff is
        /// logged for each property whose JSON changed. The comparison is against the incoming
        /// settings, not the values the properties hold afterwards.
        /// </summary>
        internal static void SetWithUserActionLogging((IConfigurableProperty, IconIdentifier)[] properties, Action setProperties, SettingsWithUserAction settings)
        {
            var previousSettingsArray = GetSettingsAsJson(properties.Select(p => p.Item1));

            setProperties();

            LogUserAction();
            void LogUserAction()
            {
                var newSettings = properties[0].Item1.StripMultiSelectProperties(settings.Settings);
                for (int i = 0; i < previousSettingsArray.Length; i++)
                {
                    (var property, var iconIdentifier) = properties[i];
                    var diff = CreateDiffBundle(previousSettingsArray[i], newSettings, property);
                    if (diff != default)
                    {
                        // A verbatim string, so it holds the six-character JSON escape for an
                        // apostrophe. The log gets a literal apostrophe instead.
                        var quote = @"\u0027";
                        var diffToLog = diff.ToJson().Replace(quote, "\'");
                        var typeId = iconIdentifier.TypeId;
                        AnalysisApplication.LogAction(AnalysisAction.ConfigureVisualizationPropertyInPanel, true, $"{typeId} - {property.InvariantName}", diffToLog, settings.UserAction.ToString());
                    }
                }
            }
            string[] GetSettingsAsJson(IEnumerable<IConfigurableProperty> props)
            {
                return props.Select(prop => prop.GetJson(prop.Node)).ToArray();
            }
            JsonBundle CreateDiffBundle(string previousSettings, string newSettings, IConfigurableProperty property)
            {
                var oldSettingsBundle = JsonBundle.Deserialize(previousSettings);
                var newSettingsBundle = JsonBundle.Deserialize(newSettings);
                // Identical serializations return default, so nothing is logged for that property.
                if (oldSettingsBundle.ToJson() == newSettingsBundle.ToJson())
                {
                    return default;
                }
                var diff = JsonBundle.Compare(oldSettingsBundle, newSettingsBundle);
                // With three properties selected, each logged diff names the type ids of the other
                // two under multiSelectWith.
                var otherChangedProperties = properties.Where(prop => prop.Item1 != property).Select(prop => prop.Item2.TypeId).ToList();
                if (otherChangedProperties.Any())
                {
                    diff.Add("multiSelectWith", string.Join(",", otherChangedProperties));
                }
                return diff;
            }
        }

        public override string InitializationFunction => default;

        public override IdInitSettings InitializationArg => default;

        /// <summary>
        /// Taken from the first property without the consistency check that GetMultiSelectId
        /// performs.
        /// </summary>
        internal string MultiSelectId => visualProperties.First().Property.MultiSelectId;

        /// <summary>
        /// Applies settings during continuous edits without logging and without checking for
        /// invalid input. Because the guid is kept, these edits join the same sticky transaction as
        /// the next Set.
        /// </summary>
        [Modify]
        public void SetTransient(SettingsWithGeneration settings)
        {
            generation = settings.Generation;
            Model.Transactions.ExecuteStickyTransaction(stickyGuid, () => SetProperties(settings.Settings));
        }

        [Modify]
        public void Set(SettingsWithUserAction settings)
        {
            // Stored first so that any Update raised while the properties change carries the new
            // generation.
            generation = settings.Generation;
            SetWithUserActionLogging(visualProperties.Select(prop => (prop.Property, prop.NodeMetadata.IconIdentifier)).ToArray(), () =>
            {
                (string newSettings, bool error)[] newSettingsWithError = default;
                Model.Transactions.ExecuteStickyTransaction(stickyGuid,
                    () =>
                    {
                        newSettingsWithError = SetProperties(settings.Settings);
                        // Set inside the transaction, so the flag is already current when change
                        // triggers reach OnChanged.
                        hasInvalidInput = newSettingsWithError.Any(item => item.error);
                    });
                if (hasInvalidInput)
                {
                    // The Error event carries each property's resulting settings alongside its
                    // node id, in property order.
                    var settings = newSettingsWithError.Select(item => item.newSettings).ToArray();
                    var nodeIds = visualProperties.Select(p => p.NodeMetadata.Id).ToArray();
                    var errorEvent = new ErrorEvent(settings, nodeIds);
                    var errorWithGeneration = new ErrorWithGeneration(generation, errorEvent);
                    TriggerEvent(Events.Error, errorWithGeneration);
                }
            }, settings);
            // A fresh guid makes the next edit start a new sticky transaction instead of merging
            // into this committed one.
            stickyGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Every property receives the same serialized string. The results come back in property
        /// order.
        /// </summary>
        private (string newSettings, bool error)[] SetProperties(string serializedSettings)
        {
            return visualProperties.Select(prop => prop.Property.Set(serializedSettings)).ToArray();
        }

        /// <summary>
        /// The client's generation is echoed back unchanged. The settings array drops properties
        /// whose snapshot node is null, while nodeIds lists every property, so the two arrays can
        /// differ in length.
        /// </summary>
        [Synchronized]
        [Read]
        public SettingsWithGeneration GetSettings(int generation)
        {
            JsonBundle GetSettingsWithIds()
            {
                return new JsonBundle().Add("settings", visualProperties.Select(GetDto).Where(NotNull).ToArray()).Add("nodeIds", visualProperties.Select(p => p.NodeMetadata.Id));
            }
            object GetDto(VisualProperty prop)
            {
                var node = prop.GetSnapshot();
                if (node == null)
                {
                    return default;
                }
                return prop.Property.Get(node);
            }
            return new SettingsWithGeneration(generation, GetSettingsWithIds().ToJson());
        }

        /// <summary>
        /// Unlike OnChanged, this raises Update even while hasInvalidInput is set.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            TriggerEvent(Events.Update, new UpdateEvent(generation));
        }

        /// <summary>
        /// Unhooks the handlers added in the constructor and disposes each property that implements
        /// IDisposable, after the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            visualProperties.ForEach(visualProperty =>
            {
                if (visualProperty.Property is IUpdateEventRaiser o)
                {
                    o.UpdateEvent -= UpdateEventHandler;
                }
                if (visualProperty.Property is IDisposable d)
                {
                    d.Dispose();
                }
            });
        }

        /// <summary>
        /// Duplicates collapse in the set. Ids "a" and "a" return "a", while "a" and "b", or no
        /// properties at all, throw.
        /// </summary>
        private string GetMultiSelectId()
        {
            var multiSelectIds = new Set<string>(visualProperties.Select(prop => prop.Property.MultiSelectId));
            if (multiSelectIds.Count != 1)
            {
                throw ExceptionHelper.InvalidOperation("Expect properties with a single multi select id.");
            }
            return multiSelectIds.First();
        }
        private List<string> GetSearchStrings()
        {
            return new Set<string>(visualProperties.SelectMany(prop => prop.Property.GetSearchStrings(prop.GetSnapshot()))).ToList();
        }

        /// <summary>
        /// Suppressed after a Set that produced invalid input, so the client keeps the input it
        /// showed instead of receiving a refresh.
        /// </summary>
        private void OnChanged()
        {
            if (hasInvalidInput)
            {
                return;
            }
            TriggerEvent(Events.Update, new UpdateEvent(generation));
        }
        /// <summary>
        /// The event names are the strings the client listens for.
        /// </summary>
        [TypedEvents]
        public static class Events
        {
            public static readonly TypedEvent<UpdateEvent> Update = new TypedEvent<UpdateEvent>("Update");
            public static readonly TypedEvent<ErrorWithGeneration> Error = new TypedEvent<ErrorWithGeneration>("Error");
            public static readonly TypedEvent<Tray[]> Trays = new TypedEvent<Tray[]>("Trays");
        }
    }
}
