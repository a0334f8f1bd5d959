using System;

namespace Composite.Data.CompositeClient
{
	/// <summary>
	/// One statement parameter as the statements hand it to the wire encoders: its position or
	/// name, its declared CompositeDbType (as an int) and, for an input, its value.
	/// </summary>
	internal class ParameterImpl
	{
		private readonly int index;
		private readonly string name;
		private readonly int compositeDbType;
		private readonly object value;

		public ParameterImpl(int index, int compositeDbType, object value = null)
		{
			this.index = index;
			this.compositeDbType = compositeDbType;
			this.value = value;
		}

		public ParameterImpl(string name, int compositeDbType, object value = null)
		{
			this.name = name;
			this.compositeDbType = compositeDbType;
			this.value = value;
		}

		/// <summary>The position of the parameter; 0 for a named one.</summary>
		public int GetIndex()
		{
			return index;
		}

		/// <summary>The name of the parameter; null for a positional one.</summary>
		public string GetName()
		{
			return name;
		}

		public int GetCompositeDbType()
		{
			return compositeDbType;
		}

		public object GetValue()
		{
			return value;
		}
	}
}
