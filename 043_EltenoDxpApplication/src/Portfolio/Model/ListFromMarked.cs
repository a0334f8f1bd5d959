/*
 * Holds a ColumnAndMarking together with a group-by column name and a list name. Only the
 * ColumnAndMarking is fixed at construction; both strings can be changed later and are stored
 * without any null or empty check.
 */
namespace Elteno.Dxp.Application.Portfolio.Model
{
	internal class ListFromMarked
	{
		private readonly ColumnAndMarking columnAndMarking;
		private string groupByColumn;
		private string listName;

		public ListFromMarked( ColumnAndMarking columnAndMarking, string groupByColumn, string listName )
		{
			this.columnAndMarking = columnAndMarking;
			ListName = listName;
			GroupByColumn = groupByColumn;
		}

		public ColumnAndMarking ColumnAndMarking
		{
			get { return columnAndMarking; }
		}

		public string GroupByColumn
		{
			get { return groupByColumn; }
			set
			{
				groupByColumn = value;
			}
		}

		public string ListName
		{
			get { return listName; }	 
			set
			{
				listName = value;
			}			  	
		}
	}
}
