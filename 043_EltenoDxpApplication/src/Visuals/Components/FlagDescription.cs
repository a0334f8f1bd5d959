/*
 * Holds a named boolean with an optional expression, and the two-argument constructor sets the
 * expression to an empty string. DimensionDescriptionCollection.GetFlag finds these by name.
 */
using System;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class FlagDescription
	{
		private readonly string name;
		private readonly bool flag;
		private readonly string expression;

		public FlagDescription(string name, bool flag) : this(name, flag, String.Empty)
		{
		}

		public FlagDescription(string name, bool flag, string expression)
		{
			this.name = name;
			this.flag = flag;
			this.expression = expression;
		}

		internal string Name
		{
			get { return name; }
		}

		internal bool Flag
		{
			get { return flag; }
		}

		internal string Expression
		{
			get { return expression; }
		}
	}
}
