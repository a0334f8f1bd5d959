using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The views of a data connection as the views in connection dialog edits them: Orders, to
	/// which Customers joins through the relation R on CustomerId. Customers has a Geography
	/// hierarchy from Country to City.
	/// </summary>
	public class ConnectionViewsTests
	{
		private static MutableDataSchema OrdersAndCustomers()
		{
			var schema = new MutableDataSchema();
			MutableDataTableSchema orders = schema.AddTable("Orders", "Orders");
			orders.AddColumn("OrderId", DataValueType.Int);
			orders.AddColumn("CustomerId", DataValueType.Int);
			MutableDataTableSchema customers = schema.AddTable("Customers", "Customers");
			customers.AddColumn("CustomerId", DataValueType.Int);
			MutableDataColumnSchema country = customers.AddColumn("Country", DataValueType.String);
			MutableDataColumnSchema city = customers.AddColumn("City", DataValueType.String);
			MutableDataHierarchySchema geography = customers.AddHierarchy("Geography", DataHierarchyType.Balanced);
			geography.Columns.Add(country);
			geography.Columns.Add(city);
			return schema;
		}

		/// <summary>
		/// The user hides the joined City: the view keeps the other joined columns and leaves out
		/// the hierarchy that needs City, as it does for a hidden column of its own table.
		/// </summary>
		[Fact]
		public void HidingAJoinedColumnOfAHierarchyLeavesTheHierarchyOut()
		{
			MutableDataSchema schema = OrdersAndCustomers();
			MutableDataTableSchema orders = schema.Tables[0], customers = schema.Tables[1];
			schema.AddRelation("R", customers, orders).AddColumnPair(customers.Columns["CustomerId"], orders.Columns["CustomerId"]);
			var view = new VirtualJoinViewBuilder("Orders", "Orders");
			var path = new MutableVirtualJoinViewRelationPath();
			path.RelationNames.Add("R");
			view.AddRelationPath(path);
			view.SetColumnVisible(new[] { "R" }, "City", false);

			DataTableSchema table = view.Build().CreateSchema(schema.AsImmutable());

			Assert.Equal(new[] { "OrderId", "CustomerId", "CustomerId#R", "Country#R" }, table.Columns.Select(c => c.Name).ToArray());
			Assert.Empty(table.Hierarchies);
		}

		/// <summary>
		/// The user relates Customers to Orders in the dialog, then adds the related tables to the
		/// Orders view: Customers joins through the user's relation.
		/// </summary>
		[Fact]
		public void AddingRelatedTablesFollowsTheUsersRelation()
		{
			var modelling = new DataConnectionModellingBuilder(new DataAdapterTypeIdentifier("Test"));
			modelling.AdapterDataSchema = new AdapterDataSchema(OrdersAndCustomers().AsImmutable()).AsMutable();
			var relation = new DataAccessRelationBuilder { Name = "R", PrimaryKeyTableName = "Customers", ForeignKeyTableName = "Orders" };
			relation.ColumnNamePairs.Add(Tuple.Create("CustomerId", "CustomerId"));
			modelling.RelationBuilders.Add(relation);
			var view = new VirtualJoinViewBuilder("Orders", "Orders");
			modelling.VirtualJoinViewBuilders.Add(view);
			VirtualJoinViewsModel model = VirtualJoinViewsModel.Create(null, null, modelling, null);

			model.AddRelationPaths(view, new MutableVirtualJoinViewRelationPath(), 1, new HashSet<string>());

			Assert.Equal(new[] { "R" }, Assert.Single(view.RelationPaths).RelationNames);
		}
	}
}
