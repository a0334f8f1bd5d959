using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CurveFit {
	/// <summary>
	/// Holds one model parameter: its starting guess, whether it stays constant, and the fitted
	/// value with its standard deviation.
	/// </summary>
	internal sealed class CurveFitVariable {
		private readonly string name;
		private double? initialValue;
		private bool isConstant;
		private double value;
		private double stdDev;
		private readonly string description;

		/// <summary>
		/// Creates a regression variable.
		/// </summary>
		/// <param name="name">String representing the name of the variable.</param>
		internal CurveFitVariable(string name) : this(name, string.Empty) { }

		/// <summary>
		/// Creates a regression variable.
		/// </summary>
		/// <param name="name">String representing the name of the variable.</param>
		/// <param name="description">String representing the description of the variable.</param>
		internal CurveFitVariable(string name, string description) {
			this.name = name;
			this.initialValue = null;
			this.isConstant = false;
			this.value = 0.0;
			this.stdDev = 0.0;
			this.description = description;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name => name;

		/// <summary>
		/// Gets or sets the initial value.
		/// This value needs to be set before regression.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal double? InitialValue {
			get { return initialValue; }
			set { initialValue = value; }
		}

		/// <summary>
		/// Gets or sets if the variable is held constant during regression.
		/// </summary>
		public bool IsConstant {
			get { return isConstant; }
			set { isConstant = value; }
		}
		/// <summary>
		/// Gets the computed value of the variable.
		/// </summary>
		public double Value {
			get { return value; }
			[DoNotUseOutsideAssembly]
			internal set { this.value = value; }
		}
		/// <summary>
		/// Gets the calculated standard deviation of the computed value.
		/// </summary>
		public double StdDev {
			get { return stdDev; }
			[DoNotUseOutsideAssembly]
			internal set { stdDev = value; }
		}

		/// <summary>
		/// Gets the description of the variable.
		/// </summary>
		public string Description => description;
	}
}
