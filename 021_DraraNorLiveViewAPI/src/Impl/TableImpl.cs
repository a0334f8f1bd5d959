/*
 * Wraps one table entry from a describe-tables response as an ITable. The constructor translates
 * its schema, key field names and per-field semantic interpretations once. Capabilities, query
 * languages, the verbose description and the comparators are computed on first access and cached
 * in fields, with no locking. Blank capability and language strings fall back to shared static
 * default sets. Publisher requests go to the owning web-service connection along with this table.
 */
namespace DraraNor.LiveView.API.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    using DraraNor.SB;
    using DraraNor.SB.Util;

    internal class TableImpl : ITable
    {
        private static ISet<TableCapability> DEFAULT_CAPS = new HashSet<TableCapability>();
        /// <summary>
        /// Default query languages when the response names none: the LiveView query language only.
        /// </summary>
        private static ISet<LiveViewQueryLanguage> DEFAULT_LANGS = new HashSet<LiveViewQueryLanguage>(new LiveViewQueryLanguage[]
            {
                LiveViewQueryLanguage.LIVEVIEW
            });

        /// <summary>
        /// Fills the default capability set used by every table whose response lists no
        /// capabilities: SNAPSHOT, CONTINUOUS, ALERTS_RULES and DELETE.
        /// </summary>
        static TableImpl()
        {
            DEFAULT_CAPS.Add(TableCapability.SNAPSHOT);
            DEFAULT_CAPS.Add(TableCapability.CONTINUOUS);
            DEFAULT_CAPS.Add(TableCapability.ALERTS_RULES);
            DEFAULT_CAPS.Add(TableCapability.DELETE);
        }

        /// <summary>
        /// Used by the one-argument GetTablePublisher: a buffer of one tuple, flushed every 250
        /// milliseconds.
        /// </summary>
        int PUBLISH_BUFFER_SIZE_DEFAULT = 1;
        TimeSpan PUBLISH_INTERVAL_DEFAULT = TimeSpan.FromMilliseconds(250);

        private readonly responseDescribetablesTable tbl;

        private string verboseDescription;

        private Schema schema;
        private IList<Schema.Field> allFields;
        private IList<Schema.Field> publicFields;
        private ISet<TableCapability> caps;
        private ISet<LiveViewQueryLanguage> querylangs;
        private IList<Schema.Field> keyFields;
        private IDictionary<Schema.Field, TupleFieldComparator> comparators;
        private readonly LiveViewConnectionWebServiceImpl connection;

        public TableImpl(responseDescribetablesTable t, LiveViewConnectionWebServiceImpl conn)
        {
            this.connection = conn;
            this.tbl = t;
            // The schema is translated twice. The version built with true backs allFields and key
            // field lookup. The version built with false backs publicFields, which is what Fields
            // returns.
            this.schema = Util.XlateSchema(this.Name, this.tbl.schema, this.tbl.schemaxml, true);
            this.allFields = new List<Schema.Field>(this.schema.Fields);

            this.publicFields = new List<Schema.Field>(Util.XlateSchema(this.Name, this.tbl.schema, this.tbl.schemaxml, false).Fields);

            string[] kf = new string[]{ };
            // Key fields come from the XML schema only when it is present and lists at least one
            // name. Otherwise the table has an empty key list.
            if (this.tbl.schemaxml != null && this.tbl.schemaxml.keyFields.Length != 0)
            {
                kf = this.tbl.schemaxml.keyFields;
            }
            this.keyFields = new List<Schema.Field>(kf.Length);
            foreach (string s in kf)
            {
                // Each key name is resolved against the full schema, so the key list keeps the
                // server's order of names.
                this.keyFields.Add(this.schema.GetField(s));
            }

            this.SemanticInterpretations = new Dictionary<string, IList<SemanticInterpretation>>();
            if (t.tablesemanticinterpretation != null)
            {
                foreach (fieldinterpretationtype f in t.tablesemanticinterpretation)
                {
                    List<SemanticInterpretation> l = new List<SemanticInterpretation>(f.semanticinterpretation.Length);
                    // Dictionary.Add throws ArgumentException if the response repeats a field
                    // name. Each raw interpretation string is wrapped unchanged in a
                    // SemanticInterpretation.
                    this.SemanticInterpretations.Add(f.fieldname, l);
                    foreach (string i in f.semanticinterpretation)
                    {
                        var altValue = new SemanticInterpretation();
                        altValue.Raw = i;
                        l.Add(altValue);
                    }
                }
            }
        }
        private IDictionary<Schema.Field, TupleFieldComparator> Comparators
        {
            get
            {
                if (this.comparators == null)
                {
                    // Built on first access from the key fields and then reused.
                    this.comparators = TupleFieldComparatorRegistry.createComparators(this.keyFields);
                }
                return this.comparators;
            }
        }

        public override String ToString()
        {
            return Name;
        }

        public String ToString(Boolean includeFieldNames)
        {
            if (!includeFieldNames)
            {
                return Name;
            }
            // The verbose form is built once and cached, for example "Trades { id, price }". It
            // uses the public fields only, not internal ones.
            if (this.verboseDescription == null)
            {
                IList<Schema.Field> fields = this.GetFields();
                StringBuilder sb = new StringBuilder();
                sb.Append(Name);
                sb.Append(" { ");
                for (int i = 0; i < fields.Count; i++)
                {
                    if (i != 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(fields[i].Name);
                }
                sb.Append(" }");
                this.verboseDescription = sb.ToString();
            }
            return this.verboseDescription;
        }

        public string Name { get { return this.tbl.id; } set { } }

        public string Description { get { return this.tbl.description; } set {} }

        public string ShortDescription { get { return this.tbl.shortdescription; } set { } }

        public string Group { get { return this.tbl.group; } set { } }

        public ISet<TableCapability> Capabilities
        {
            get
            {
                if (this.caps == null)
                {
                    // A blank capabilities string yields DEFAULT_CAPS itself, the static set
                    // shared by all tables, not a copy.
                    this.caps = this.ParseEnum<TableCapability>(this.tbl.capabilities, DEFAULT_CAPS);
                }
                return this.caps;
            }
        }

        public ISet<LiveViewQueryLanguage> QueryLanguages
        {
            get
            {
                if (this.querylangs == null)
                {
                    this.querylangs = this.ParseEnum<LiveViewQueryLanguage>(this.tbl.querylanguages, DEFAULT_LANGS);
                }
                return this.querylangs;
            }
        }

        public IList<Schema.Field> Fields {
            get {
                return this.GetFields(false);
            }
        }

        public IList<Schema.Field> GetFields()
        {
            return this.Fields;
        }

        public IList<Schema.Field> GetFields(bool includeInternal)
        {
            if (includeInternal)
            {
                return this.allFields;
            }
            return this.publicFields;
        }

        public ReadOnlyCollection<Schema.Field> GetKeyFields()
        {
            return this.KeyFields;
        }

        public ReadOnlyCollection<Schema.Field> KeyFields {
            get {
                // Each call returns a new read-only wrapper over the same internal list. No fields
                // are copied.
                return (this.keyFields as List<Schema.Field>).AsReadOnly();
            }
        }

        public ITablePublisher GetTablePublisher(string publisherName)
        {
            return GetTablePublisher(publisherName, PUBLISH_BUFFER_SIZE_DEFAULT, PUBLISH_INTERVAL_DEFAULT);
        }

        public ITablePublisher GetTablePublisher(string publisherName, int bufferSize, TimeSpan flushInterval)
        {
            // The connection creates the publisher. This table only supplies itself and the
            // settings.
            return connection.GetTablePublisher(this, publisherName, bufferSize, flushInterval);
        }
        public IDictionary<String, IList<SemanticInterpretation>> SemanticInterpretations { get; private set; }


        /// <summary>
        /// Splits the comma-separated text, trims each token and parses it case-sensitively as a
        /// member name of T. Tokens that fail to parse are silently dropped. For example,
        /// "SNAPSHOT, CONTINUOUS,FOO" gives {SNAPSHOT, CONTINUOUS}. If every token fails, the
        /// result is an empty set, not the defaults.
        /// </summary>
        private ISet<T> ParseEnum<T>(String csvValues, ISet<T> defaultValues)
        {
            if (String.IsNullOrWhiteSpace(csvValues))
            {
                return defaultValues;
            }

            ISet<T> ret = new HashSet<T>();
            foreach (string s in csvValues.Split(','))
            {
                if (!String.IsNullOrWhiteSpace(s))
                {
                    try
                    {
                        // Enum.Parse also accepts numeric strings, so a token such as "1" maps to
                        // the member with that value.
                        ret.Add((T)Enum.Parse(typeof(T), s.Trim()));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ret;
        }
     }
}
