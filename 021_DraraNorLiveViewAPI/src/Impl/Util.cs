namespace DraraNor.LiveView.API.Impl
{
    using System.Collections.Generic;

    using DraraNor.SB;

    /// <summary>
    /// Turns the schemas the server describes into DraraNor schemas.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// The schema from its XML form when the server sent one, else from its field list; null
        /// when it sent neither. Internal fields (named with a leading "CQS" or "_", the names
        /// users may not give fields) are dropped unless includeInternal is set.
        /// </summary>
        internal static Schema XlateSchema(string name, schematypeField[] fields, schemaxmltype schemaxml, bool includeInternal)
        {
            Schema parsed;
            if (schemaxml != null && !string.IsNullOrWhiteSpace(schemaxml.Value))
            {
                parsed = new Schema(schemaxml.Value);
            }
            else if (fields != null)
            {
                List<Schema.Field> list = new List<Schema.Field>(fields.Length);
                foreach (schematypeField f in fields)
                {
                    list.Add(new Schema.Field(f.name, ToCompleteDataType(f)));
                }
                parsed = new Schema(null, list.ToArray());
            }
            else
            {
                return null;
            }

            List<Schema.Field> kept = new List<Schema.Field>(parsed.Fields.Length);
            foreach (Schema.Field f in parsed.Fields)
            {
                if (includeInternal || !IsInternalField(f.Name))
                {
                    kept.Add(f);
                }
            }
            return new Schema(name ?? parsed.Name, kept.ToArray());
        }

        private static bool IsInternalField(string fieldName)
        {
            return fieldName.StartsWith("CQS") || fieldName.StartsWith("_");
        }

        private static CompleteDataType ToCompleteDataType(schematypeField f)
        {
            switch (f.type)
            {
                case datatype.@string: return CompleteDataType.ForString();
                case datatype.@double: return CompleteDataType.ForDouble();
                case datatype.@float: return CompleteDataType.ForDouble();
                case datatype.@long: return CompleteDataType.ForLong();
                case datatype.@int: return CompleteDataType.ForInt();
                case datatype.boolean: return CompleteDataType.ForBool();
                case datatype.timestamp: return CompleteDataType.ForTimestamp();
                case datatype.blob: return CompleteDataType.ForBlob();
                default:
                    throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                        "Field '{0}' has type '{1}', which a field list cannot describe", f.name, f.type);
            }
        }
    }
}
