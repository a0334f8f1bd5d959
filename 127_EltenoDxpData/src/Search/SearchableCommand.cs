using System;
using System.Resources;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Search
{
    /// <summary>
    /// Base used for all commands used in searchable actions.
    /// </summary>
    internal abstract class SearchableCommand : INamable, ISearchablePropertyContainer
    {
        private string name;

        protected SearchableCommand(string name)
        {
            this.name = name;
            // Each instance gets a new Id, so two commands with the same name still differ in the
            // bundle sent to clients.
            this.Id = Guid.NewGuid();
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            // Only derived commands may rename themselves. Id is never reassigned.
            protected set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// This name is used as the name this selection have in the user interface. 
        /// If not overridden, the Name will be returned
        /// </summary>
        public virtual string[] NameParts
        {
            // A new array is returned on each call, so callers cannot change the stored name
            // through it.
            get { return new[] { this.name }; }
        }

        /// <summary>
        /// Gets a user friendly display name 
        /// </summary>
        public virtual string DisplayName
        {
            get { return this.name; }
        }

        /// <summary>
        /// This is a description of the selection. This is a longer name normally with more detailed information.
        /// </summary>
        public virtual string DisplayDescription
        {
            get { return string.Empty; }
        }

        public virtual string Category
        {
            get { return SearchableCommandCategory.Actions; }
        }

        public Guid Id { get; }

        public abstract void Invoke(IServiceProvider serviceProvider);

        public virtual object GetPropertyValue(string propertyName)
        {
            // The category property name is matched ignoring case under the current culture, so
            // the match can vary with the user's culture.
            if (string.Equals(propertyName, Properties.Resources.SearchCommandCategory, StringComparison.CurrentCultureIgnoreCase))
            {
                return this.Category;
            }

            // Any other property name yields null; use HasPropertyValue to tell a missing property
            // from a null value.
            return null;
        }

        public virtual bool HasPropertyValue(string propertyName)
        {
            return string.Equals(propertyName, Properties.Resources.SearchCommandCategory, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// This method is used to send the information about the command entry to a client.
        /// </summary>
        /// <returns>Returns a bundle holding the information about this actions. 
        /// The bundle will always contain entries for name and description</returns>
        public virtual JsonBundle ToBundle()
        {
            // The bundle always holds id, nameParts and description. Category and Name are not
            // included.
            return new JsonBundle()
                .Add("id", this.Id)
                .Add("nameParts", this.NameParts)
                .Add("description", this.DisplayDescription);
        }
    }
}
