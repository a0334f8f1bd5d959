/*
 * Adapts a property typed by a model node (TModel) and a settings object (TDto) to the untyped
 * IConfigurableProperty interface. The untyped members cast the incoming DocumentNode to TModel,
 * so a node of another type throws InvalidCastException. String settings go through JSON:
 * Set(string) deserializes the JSON into TDto with Newtonsoft, calls the subclass's typed Set, and
 * serializes the returned settings along with the modified flag.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using NSUtil = System.ValueTuple<string, bool>;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    internal abstract class ConfigurableProperty<TModel, TDto>: IConfigurableProperty
        where TModel : DocumentNode
        where TDto : IJsonable
    {
        protected ConfigurableProperty(TModel model) => Node = model;

        public TModel Node { get; }

        DocumentNode IConfigurableProperty.Node => Node;

        /// <summary>
        /// By default, multi-selection groups properties by the text of their invariant name.
        /// </summary>
        public virtual string MultiSelectId => InvariantName.ToString();
        public virtual Dictionary<AxisTrayKey, Axis> GetAxes() => null;
        public abstract PropertyInvariantName InvariantName { get; }
        public abstract TDto Get(TModel modelSnapshot);

        public string GetJson(DocumentNode documentNode) =>
            Get((TModel)documentNode).ToJson();

        object IConfigurableProperty.Get(DocumentNode documentNode) =>
            Get((TModel)documentNode);

        public abstract Trigger GetOnChangeTrigger();

        IEnumerable<string> IConfigurableProperty.GetSearchStrings(DocumentNode documentNode) =>
            GetSearchStrings((TModel)documentNode);

        public abstract IEnumerable<string> GetSearchStrings(TModel modelSnapshot);
        public abstract (TDto, bool) Set(TDto settings);

        public NSUtil Set(string json)
        {
            var (settings, isModified) = Set(DeserializeSettings(json));
            return (settings.ToJson(), isModified);
        }

        /// <summary>
        /// Round-trips the JSON through TDto, so the result holds only what TDto keeps.
        /// </summary>
        public string StripMultiSelectProperties(string json) =>
            DeserializeSettings(json)
                .ToJson();

        private static TDto DeserializeSettings(string json) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<TDto>(json);
    }
}
