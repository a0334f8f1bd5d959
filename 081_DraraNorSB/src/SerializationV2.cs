/*
 * Converts tuples, schemas, data-type descriptions and function values to and from JSON text,
 * using plain dictionaries, lists and scalar values as the in-between form that Newtonsoft.Json
 * serializes or that JSONTokenToObject produces after parsing. Each field is converted by a
 * per-DataType JSONFunctions object held in the shared static converters registry, which the
 * static constructor fills before any conversion runs. Nested types recurse through the same
 * registry: a list converts its elements, a tuple field converts its sub-tuple, and a function
 * writes its environment tuple and schema. Reading back needs the recipient's schema or
 * CompleteDataType, because the JSON carries only names and values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraraNor.SB
{

    /// <summary>
    /// Static entry points for JSON conversion; callers either work on JSON text or on the
    /// intermediate dictionary form, and failures inside field conversion are rethrown as
    /// DraraNorJSONException with the field name attached.
    /// </summary>
    public class JSONUtil
    {
        /// <summary>
        /// Bit flags, so values may be combined with | and are tested with &amp; against the bit.
        /// </summary>
        [Flags]
        public enum Options : uint
        {
            None = (uint)0x0,
            /// <summary>
            /// Read by TupleToJSON: a null field is then written as an explicit JSON null instead
            /// of being left out of the object.
            /// </summary>
            IncludeNulls = (uint)0x1,
            /// <summary>
            /// Each value in its type's own JSON form (the layout every converter writes); null
            /// fields are left out.
            /// </summary>
            TYPED = (uint)0x2
        }

        /// <summary>
        /// Builds the field-name map with TupleToJSON and then serializes it, so the options only
        /// affect which fields and forms end up in the map.
        /// </summary>
        public static String TupleToJSONString(Tuple tuple, Options options)
        {
            return ObjectToJSONString(TupleToJSON(tuple, options));
        }

        /**
         * Given a JSON string and a tuple, set the tuple's field values from the JSON string.
         */
        public static void TupleFromJSONString(Tuple tuple, String json, Boolean strict)
        {
            // Parsing first turns JObjects into dictionaries, because SetTuple only recognises
            // IDictionary and IEnumerable inputs; the result may be an object keyed by field name
            // or an array in schema order.
            Object obj = JSONTokenToObject(JToken.Parse(json));
            // Any schema field missing from a JSON object makes the field lookup throw, and that
            // exception is wrapped with the field name.
            SetTuple(tuple, obj, strict);
        }

        public static String ObjectToJSONString(Object obj)
        {
            // Serializes the dictionaries, lists and scalars built by the *ToJSON methods into
            // JSON text.
            return JsonConvert.SerializeObject(obj);
        }

        public static Object ObjectFromJSONString< T >(String json, T t)
        {
            // The target type comes from T; the second argument only lets the compiler infer it.
            return JsonConvert.DeserializeObject<T>(json);
        }

        internal static Object FunctionToJSON(Function func, Options options)
        {
            // A coerced function is written as a wrapper around its basic form, so the two layouts
            // differ at the top level.
            if (!func.IsCoerced)
            {
                return WriteBasicFunctionToJSON(func, options);
            }
            else
            {
                return WriteCoercedFunctionToJSON(func, options);
            }
        }

        /// <summary>
        /// Expects the dictionary form from JSONTokenToObject; cdt becomes the type of the returned
        /// function.
        /// </summary>
        internal static Function JSONToFunction(CompleteDataType cdt, Object jsonObject)
        {
            IDictionary<string, object> dict;

            try
            {
                dict = (IDictionary<string, object>)jsonObject;
            }
            catch (Exception e)
            {
                throw new DraraNorJSONException(
                    String.Format("Could not deserialize function from JSON (Unexpected data type {0})", jsonObject.GetType()), e);
            }

            // The reader is chosen by key presence alone, matching WriteCoercedFunctionToJSON,
            // which is the only writer here that adds "inner".
            if (!dict.ContainsKey("inner")) // function is not coerced
                return ReadBasicFunctionFromJSON(cdt, dict);
            else
                return ReadCoercedFunctionFromJSON(cdt, dict);
        }

        internal static String FunctionToJSONString(Function func, Options options)
        {
            try
            {
                // Any failure while building or serializing the map is wrapped with the function's
                // string form.
                return ObjectToJSONString(FunctionToJSON(func, options));
            }
            catch (Exception e)
            {
                throw new DraraNorJSONException("Error serializing function " + func, e);
            }
        }

        internal static Function JSONStringToFunction(CompleteDataType cdt, String jsonString)
        {
            Object obj;

            try
            {
                // A parse failure is reported together with the offending text.
                obj = JSONTokenToObject(JToken.Parse(jsonString));
            }
            catch (Exception e)
            {
                throw new DraraNorJSONException(String.Format("Error deserializing JSON string '{0}'", jsonString), e);
            }

            // The shape is checked here to give a message that includes the input text.
            if (!(typeof(IDictionary<string, object>).IsAssignableFrom(obj.GetType())))
            {
                throw new DraraNorJSONException(String.Format(
                    "While deserializing function, expected JSON object of type IDictionary, was type {0}. Original JSON string: '{1}'",
                    obj.GetType(),
                    jsonString));
            }
            // JSONToFunction repeats its own dictionary cast, so this earlier check only adds the
            // original text to the error.
            return JSONToFunction(cdt, obj);
        }

        /// <summary>
        /// Turns parsed JSON into the plain values the readers expect: objects at every depth
        /// become string-object dictionaries, arrays become lists, and scalars their values.
        /// </summary>
        private static Object JSONTokenToObject(JToken token)
        {
            // Recurses to every depth, so nested objects inside arrays also become dictionaries
            // that the IsAssignableFrom checks elsewhere accept.
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    // Property order is kept in iteration, but lookups elsewhere go by key, so
                    // order inside an object carries no meaning.
                    foreach (JProperty property in ((JObject)token).Properties())
                        map.Add(property.Name, JSONTokenToObject(property.Value));
                    return map;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken element in (JArray)token)
                        list.Add(JSONTokenToObject(element));
                    return list;
                default:
                    // Strings, numbers, booleans and null land here; Json.NET by default gives
                    // integers as Int64 and decimals as Double, which is why the int converter
                    // narrows with Convert.ToInt32.
                    return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// Reads the layout SchemaToJSON writes: an optional "name" and a required "fields" list of
        /// {name, type} maps.
        /// </summary>
        internal static Schema JSONToSchema(Object jsonObject)
        {
            if (!typeof(IDictionary<string, object>).IsAssignableFrom(jsonObject.GetType()))
                throw new DraraNorJSONException(
                    "Expected JSON object of type IDictionary, was type " + jsonObject.GetType());

            IDictionary<string, object> dict = (IDictionary<string, object>)jsonObject;

            String name = null;
            // A missing name leaves it null, which SchemaToJSON also produces by leaving the key
            // out for a null or empty name.
            if (dict.ContainsKey("name"))
                name = (String)dict["name"];

            List<Schema.Field> fields = new List<Schema.Field>();

            // Each "type" goes through JSONToCDT, so it may be a bare type-name string or a full
            // type map.
            foreach (IDictionary<string, object> field in (IEnumerable<Object>)dict["fields"])
            {
                fields.Add(new Schema.Field((string)field["name"], JSONToCDT(field["type"])));
            }
            return new Schema(name, fields.ToArray());
        }

        internal static Object SchemaToJSON(Schema schema)
        {
            Dictionary<String, Object> jsonObject = new Dictionary<String, Object>();

            // An empty name is treated like a missing one, so an empty-named schema reads back
            // with a null name.
            if (!string.IsNullOrEmpty(schema.Name)) jsonObject.Add("name", schema.Name);

            List<IDictionary<String, Object>> fields = new List<IDictionary<String, Object>>(schema.Fields.Length);
            foreach (Schema.Field field in schema.Fields)
            {
                // Each field's type is written as the full map from CDTToJSON, never as a bare
                // string.
                Dictionary<String, Object> jsonField = new Dictionary<String, Object>() { { "name", field.Name }, { "type", CDTToJSON(field.CompleteDataType) } };
                fields.Add(jsonField);
            }
            jsonObject.Add("fields", fields);

            return jsonObject;
        }

        /// <summary>
        /// Handles both encodings of a type: a map, dispatched by its "type" entry, and a bare name
        /// string for a simple type.
        /// </summary>
        internal static CompleteDataType JSONToCDT(Object jsonObject)
        {
            if (typeof(IDictionary<String, Object>).IsAssignableFrom(jsonObject.GetType()))
            {
                IDictionary<String, Object> dict = (IDictionary<String, Object>)jsonObject;
                DataType dataType = DataType.ForName((String)dict["type"]);
                // The registered converter reads the nested parts, such as elementType for a list,
                // schema for a tuple, or argumentSchema and returnType for a function, and
                // recurses back here for inner types.
                return converters[dataType].ConvertJSONToCDT(jsonObject);
            }
            else if (typeof(String).IsAssignableFrom(jsonObject.GetType()))
            {
                // A bare string cannot carry nested information, so it only fits types that
                // ForSimpleType can build from a name alone.
                return CompleteDataType.ForSimpleType(DataType.ForName((String)jsonObject));
            }
            else
                throw new DraraNorJSONException("Expected JSON representation of a CompleteDataType to be either a string or a map, got " + jsonObject.GetType());
        }

        internal static Object CDTToJSON(CompleteDataType cdt)
        {
            // Dispatches on the top-level DataType; nested types are handled by the converter
            // recursing through the registry.
            return converters[cdt.DataType].ConvertCDTToJSON(cdt);
        }

        internal static Object TupleToJSON(Tuple tuple, Options options)
        {
            IDictionary<string, object> map = new Dictionary<string, object>();
            // Walks fields in schema order. For example, with fields a and b where b is null,
            // options None gives {"a": ...}, and IncludeNulls gives {"a": ..., "b": null}.
            foreach (Schema.Field field in tuple.Schema.Fields)
            {
                try
                {
                    Object value = tuple.GetField(field);
                    if (value != null)
                    {
                        // The field's full CompleteDataType is passed on so container converters
                        // can reach element types or sub-schemas.
                        map.Add(field.Name, converters[field.DataType].ConvertTupleToJSON(field.CompleteDataType, value, options));
                    }
                    else if ((options & Options.IncludeNulls) != 0)
                    {
                        map.Add(field.Name, null);
                    }
                }
                catch (Exception e)
                {
                    // Wrapping adds the field name, so a failure deep inside nested tuples yields
                    // a chain of causes naming each level.
                    throw new DraraNorJSONException("Error converting field " + field.Name + " to JSON", e);
                }
            }

            return map;
        }


        // type conversion functions

        static JSONUtil()
        {
            // BOOL, LONG and STRING share the base JSONFunctions, whose value conversions pass
            // values through unchanged and whose type form is a map with only "type".
            converters = new DataTypeRegistry<JSONFunctions>(new JSONFunctions(),
                DataType.BOOL, DataType.LONG, DataType.STRING);

            DataType[] dataTypes = { DataType.DOUBLE };
            // Every other DataType used here gets its own converter, one registration per type.
            converters.Register(new DoubleJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.BLOB };
            converters.Register(new BlobJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.INT };
            converters.Register(new IntJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.TIMESTAMP };
            converters.Register(new TimestampJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.TUPLE };
            converters.Register(new TupleJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.LIST };
            converters.Register(new ListJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.CAPTURE };
            converters.Register(new CaptureJSONFunctions(), dataTypes);

            dataTypes = new DataType[] { DataType.FUNCTION };
            converters.Register(new FunctionJSONFunctions(), dataTypes);

            // Called only after the last registration, so every Register call must come before it.
            converters.FinishedRegistering();
        }

        /// <summary>
        /// Filled once by the static constructor and read by all conversions, including the nested
        /// lookups in the converter classes; it is indexed both by DataType and, in
        /// ListJSONFunctions, by CompleteDataType.
        /// </summary>
        internal static DataTypeRegistry<JSONFunctions> converters;

        /// <summary>
        /// Accepts two shapes: an object keyed by field name, or an array giving values in schema
        /// order; anything else is rejected.
        /// </summary>
        internal static void SetTuple(Tuple t, Object jsonObject, bool strict)
        {
            if (typeof(IDictionary<string, object>).IsAssignableFrom(jsonObject.GetType()))
            {
                // Set the Tuple using a JSON object, with fields keyed by name
                IDictionary<string, object> fieldMap = (IDictionary<string, object>)jsonObject;

                foreach (Schema.Field field in t.Schema.Fields)
                {
                    try
                    {
                        // Every schema field must appear as a key; a key with a null value is
                        // skipped and leaves that field as it was, unlike the array form, which
                        // calls SetNull.
                        Object fieldValue = fieldMap[field.Name];

                        if (fieldValue != null)
                        {
                            t.SetField(field,
                                converters[field.DataType].ConvertJSONToTuple(field.CompleteDataType, fieldValue));
                        }
                    }
                    catch (Exception e)
                    {
                        throw new DraraNorJSONException("Error converting field " + field.Name + " from JSON", e);
                    }
                }

                // The unknown-key check runs after all fields are assigned, so when it throws, the
                // tuple has already been changed.
                List<String> unknownFields = new List<String>();
                if (strict)
                {
                    // Complain about unknown fields
                    foreach (String fieldName in fieldMap.Keys)
                    {
                        if (!t.Schema.HasField(fieldName))
                        {
                            unknownFields.Add(fieldName);
                        }
                    }
                }

                if (unknownFields.Count != 0)
                {
                    // Builds the message with singular or plural wording; for unknown keys p and q
                    // it reads "The following fields are defined in the JSON string but missing
                    // from the recipient schema: p, q".
                    StringBuilder sb = new StringBuilder("The following field");
                    if (unknownFields.Count == 1)
                    {
                        sb.Append(" is ");
                    }
                    else
                    {
                        sb.Append("s are ");
                    }
                    sb.Append("defined in the JSON string but missing from the recipient schema: ");

                    bool first = true;
                    foreach (String field in unknownFields)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(", ");
                        }
                        sb.Append(field);
                    }
                    throw new DraraNorJSONException(sb.ToString());
                }
            }
            else if (typeof(IEnumerable<object>).IsAssignableFrom(jsonObject.GetType()))
            {
                // Set the Tuple using an ordered JSON object
                IEnumerable<Object> elements = (IEnumerable<Object>)jsonObject;

                // The sequence is counted in a first pass so that an over-long array is rejected
                // before any field is set.
                int length = 0;
                foreach (Object element in elements)
                    length++;

                // Shorter arrays are accepted; fields past the last element keep their current
                // values.
                if (length > t.Schema.Fields.Length)
                    throw new DraraNorJSONException(
                        String.Format("Error setting tuple values from JSON object: tuple schema has {0} fields but JSON list has {1} entries",
                        t.Schema.Fields.Length, length));

                int i = 0;
                foreach (Object element in elements)
                {
                    try
                    {
                        Schema.Field field = t.Schema.Fields[i];
                        // A JSON null clears the field explicitly here.
                        if (element == null)
                        {
                            t.SetNull(field);
                        }
                        else
                        {
                            t.SetField(field,
                                converters[field.DataType].ConvertJSONToTuple(field.CompleteDataType, element));
                        }

                        // i is incremented only after success, so in the catch it still indexes
                        // the field that failed.
                        ++i;
                    }
                    catch (Exception e)
                    {
                        throw new DraraNorJSONException("Error converting field " + (t.Schema.Fields[i]).Name + " from JSON", e);
                    }
                }
            }
            else
            {
                throw new DraraNorJSONException(
                    "Unexpected type for JSON object: " + jsonObject?.GetType()
                );
            }
        }

        /// <summary>
        /// Strict by default; nested tuple values and function environments go through this
        /// overload, so unknown keys inside them are always rejected.
        /// </summary>
        internal static void SetTuple(Tuple t, Object jsonObject)
        {
            SetTuple(t, jsonObject, true);
        }

        private static Function ReadBasicFunctionFromJSON(CompleteDataType cdt, IDictionary<string, object> map)
        {
            Tuple environment;
            string functionDefinition, body;

            // Both start null so that a map with neither key can be detected below.
            body = functionDefinition = null;

            if (map.ContainsKey("body"))
                body = (string)map["body"];
            if (map.ContainsKey("function_definition"))
                functionDefinition = (string)map["function_definition"];
            // A body alone, a definition alone, or both are accepted; the writer emits "body" only
            // when there is no definition.
            if (body == null && functionDefinition == null)
                throw new DraraNorJSONException("JSON functions must contain a body or definition");

            String name;
            if (map.ContainsKey("name"))
            {
                name = (String)map["name"];
            }
            else
            {
                name = null;
            }

            // When "environment" is present, "environmentSchema" must be present too; the schema
            // is read first because the values can only be converted against it.
            if (map.ContainsKey("environment"))
            {
                Schema envSchema = null;
                try
                {
                    envSchema = JSONToSchema(map["environmentSchema"]);
                }
                catch (Exception e)
                {
                    throw new DraraNorJSONException("Error deserializing 'environment' JSON element", e);
                }

                environment = envSchema.CreateTuple();
                // The environment is filled strictly, so keys outside its schema fail.
                SetTuple(environment, map["environment"]);
            }
            else
            {
                // Without an environment, the function gets a tuple of an empty schema, which the
                // writer in turn skips because it has no fields.
                Schema schema = new Schema();
                environment = schema.CreateTuple();
            }

            return new Function(name, functionDefinition, body, environment, cdt);
        }

        private static Function ReadCoercedFunctionFromJSON(CompleteDataType cdt, IDictionary<string, object> map)
        {
            try
            {
                string inTransformer = (string)map["inTransformer"];
                string outTransformer = (string)map["outTransformer"];
                // The inner function is read recursively with its own type from "innerType", while
                // cdt becomes the outer function's type; a missing key or a wrong cast surfaces
                // here and is wrapped.
                return new Function(JSONToFunction(JSONToCDT(map["innerType"]), map["inner"]), inTransformer, outTransformer, cdt);
            }
            catch (Exception e)
            {
                throw new DraraNorJSONException("Error converting JSON function to Function object", e);
            }
        }

        private static object WriteBasicFunctionToJSON(Function func, Options options)
        {
            IDictionary<string, object> jsonObj = new Dictionary<string, object>();

            // The body is written only when there is no definition, so a function with both keeps
            // just its definition in JSON.
            if (!String.IsNullOrEmpty(func.Body) && String.IsNullOrEmpty(func.FunctionDefinition))
                jsonObj.Add("body", func.Body);
            // The environment is written only when it has at least one field, and always together
            // with its schema, which the reader needs.
            if (func.Environment != null && func.Environment.Schema.Fields.Length != 0)
            {
                jsonObj.Add("environment", TupleToJSON(func.Environment, options));
                jsonObj.Add("environmentSchema", SchemaToJSON(func.Environment.Schema));
            }
            if (!String.IsNullOrEmpty(func.FunctionDefinition))
                jsonObj.Add("function_definition", func.FunctionDefinition);
            if (!String.IsNullOrEmpty(func.Name))
                jsonObj.Add("name", func.Name);

            return jsonObj;
        }

        /// <summary>
        /// Wraps the basic form under "inner" and adds the inner type and both transformers; the
        /// "inner" key is what JSONToFunction uses to choose the coerced reader.
        /// </summary>
        private static object WriteCoercedFunctionToJSON(Function func, Options options)
        {
            Dictionary<string, object> funcJSON = new Dictionary<string, object>();
            funcJSON.Add("inner", WriteBasicFunctionToJSON(func, options));
            funcJSON.Add("innerType", CDTToJSON(func.InnerCDT));
            funcJSON.Add("inTransformer", func.InputFieldTransformer);
            funcJSON.Add("outTransformer", func.OutputFieldTransformer);
            return funcJSON;
        }
    }

    /// <summary>
    /// Base converter used directly for BOOL, LONG and STRING; subclasses override only the
    /// directions that differ for their type.
    /// </summary>
    class JSONFunctions : DataTypeRegistryFunctor
    {
        public virtual Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // Returns the value unchanged, relying on the serializer to write it as a JSON scalar.
            return tupleObject;
        }

        public virtual Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            return jsonObject;
        }

        public virtual Object ConvertCDTToJSON(CompleteDataType cdt)
        {
            // Simple types are written as a map with just "type", which JSONToCDT reads back
            // through ConvertJSONToCDT below.
            return new Dictionary<String, Object>() { { "type", cdt.DataType.ToString() } };
        }

        public virtual CompleteDataType ConvertJSONToCDT(Object jsonObject)
        {
            // Reads only the "type" name; any other keys in the map are ignored.
            return CompleteDataType.ForSimpleType(DataType.ForName((String)((IDictionary<String, Object>)jsonObject)["type"]));
        }
    }

    class BlobJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            ByteArrayView bav = (ByteArrayView)tupleObject;
            // The value is written as the view's string form; ConvertJSONToTuple turns a string
            // back into bytes with SBUtil.Encoding.
            return bav.ToString();
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            // Expects a JSON string and stores its encoded bytes in a new view.
            return ByteArrayView.MakeView(SBUtil.Encoding.GetBytes((String)jsonObject));
        }
    }

    /// <summary>
    /// Capture types can be described in JSON, but values of them cannot be converted in either
    /// direction; both value methods throw.
    /// </summary>
    class CaptureJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            throw new DraraNorJSONException(
                String.Format("Unsupported data type: {0}", cdt.DataType));
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            throw new DraraNorJSONException(
                String.Format("Unsupported data type: {0}", cdt.DataType));
        }

        public override Object ConvertCDTToJSON(CompleteDataType cdt)
        {
            // The capture name travels as "typeName" and is all ForCapture needs to rebuild the
            // type.
            return new Dictionary<string, object> {
                { "type", DataType.CAPTURE.ToString() },
                { "typeName", cdt.CaptureName }};
        }

        public override CompleteDataType ConvertJSONToCDT(Object jsonObject)
        {
            return CompleteDataType.ForCapture((string)((IDictionary<String, Object>)jsonObject)["typeName"]);
        }
    }

    class DoubleJSONFunctions : JSONFunctions
    {
        /// <summary>
        /// JSON has no literal for infinities or NaN, so those three values are written as strings
        /// and finite values pass through as numbers.
        /// </summary>
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            double db = (double)(Double)tupleObject;
            if (Double.PositiveInfinity == db)
            {
                return "Infinity";
            }
            else if (Double.NegativeInfinity == db)
            {
                return "-Infinity";
            }
            else if (!Double.IsNaN(db))
            {
                return tupleObject;
            }
            else {
                return "NaN";
            }
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            // Recognises only the three strings written above; any other value, usually a parsed
            // number, is returned unchanged.
            if (jsonObject.Equals("Infinity"))
            {
                return Double.PositiveInfinity;
            }
            else if (jsonObject.Equals("-Infinity"))
            {
                return Double.NegativeInfinity;
            }
            else if (!jsonObject.Equals("NaN"))
            {
                return jsonObject;
            }
            else {
                return Double.NaN;
            }
        }
    }

    /// <summary>
    /// Function values and types reuse the function readers and writers in JSONUtil.
    /// </summary>
    class FunctionJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // Values use the same layouts, basic or coerced, as FunctionToJSONString.
            return JSONUtil.FunctionToJSON((Function)tupleObject, options);
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            return JSONUtil.JSONToFunction(cdt, jsonObject);
        }

        public override Object ConvertCDTToJSON(CompleteDataType cdt)
        {
            // A function type is described by its argument schema and return type; the return type
            // goes through the registry, so it may itself be a list, tuple or function type.
            return new Dictionary<string, object> {
                { "type", DataType.FUNCTION.ToString() },
                { "argumentSchema", JSONUtil.SchemaToJSON(cdt.ArgumentSchema) },
                { "returnType", JSONUtil.converters[cdt.ReturnType.DataType].ConvertCDTToJSON(cdt.ReturnType) }};
        }

        public override CompleteDataType ConvertJSONToCDT(Object jsonObject)
        {
            IDictionary<string, object> map = (IDictionary<string, object>)jsonObject;
            // The return type goes through JSONToCDT, so it may be read from either a string or a
            // map.
            return CompleteDataType.ForFunction(JSONUtil.JSONToSchema(map["argumentSchema"]), JSONUtil.JSONToCDT(map["returnType"]));
        }
    }

    class IntJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // Written as Int64, the same width Json.NET uses for integers it parses.
            return Convert.ToInt64(tupleObject);
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            // Narrows the parsed Int64 back to Int32; for example 42L gives 42, and a value
            // outside the Int32 range makes Convert throw OverflowException, which SetTuple wraps
            // with the field name.
            return Convert.ToInt32(jsonObject);
        }
    }

    class ListJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // The element converter is looked up once, using the element CompleteDataType, and
            // applied to every non-null element.
            IList<Object> tupleList = (IList<Object>)tupleObject;
            IList<Object> jsonList = new List<Object>(tupleList.Count);
            JSONFunctions jsonFunctorForElementType = JSONUtil.converters[cdt.ElementType];

            foreach (Object element in tupleList)
            {
                // Null elements are kept as nulls in place, so positions and length are preserved
                // in both directions.
                if (element == null)
                    jsonList.Add(null);
                else
                    jsonList.Add(jsonFunctorForElementType.ConvertTupleToJSON(cdt.ElementType, element, options));
            }

            return jsonList;
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            // Expects the List<object> that JSONTokenToObject produces for a JSON array.
            IEnumerable<Object> jsonList = (IEnumerable<Object>)jsonObject;
            IList<Object> tupleList = new List<Object>();

            JSONFunctions jsonFunctorForElementType = JSONUtil.converters[cdt.ElementType];
            foreach (Object element in jsonList)
            {
                if (element == null)
                    tupleList.Add(null);
                else
                    tupleList.Add(jsonFunctorForElementType.ConvertJSONToTuple(cdt.ElementType, element));
            }

            return tupleList;
        }

        public override Object ConvertCDTToJSON(CompleteDataType cdt)
        {
            // The element type is nested in full, so a list of lists or a list of tuples keeps its
            // whole structure.
            return new Dictionary<String, Object>() {
                { "type", (DataType.LIST.ToString()) },
                { "elementType", JSONUtil.converters[cdt.ElementType.DataType].ConvertCDTToJSON(cdt.ElementType) }
            };
        }

        public override CompleteDataType ConvertJSONToCDT(Object jsonObject)
        {
            return CompleteDataType.ForList(JSONUtil.JSONToCDT(((IDictionary<String, Object>)jsonObject)["elementType"]));
        }
    }

    class TimestampJSONFunctions : JSONFunctions
    {
        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // Timestamps are written as their string form; reading inherits the base pass-through,
            // so the value comes back as whatever the parser produced.
            return (tupleObject.ToString());
        }
    }

    class TupleJSONFunctions : JSONFunctions
    {

        public override Object ConvertTupleToJSON(CompleteDataType cdt, Object tupleObject, JSONUtil.Options options)
        {
            // A nested tuple becomes its own field-name map, with the same options as the outer
            // tuple.
            return JSONUtil.TupleToJSON((Tuple)tupleObject, options);
        }

        public override Object ConvertJSONToTuple(CompleteDataType cdt, Object jsonObject)
        {
            // A fresh tuple is built from the type's schema and filled strictly through the
            // two-argument SetTuple.
            Tuple t = cdt.Schema.CreateTuple();
            JSONUtil.SetTuple(t, jsonObject);
            return t;
        }

        public override Object ConvertCDTToJSON(CompleteDataType cdt)
        {
            // A tuple type carries its whole schema, which JSONToSchema reads back on the other
            // side.
            return new Dictionary<string, object> {
                { "type", DataType.TUPLE.ToString() },
                { "schema", JSONUtil.SchemaToJSON(cdt.Schema) }
            };
        }

        public override CompleteDataType ConvertJSONToCDT(Object jsonObject)
        {
            return CompleteDataType.ForTuple(JSONUtil.JSONToSchema(((IDictionary<string, object>)jsonObject)["schema"]));
        }
    }
}
