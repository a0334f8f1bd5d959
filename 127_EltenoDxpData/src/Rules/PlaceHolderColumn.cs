/*
 * Holds a placeholder column name and forms Axis-prefixed references from it: name X gives
 * [Axis.X] as Expression and Axis.X unescaped.
 */
namespace Elteno.Dxp.Data.Rules {
	internal class PlaceHolderColumn {
		public PlaceHolderColumn(string placeHolderColumnName) {
			this.placeHolderColumnName = placeHolderColumnName;
		}

		public string Name {
			get { return this.placeHolderColumnName; }
		}

		public string Expression {
			get { return "[Axis." + this.placeHolderColumnName + "]"; }
		}

		public string UnescapedExpression {
			get { return "Axis." + this.placeHolderColumnName; }
		}

		readonly string placeHolderColumnName;

	}
}
