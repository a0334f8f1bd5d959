/*
 * Reads and writes one named data property for mods. Create looks the property up and rejects
 * unknown names and types the mod API doesn't accept. Read formats the current value held in the
 * container. Modify parses the JSON "value" according to the property's data type and list flag,
 * then writes it back through the container by name. Date and time values arrive as millisecond
 * counts and are scaled to ticks.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;

    internal class PropertyQueryContext : ModQueryContext
    {
        private readonly DataPropertyContainer container;
        private readonly DataProperty property;
        /// <summary>
        /// Millisecond offset added only for Date and DateTime values; Time and TimeSpan use the
        /// raw count.
        /// </summary>
        private const long MillisAtEpoc = 62135596800000;

        private PropertyQueryContext(DataPropertyContainer container, DataProperty property)
        {
            this.container = container;
            this.property = property;
        }

        /// <summary>
        /// Throws InvalidOperation rather than returning null, both for an unknown name and for an
        /// unsupported type.
        /// </summary>
        public static PropertyQueryContext Create(DataPropertyContainer container, string name)
        {
            DataProperty property;
            if (container.TryGetDataProperty(name, out property))
            {
                if (property.IsValidDataPropertyDataTypeForModApi())
                {
                    return new PropertyQueryContext(container, property);
                }
                throw ExceptionHelper.InvalidOperation("Property '{0}' is not valid for usage in a Mod.".Printf(name), new object[0]);
            }
            throw ExceptionHelper.InvalidOperation("Property '{0}' does not exist.".Printf(name), new object[0]);
        }

        public override Trigger GetTrigger()
        {
            // Fires only when the property's Value changes.
            return Trigger.CreatePropertyTrigger(property, DataProperty.PropertyNames.Value);
        }


        private object ParseValueForModify(JsonBundle bundle)
        {
            // For a scalar property a null or absent value returns null before any conversion, so
            // the property is set to null.
            if (!property.IsListValued && bundle.GetObject("value") == null)
                return null;

            // List values may not contain null entries; the check sits outside the try, so its own
            // message reaches the caller instead of the generic format error.
            if (property.IsListValued)
            {
                if (bundle.GetArray<object>("value", value => value).Any(value => value == null))
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to set null value in list valued document property '" + property.Name + "'.");
                }
            }

            try
            {
                // The key joins type name and list flag, e.g. an Integer property with
                // IsListValued true gives "Integer-List".
                switch (property.DataType.Name + (property.IsListValued ? "-List" : string.Empty))
                {
                    case "Integer":
                        // Integer, Real and Boolean scalars use typed getters with fallbacks of 0,
                        // 0 and false; the other scalar cases convert the raw object with Convert.
                        return bundle.GetInt("value", 0);
                    case "Integer-List":
                        return bundle.GetIntegerArray("value");
                    case "LongInteger":
                        return Convert.ToInt64(bundle.GetObject("value"));
                    case "LongInteger-List":
                        return bundle.GetArray("value", Convert.ToInt64);
                    case "Currency":
                        return Convert.ToDecimal(bundle.GetObject("value"));
                    case "Currency-List":
                        return bundle.GetArray("value", Convert.ToDecimal);
                    case "String":
                        return bundle.GetString("value", null);
                    case "String-List":
                        return bundle.GetStringArray("value", true);
                    case "Boolean":
                        return bundle.GetBool("value", false);
                    case "Boolean-List":
                        return bundle.GetBoolArray("value");
                    case "Real":
                        return bundle.GetDouble("value", 0);
                    case "Real-List":
                        return bundle.GetArray("value", Convert.ToDouble);
                    case "SingleReal":
                        return Convert.ToSingle(bundle.GetObject("value"));
                    case "SingleReal-List":
                        return bundle.GetArray("value", Convert.ToSingle);
                    case "Date":
                        return ConvertToDate(bundle.GetObject("value"));
                    case "Date-List":
                        return bundle.GetArray("value", ConvertToDate);
                    case "DateTime":
                        return ConvertToDateTime(bundle.GetObject("value"));
                    case "DateTime-List":
                        return bundle.GetArray("value", ConvertToDateTime);
                    case "Time":
                        return ConvertToTime(bundle.GetObject("value"));
                    case "Time-List":
                        return bundle.GetArray("value", ConvertToTime);
                    case "TimeSpan":
                        return ConvertToTimeSpan(bundle.GetObject("value"));
                    case "TimeSpan-List":
                        return bundle.GetArray("value", ConvertToTimeSpan);
                    default:
                        throw ExceptionHelper.InvalidOperation("Attempt to modify " + property.DataType.Name.ToLowerInvariant() + " document property '" + property.Name + "'.");
                }
            }
            catch
            {
                // Any exception raised inside the switch, including conversion and range errors,
                // is reported as this single invalid-format error naming the property and its
                // lower-cased type.
                throw ExceptionHelper.InvalidOperation("Invalid value format when modifying document property '" + property.Name + "' of type " + property.DataType.Name.ToLowerInvariant() + ".");
            }
        }

        static DateTime ConvertToTime(object value)
        {
            // Milliseconds become ticks with no offset, e.g. 1500 gives 15,000,000 ticks, 1.5
            // seconds into DateTime's first day.
            return new DateTime(Convert.ToInt64(value) * TimeSpan.TicksPerMillisecond);
        }

        static TimeSpan ConvertToTimeSpan(object value)
        {
            // e.g. 90000 gives 900,000,000 ticks, a 90-second span; a negative count gives a
            // negative span.
            return new TimeSpan(Convert.ToInt64(value) * TimeSpan.TicksPerMillisecond);
        }

        static DateTime ConvertToDateTime(object value)
        {
            // The offset is added before scaling, e.g. 0 gives MillisAtEpoc × 10,000 ticks;
            // results outside DateTime's range throw and are reported by ParseValueForModify's
            // catch.
            return new DateTime((Convert.ToInt64(value) + MillisAtEpoc) * TimeSpan.TicksPerMillisecond);
        }

        static DateTime ConvertToDate(object value)
        {
            // Same conversion as ConvertToDateTime, then .Date drops the time of day, so every
            // count within one day maps to that day's midnight.
            return new DateTime((Convert.ToInt64(value) + MillisAtEpoc) * TimeSpan.TicksPerMillisecond).Date;
        }

        public override void Modify(JsonBundle args)
        {
            // Writes by name through the container rather than on the property object.
            container.SetProperty(property.Name, ParseValueForModify(args));
        }

        public override JsonBundle Read()
        {
            return ToBundle(property, container);
        }

        public static JsonBundle ToBundle(DataProperty property, DataPropertyContainer container)
        {
            // Takes the value from the container by name, so the bundle shows the value the
            // container holds at read time.
            return property.CreateJsonBundleForModApi(container[property.Name]);
        }
    }
}
