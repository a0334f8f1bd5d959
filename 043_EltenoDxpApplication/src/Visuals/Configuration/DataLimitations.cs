/*
 * Describes the data limitations of a visual as JSON-mapped objects: a DataLimitations root holds
 * marking and filter containers plus an optional marking relation, where clause, when clause and
 * operation. WhenClauseItem extends a DataLimitationItem with from and to expressions on a column.
 * Each class converts itself with Newtonsoft.Json, so the JsonProperty names are the wire format.
 * Members marked NullValueHandling.Ignore drop out of the output when null, while the rest are
 * written even as null.
 */
using System;
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "DataLimitations")]
    internal class DataLimitations : Internal.IJsonable
    {
        /// <summary>
        /// Newtonsoft.Json calls this constructor when reading, since there is no parameterless
        /// one. markings and filters are the required arguments and are always written, as null if
        /// null was passed; the other four default to null and are then left out of the JSON.
        /// </summary>
        public DataLimitations(DataLimitationsContainer markings, DataLimitationsContainer filters, MarkingsRelations? markingsRelation = null, DataLimitationItem whereClause = null, WhenClauseItem whenClause = null, DataLimitationsOperation? operation = null)
        {
            this.Markings = markings;
            this.Filters = filters;
            this.MarkingsRelation = markingsRelation;
            this.WhereClause = whereClause;
            this.WhenClause = whenClause;
            this.Operation = operation;
        }

        [JsonProperty("markings")]
        public DataLimitationsContainer Markings { get; set; }

        [JsonProperty("filters")]
        public DataLimitationsContainer Filters { get; set; }

        [JsonProperty("markingsRelation", NullValueHandling = NullValueHandling.Ignore)]
        public MarkingsRelations? MarkingsRelation { get; set; }

        [JsonProperty("whereClause", NullValueHandling = NullValueHandling.Ignore)]
        public DataLimitationItem WhereClause { get; set; }

        [JsonProperty("whenClause", NullValueHandling = NullValueHandling.Ignore)]
        public WhenClauseItem WhenClause { get; set; }

        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public DataLimitationsOperation? Operation { get; set; }

        /// <summary>
        /// Serializes the runtime object, so a subclass instance's own members are included too;
        /// with default settings the output is compact, with no indentation.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DataLimitations FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DataLimitations>(json);
        }

    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "DataLimitationItem")]
    internal class DataLimitationItem : Internal.IJsonable
    {
        public DataLimitationItem(string title, string mergeKey, DataLimitationIcon icon, LimitationTypes limitationType, Guid? id = null, bool? isSelected = null, bool? isFakeItem = null)
        {
            this.Title = title;
            this.MergeKey = mergeKey;
            this.Icon = icon;
            this.LimitationType = limitationType;
            this.Id = id;
            this.IsSelected = isSelected;
            this.IsFakeItem = isFakeItem;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("icon")]
        public DataLimitationIcon Icon { get; set; }

        [JsonProperty("limitationType")]
        public LimitationTypes LimitationType { get; set; }

        /// <summary>
        /// A computed constant, written as the JSON string "true" rather than a boolean on every
        /// item; it has no setter, so an incoming value is ignored when reading JSON back.
        /// </summary>
        [JsonProperty("shouldSyncWhenItemMissing")]
        public string ShouldSyncWhenItemMissing => "true";

        /// <summary>
        /// Id, IsSelected and IsFakeItem are nullable so that an item built without them yields
        /// JSON with none of those three keys. Such an item writes only title, mergeKey, icon,
        /// limitationType and shouldSyncWhenItemMissing.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Id { get; set; }

        [JsonProperty("isSelected", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSelected { get; set; }

        [JsonProperty("isFakeItem", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFakeItem { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static DataLimitationItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DataLimitationItem>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "DataLimitationIcon")]
    internal class DataLimitationIcon : Internal.IJsonable
    {
        public DataLimitationIcon(string name, string color = null)
        {
            this.Name = name;
            this.Color = color;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static DataLimitationIcon FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DataLimitationIcon>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "WhenClauseItem")]
    internal class WhenClauseItem : DataLimitationItem, Internal.IJsonable
    {
        /// <summary>
        /// Passes the seven shared item arguments to the DataLimitationItem constructor first, then
        /// stores the clause's own expressions and column Guid, which is non-nullable and so always
        /// written.
        /// </summary>
        public WhenClauseItem(string fromExpression, string toExpression, Guid columnId, string title, string mergeKey, DataLimitationIcon icon, LimitationTypes limitationType, Guid? id = null, bool? isSelected = null, bool? isFakeItem = null)
        : base(title, mergeKey, icon, limitationType, id, isSelected, isFakeItem)
        {
            this.FromExpression = fromExpression;
            this.ToExpression = toExpression;
            this.ColumnId = columnId;
        }

        [JsonProperty("fromExpression")]
        public string FromExpression { get; set; }

        [JsonProperty("toExpression")]
        public string ToExpression { get; set; }

        [JsonProperty("columnId")]
        public Guid ColumnId { get; set; }

        /// <summary>
        /// Hides the base ToJson; because the class lists Internal.IJsonable again, calls through
        /// that interface reach this method.
        /// </summary>
        public new string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// DataLimitationItem.FromJson on the same text would build a plain item and drop
        /// fromExpression, toExpression and columnId; this hiding version builds the subclass.
        /// </summary>
        public new static WhenClauseItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WhenClauseItem>(json);
        }
    }
}
