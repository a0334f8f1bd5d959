namespace Elteno.Dxp.Services.Data.InformationModel
{
    using System;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the InformationModelserver methods used to manage Elements.
    /// </summary>
    internal interface IElementManager
    {
        /// <summary>
        /// Adds a new Element to the Information Model.
        /// </summary>
        /// <param name="element">The element to be added.</param>
        /// <param name="ignoreWarnings">Specifies whether to ignore warnings during save.</param>
        /// <returns>The added Element.</returns>
        IMElement AddElement(IMElement element, bool ignoreWarnings);

        /// <summary>
        /// Loads a single Element from the Information Model.
        /// </summary>
        /// <param name="elementId">Id of the element to be loaded.</param>
        /// <returns>An Element corresponding to the id specified.</returns>
        IMElement LoadElement(string elementId);

        /// <summary>
        /// Loads multiple Elements from the Information Model.
        /// </summary>
        /// <param name="elementIds">Ids of the elements to be loaded.</param>
        /// <returns>An array of Elements corresponding to the ids specified.</returns>
        IMElement[] LoadElements(string[] elementIds);

        /// <summary>
        /// Updates an existing Element.
        /// </summary>
        /// <param name="element">The element to be updated.</param>
        /// <param name="ignoreWarnings">Specifies whether to ignore warnings during save.</param>
        /// <returns>The updated Element.</returns>
        IMElement UpdateElement(IMElement element, bool ignoreWarnings);

        /// <summary>
        /// Validates multiple elements in the Information Model. An error is indicated if the Element does not exist.
        /// </summary>
        /// <param name="elementIds">The id's of the elements to be validated.</param>
        /// <returns>A list of validated elements.</returns>
        ValidationResult[] ValidateElements(string[] elementIds);
        
        /// <summary section="Secondary Methods">
        /// Find joins based on the attributes of an information link.
        /// </summary>
        /// <param name="informationLink">The information link.</param>
        /// <returns>An array of joins.</returns>
        Join[] FindJoins(InformationLink informationLink);

        /// <summary section="Secondary Methods">
        /// Gets sql based on the attributes of an information link.
        /// </summary>
        /// <param name="informationLink">The information link.</param>
        /// <returns>An editable sql string.</returns>
        EditableSql[] GetSql(InformationLink informationLink);

        /// <summary section="Secondary Methods">
        /// Adds a table alias and allows for changing the database name and schema for a particular table alias.
        /// </summary>
        /// <param name="name">The new table alias name.</param>
        /// <param name="tablePath">Path for an existing table. Note that there must already exist an identical real table somewhere in the tree for the alias to be present.
        /// That is, attempting to add a table alias in a data source that has never had a corresponding table will not succeed.</param>
        DataSourceElement AddTableAlias(string name, DataSourceElementPath tablePath);

        /// <summary section="Secondary Methods">
        /// Returns all available DataSourceTypes in the system.
        /// </summary>
        /// <returns>An array of DataSourceTypes.</returns>
        DataSourceType[] ListDataSourceTypes();

        /// <summary section="Secondary Methods">
        /// DataSource related elements such as catalog and schemas are returned for the given path.
        /// </summary>
        /// <param name="path">The current path</param>
        DataSourceElement[] ListDataSourceElements(DataSourceElementPath path);

        /// <summary section="Secondary Methods">
        /// Fetch the DataSourceElement accessed by the path.
        /// </summary>
        /// <param name="path">The path to access a single DataSourceElement</param>
        DataSourceElement LoadDataSourceElement(DataSourceElementPath path);

        /// <summary section="Secondary Methods">
        /// Removes a set of named tablealiases.
        /// </summary>
        /// <param name="tableAliasPaths">Paths for the table aliases to be removed.</param>
        void RemoveTableAliases(DataSourceElementPath[] tableAliasPaths);

        /// <summary section="Secondary Methods">
        /// Gets all information links that has the table alias as a source.
        /// </summary>
        /// <param name="tableAliasPaths">Paths for the table aliases which dependent elements are searched for.</param>
        TableAliasDependencies[] GetDependentElementsForAliases(DataSourceElementPath[] tableAliasPaths);

        /// <summary section="Secondary Methods">
        /// Replaces an arbitrary String (From) with another (To) in given connection's Data Source properties, e.g. Catalog and Schema.
        /// </summary>
        /// <param name="id">The ID of the DataSource object to Update catalog and/or schema settings on.</param>
        /// <param name="fromCatalog">The catalog string to be replaced.</param>
        /// <param name="toCatalog">The new catalog string.</param>
        /// <param name="fromSchema">The sschema string to be replaced.</param>
        /// <param name="toSchema">The new schema string.</param>
        /// <returns>Returns the number of objects updated. 0 if nothing was replaced.</returns>
        long UpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema);

        /// <summary section="Secondary Methods">
        /// This method is a test-run of UpdateDataSource() where only the effected values are returned.
        /// </summary>
        /// <param name="id">The ID of the DataSource object to Update catalog and/or schema settings on.</param>
        /// <param name="fromCatalog">The catalog string to be replaced.</param>
        /// <param name="toCatalog">The new catalog string.</param>
        /// <param name="fromSchema">The sschema string to be replaced.</param>
        /// <param name="toSchema">The new schema string.</param>
        /// <returns>Returns all values effected by the call.</returns>
        string[] TestUpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema);
    }
}
