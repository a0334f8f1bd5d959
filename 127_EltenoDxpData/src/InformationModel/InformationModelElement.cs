using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Framework.Library;
using System.Globalization;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Abstract class to represent an information element in an information model 
    /// </summary>
	[Serializable]
	[PersistenceVersion(10, 10)]
	internal abstract class InformationModelElement : ISerializable
    {
        private readonly Guid id;
        private readonly string name;
		private readonly string description;
		private readonly Dictionary<string, string> properties;
        private readonly Guid parentId;
        private readonly string path;
		/// <summary>
		/// The element id is placed in this pattern by SearchExpression using invariant culture.
		/// </summary>
		private const string SearchPattern="depends_on(item_id::{0})";       

		/// <summary>
		/// Gets the element type.
		/// </summary>
		public abstract ElementType ElementType { get; }

		/// <summary>
		/// Converts self to a SOAP element.
		/// </summary>
		/// <returns>The SOAP element</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal abstract IMElement ToInternalElement();

        /// <summary>
		/// Initializes a new instance of the <see cref="InformationModelElement"/> class.
        /// </summary>
		/// <param name="element">The IM element to initialize of</param>
        [DoNotUseOutsideAssemblyAttribute]
		internal InformationModelElement(IMElement element)
        {
			// The readonly fields can only be set in a constructor, so the static helper hands
			// them back through out parameters.
			Initialize(element, out properties, out id, out name, out description, out parentId, out path);
        }

		internal InformationModelElement(Guid id, string name, string description, IDictionary<string, string> properties, Guid parentId)
		{
			this.id = id;
			this.name = name;
			this.description = description;
			// The dictionary is copied, so later changes to the caller's dictionary do not affect
			// the element; a null argument makes the constructor throw.
			this.properties = new Dictionary<string, string>(properties);
			this.parentId = parentId;
			// Elements built from parts have an empty path; only elements built from a service
			// element or from stored data get one.
			path = string.Empty;
		}

		/// <summary>
		/// Gets the id.
		/// </summary>
		public Guid Id
        {
			get { return id; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
			get { return name; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
			get { return description; }
        }

		/// <summary>
		/// Gets the properties.
		/// </summary>
		public IDictionary<string, string> Properties
        {
			get { return properties; }
        }

        /// <summary>
        /// Gets the parent id.
        /// </summary>
        public Guid ParentId
        {
			get { return parentId; }
        }

		/// <summary>
		/// Gets the path.
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Gets the search expression for finding depending information links, i.e information links using this element.
		/// </summary>
		public string SearchExpression
		{
			get 
			{
				// Invariant culture keeps the expression the same whatever the current culture.
				return String.Format(CultureInfo.InvariantCulture, SearchPattern, Id);
			}
		}

		/// <summary>
		/// Gets the prompt parameters for the element and its subelements, if any
		/// </summary>
		/// <returns>The prompt parameters</returns>
		internal virtual IList<Parameter> GetPromptParameters()
		{
			return new List<Parameter>();
		}

        /// <summary>
        /// Finds all parameters that are used in the named parameters in this element.
        /// </summary>
        /// <returns>The found parameters</returns>
        [DoNotUseOutsideAssemblyAttribute]
        internal HashSet<string> FindNamedParameters()
        {
            // The set ignores case, so parameter names that differ only in case count as one.
            HashSet<string> result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            FindNamedParameters(result);

            return result;
        }

        /// <summary>
        /// Finds all parameters that are used in the named parameters in this element.
        /// </summary>
		/// <param name="parameters">The parameters to search for</param>
        [DoNotUseOutsideAssemblyAttribute]
        internal virtual void FindNamedParameters(HashSet<string> parameters)
        { }

		/// <summary>
		/// Gets if this element is user dependent
		/// </summary>
		/// <returns>True if the element is user dependent, otherwise false</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal virtual bool IsUserDependent()
		{
			return false;
		}

        /// <summary>
        /// Adds all library items needed by this element.
        /// </summary>
        /// <param name="dependencies">The collection to add the dependencies to</param>
        internal virtual void AddLibraryDependencies(HashSet<Guid> dependencies)
        {
            // The parent id is added even when the element has no parent, in which case it holds
            // whatever GuidConverter gives for the service value.
            dependencies.Add(Id);
            dependencies.Add(parentId);
        }

        /// <summary>
		/// Initializes the element from the IM element.
        /// </summary>
		/// <param name="element">The SOAP element to initialize this element with</param>
		/// <param name="properties">The properties dictionary to initialize</param>
		/// <param name="id">The id to initialize</param>
		/// <param name="name">The name to initialize</param>
		/// <param name="description">The description to initialize</param>
		/// <param name="parentId">The parent id to initialize</param>
		/// <param name="path">The path to initialize</param>
        [DoNotUseOutsideAssemblyAttribute]
		private static void Initialize(IMElement element, out Dictionary<string, string> properties, out Guid id, out string name, out string description, out Guid parentId, out string path)
        {
			properties = new Dictionary<string, string>();
			id = GuidConverter.Convert(element.id);
            name = element.name;
			// The description goes through FixDescription on the way in, but ToInternalElement
			// writes it back unchanged.
			description = InternalLibraryManager.FixDescription(element.description);
            if (element.properties != null)
            {
                foreach (Services.ZalviniaSoapServices.Property current in element.properties)
                {
                    // Dictionary.Add throws if the service element repeats a property key.
                    properties.Add(current.key, current.value);
                }
            }
			parentId = GuidConverter.Convert(element.parentId);
			path = element.path;
        }

        /// <summary>
		/// Converts self to an IM element.
        /// </summary>
		/// <param name="element">The element to which it is converted</param>
        [DoNotUseOutsideAssemblyAttribute]
		protected internal void ToInternalElement(IMElement element)
        {
			element.id = GuidConverter.Convert(id);
			element.parentId = GuidConverter.Convert(parentId);
            element.name = name;
            // The path is not written to the service element; it is only read from it.
            element.description = description;

            // With no properties the service array is left unset rather than made empty.
            if (properties.Count > 0)
            {
                element.properties = new Services.ZalviniaSoapServices.Property[properties.Count];
                int i = 0;
                foreach (KeyValuePair<string, string> current in properties)
                {
                    element.properties[i] = new Services.ZalviniaSoapServices.Property();
                    element.properties[i].key = current.Key;
                    element.properties[i].value = current.Value;
                    i++;
                }
            }
        }

        /// <summary>
		/// Converts an IM element to an information model element.
        /// </summary>
		/// <param name="element">The element to convert</param>
		/// <returns>The converted element</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal static InformationModelElement ToInformationModelElement(IMElement element)
        {
            // The checks run in order and return at the first type that matches; an element of
            // none of these types gives null, so callers must allow for it.
            Services.ZalviniaSoapServices.InformationLink informationLink = element as Services.ZalviniaSoapServices.InformationLink;
			if (informationLink != null)
            {
				return new InformationLinkElement(informationLink);
            }

            Services.ZalviniaSoapServices.Column column = element as Services.ZalviniaSoapServices.Column;
            if (column != null)
            {
				return new ColumnElement(column);
            }

            Services.ZalviniaSoapServices.Filter filter = element as Services.ZalviniaSoapServices.Filter;
            if (filter != null)
            {
				return new FilterElement(filter);
            }

            Services.ZalviniaSoapServices.Folder folder = element as Services.ZalviniaSoapServices.Folder;
            if (folder != null)
            {
				return new FolderElement(folder);
            }

            Services.ZalviniaSoapServices.Join join = element as Services.ZalviniaSoapServices.Join;
            if (join != null)
            {
				return new JoinElement(join);
            }

            Services.ZalviniaSoapServices.Procedure procedure = element as Services.ZalviniaSoapServices.Procedure;
            if (procedure != null)
            {
				return new ProcedureElement(procedure);
            }

            Services.ZalviniaSoapServices.DataSource dataSource = element as Services.ZalviniaSoapServices.DataSource;
            if (dataSource != null)
            {
				return new DataSourceInformationElement(dataSource);
            }

            return null;
        }

		#region Serialization
        /// <summary>
        /// The implementation of ISerializable.GetObjectData.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data</param>
        /// <param name="context">The destination for this serialization</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", id);
            info.AddValue("name", name);
			info.AddValue("description", description);
            info.AddValue("properties", properties);
            info.AddValue("parentId", parentId);
            info.AddValue("path", path);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="InformationModelElement"/> class.
        /// </summary>
        /// <param name="info">The deserialization information to use</param>
		/// <param name="context">The streaming context from which the class was deserialized.</param>
		protected InformationModelElement(SerializationInfo info, StreamingContext context)
        {
			LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);
			// Both the id and the parent id go through the redirector, so stored references can be
			// mapped to other library entries on load.
			id = redirector.Redirect((Guid)info.GetValue("id", typeof(Guid)));
			parentId = redirector.Redirect((Guid)info.GetValue("parentId", typeof(Guid)));
			
			name = info.GetString("name");
			description = info.GetString("description");
			properties = (Dictionary<string, string>)info.GetValue("properties", typeof(Dictionary<string, string>));
			path = info.GetString("path");
        }
		#endregion
    }
}
