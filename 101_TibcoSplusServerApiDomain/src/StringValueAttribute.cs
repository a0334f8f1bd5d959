/*
 * Attaches a fixed text label to enum fields, as ResponseCode and SplusStatus do; it is not
 * allowed on other targets.
 */
using System;

namespace Tibco.SplusServer.Api.Domain
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        private readonly string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
