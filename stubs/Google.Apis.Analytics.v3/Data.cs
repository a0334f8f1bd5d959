// A stand-in for the response classes of Google.Apis.Analytics.v3, written from the calls of the
// Google Analytics adapter: only the fields it reads, under their JSON names.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Analytics.v3.Data
{
    /// <summary>A Google Analytics account.</summary>
    public class Account
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
    }

    /// <summary>A page of accounts.</summary>
    public class Accounts : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Account> Items { get; set; }
        [JsonProperty("totalResults")] public virtual int? TotalResults { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A web property of an account.</summary>
    public class Webproperty
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("accountId")] public virtual string AccountId { get; set; }
    }

    /// <summary>A page of web properties.</summary>
    public class Webproperties : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Webproperty> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A view (profile) of a web property.</summary>
    public class Profile
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("accountId")] public virtual string AccountId { get; set; }
        [JsonProperty("webPropertyId")] public virtual string WebPropertyId { get; set; }
    }

    /// <summary>A page of views.</summary>
    public class Profiles : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Profile> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A segment that a report can be limited to.</summary>
    public class Segment
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("definition")] public virtual string Definition { get; set; }
    }

    /// <summary>A page of segments.</summary>
    public class Segments : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Segment> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A goal of a view.</summary>
    public class Goal
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("active")] public virtual bool? Active { get; set; }
    }

    /// <summary>A page of goals.</summary>
    public class Goals : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Goal> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A custom metric of a web property.</summary>
    public class CustomMetric
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("active")] public virtual bool? Active { get; set; }
    }

    /// <summary>A page of custom metrics.</summary>
    public class CustomMetrics : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<CustomMetric> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A custom dimension of a web property.</summary>
    public class CustomDimension
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("active")] public virtual bool? Active { get; set; }
    }

    /// <summary>A page of custom dimensions.</summary>
    public class CustomDimensions : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<CustomDimension> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A column (dimension or metric) of the reporting API, with its attributes.</summary>
    public class Column
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("attributes")] public virtual IDictionary<string, string> Attributes { get; set; }
    }

    /// <summary>The columns of the reporting API.</summary>
    public class Columns : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Column> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>A page of report rows.</summary>
    public class GaData : IDirectResponseSchema
    {
        [JsonProperty("rows")] public virtual IList<IList<string>> Rows { get; set; }
        [JsonProperty("totalResults")] public virtual int? TotalResults { get; set; }
        public virtual string ETag { get; set; }
    }
}
