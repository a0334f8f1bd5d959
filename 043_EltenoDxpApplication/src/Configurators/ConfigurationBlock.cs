using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
    /// <summary>
    /// Experimental API that will be changed in an upcoming version.
    /// 
    /// <para>A configuration block contains configurations of an analysis document. A block contains 
    /// a series of statements that configures the document. The block may also contain 
    /// parameters that can influence the configuration. The block can be applied repeatedly.</para>
    /// </summary>
    internal class ConfigurationBlock
    {
        #region Public Members 

        public ConfigurationBlock(string blockText) : this(new StringReader(blockText))
        {
        }

        /// <summary>
        /// Parsing and configurator creation happen eagerly, so unknown calls, unknown properties,
        /// type mismatches and invalid settings all throw ArgumentException here instead of at
        /// apply time.
        /// </summary>
        public ConfigurationBlock(TextReader blockReader)
        {
            this.parsedBlock = ConfigurationParser.ParseBlock(blockReader);
            this.configurators = this.CreateConfigurators();
        }

        /// <summary>
        /// Applies the configuration block to the use cased document. 
        /// </summary>
        /// <param name="document">Document to be used.</param>
        /// <param name="filter">The configurators to be applied.</param>
        /// <returns>Set of set issues when applying. The collection will contain no item if there was no issues.</returns>
        public ConfigurationIssueCollection ApplyConfigurators(Document document, ConfiguratorFilter filter = ConfiguratorFilter.All)
        {
            var issues = new ConfigurationIssueCollection();
            this.ApplyConfigurators(document, issues, filter);
            return issues;
        }

        /// <summary>
        /// Applies the configuration block to the use cased document. 
        /// </summary>
        /// <param name="document">Document to be used.</param>
        /// <param name="issues">Set to add any configuration problems to.</param>
        /// <param name="filter">The configurations to be applied.</param>
        public void ApplyConfigurators(Document document, ConfigurationIssueCollection issues, ConfiguratorFilter filter = ConfiguratorFilter.All)
        {
            // All configurators run in one transaction, in the order their calls appear in the
            // block. Each one's own filter check decides whether it acts.
            document.Transactions.ExecuteTransaction(delegate
            {
                foreach (Configurator c in this.configurators)
                {
                    c.Apply(document, issues, filter);
                }
            });
        }

        /// <summary>
        /// Assigns any present parameters to the given configuration parameter collection.
        /// </summary>
        /// <param name="parameterCollection">Other configuration parameter collection beeing loaded.</param>
        public void AssignParameterValues(ConfigurationParameterCollection parameterCollection)
        {
            // Assigning values to another parameter collection leaves the document untouched.
            // ApplyParameters is the method that writes to it.
            Robustness.ValidateArgumentNotNull("parameterCollection", parameterCollection);
            foreach (var assignment in this.parsedBlock.Assignments)
            {
                parameterCollection.SetValue(assignment.Name, assignment.Value);
            }
        }

        /// <summary>
        /// Applies the document properties in this configuration block to the use cased document.
        /// </summary>
        /// <param name="document">A document where the document properties should be set.</param>
        /// <param name="configurationIssues">A collection of issues to report to if there is problems when accessing the document.</param>
        public void ApplyParameters(Document document, ConfigurationIssueCollection configurationIssues)
        {
            // An unknown property name is recorded as an issue and the loop continues. Other
            // exceptions from the setter propagate.
            document.Transactions.ExecuteTransaction(delegate
            {
                foreach (var entry in this.parsedBlock.Assignments)
                {
                    try
                    {
                        document.Properties[entry.Name] = entry.Value;
                    }
                    catch (KeyNotFoundException)
                    {
                        configurationIssues.Add(
                            "Failed to set document property. There is no property with name '{0}'.",
                            entry.Name);
                    }
                }
            });
        }

        /// <summary>
        /// Determines whether the configuration block contains a configurator 
        /// for applying bookmarks.
        /// </summary>
        public bool HasBookmarkConfigurator
        {
            get
            {
                foreach (Configurator c in this.configurators)
                {
                    if (c is ApplyBookmarkConfigurator)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determines whether the configuration block contains parameters or not.
        /// </summary>
        public bool ContainsParameters
        {
            get
            {
                return this.parsedBlock.Assignments.Count > 0;
            }
        }

        #endregion Public Members

        #region internal members
        internal IList<Configurator> Configurators
        {
            get { return this.configurators; }
        }
        #endregion

        #region Private Members
        private IList<Configurator> CreateConfigurators()
        {
            IList<Configurator> configurators = new List<Configurator>();

            foreach (ConfigurationParser.ParsedCall call in this.parsedBlock.Calls)
            {
                ConfigurationParameterCollection args = call.Parameters;
                if (TryGetConfiguratorType(call.MethodName, out Type type))
                {
                    Configurator configurator = CreateConfiguratorInstance(type);
                    foreach (string key in args.Names)
                    {
                        if (TryGetConfiguratorProperty(type, key, out PropertyInfo property, out Type valueType))
                        {
                            object value = null;

                            if (args.TryGetParameterValue(key, valueType, out value))
                            {
                                // GetSetMethod returns only a public setter. Configurator
                                // properties therefore need a public set accessor, or this call
                                // fails on null.
                                property.GetSetMethod().Invoke(configurator, new object[] { value });
                            }
                            else
                            {
                                throw new ArgumentException(
                                    Localization.Format("Type mismatch for property {0} of configurator {1}.", key, call.MethodName));
                            }
                        }
                        else
                        {
                            throw new ArgumentException(
                                Localization.Format("Undefined property {0} for configurator {1}.", key, call.MethodName));
                        }
                    }

                    try
                    {
                        // Validation runs after all properties are set, so rules spanning several
                        // properties, such as the bookmark's exactly-one check, see the final
                        // state.
                        configurator.ValidateSettings();
                        configurators.Add(configurator);
                    }
                    catch (ConfiguratorSettingsException e)
                    {
                        throw new ArgumentException(
                            Localization.Format("Configurator {0} not well-defined. Message: {1}", type.Name,
                                e.Message));
                    }
                }
                else
                {
                    throw new ArgumentException(
                        Localization.Format("Unrecognized configurator name: {0}", call.MethodName));
                }
            }

            return configurators;
        }

        private static Configurator CreateConfiguratorInstance(Type type)
        {
            // Every configurator type needs a public parameterless constructor.
            return (Configurator)type.GetConstructor(Type.EmptyTypes).Invoke(null);
        }

        private static bool TryGetConfiguratorProperty(Type configuratorType, string name, out PropertyInfo property, out Type propertyType)
        {
            // The match is case-insensitive and the first property found wins. A name that matches
            // a property of unsupported type throws instead of returning false.
            foreach (PropertyInfo p in configuratorType.GetProperties())
            {
                if (name.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (IsSupportedPropertyType(p.PropertyType, out propertyType))
                    {
                        property = p;
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException(Localization.Format(
                            "Property {0} of configurator {1} has an unsupported type.", p.Name, configuratorType.Name));
                    }
                }
            }

            property = null;
            propertyType = null;
            return false;
        }

        private static bool IsSupportedPropertyType(Type type, out Type baseType)
        {
            if (type == typeof(string) ||
                type == typeof(IList<string>) ||
                type == typeof(bool) ||
                type == typeof(int) ||
                type == typeof(long) ||
                type == typeof(float) ||
                type == typeof(double) ||
                type == typeof(DateTime) ||
                type == typeof(TimeSpan))
            {
                baseType = type;
                return true;
            }

            if (type == typeof(int?) ||
                type == typeof(bool?) ||
                type == typeof(long?) ||
                type == typeof(float?) ||
                type == typeof(double?) ||
                type == typeof(DateTime?) ||
                type == typeof(TimeSpan?))
            {
                // Nullable types are parsed as their underlying type, so a value can be supplied
                // but null cannot be written through this path.
                baseType = type.GetGenericArguments()[0];
                return true;
            }

            baseType = null;
            return false;
        }

        /// <summary>
        /// Only these four call names are recognized, compared case-insensitively. Any other name
        /// makes construction throw.
        /// </summary>
        private static bool TryGetConfiguratorType(string name, out Type type)
        {
            if ("setpage".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(SetPageConfigurator);
            }
            else if ("applybookmark".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(ApplyBookmarkConfigurator);
            }
            else if ("setfilter".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(SetFilterConfigurator);
            }
            else if ("setmarking".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(SetMarkingConfigurator);
            }
            else
            {
                type = null;
            }

            return type != null;
        }
        #endregion Private Members

        #region Private Fields

        private readonly ConfigurationParser.ParsedBlock parsedBlock;
        private readonly IList<Configurator> configurators;

        #endregion Private Fields

    }
}
