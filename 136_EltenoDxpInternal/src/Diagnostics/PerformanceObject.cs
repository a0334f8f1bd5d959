using System;
using System.Diagnostics;
using System.Security;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Base class for all performance objects.
	/// </summary>
	internal abstract class PerformanceObject
	{
		/// <summary>
		/// Creation data for the counters.
		/// </summary>
		private readonly CounterCreationDataCollectionWrapper CreationData;

		/// <summary>
		/// The name of the performance counter category in the performance counter registry.
		/// </summary>
		private readonly string categoryName;

		/// <summary>
		/// Gets the name of the performance counter category.
		/// </summary>
		internal string CategoryName => this.categoryName;

		/// <summary>
		/// Gets or sets whether the performance counter category exists.
		/// </summary>
		public bool CategoryExists { get; set; }

		/// <summary>
		/// Constructs a new performance object.
		/// </summary>
		/// <param name="categoryName"> The category to base this performance object on.</param>
		/// <param name="creationData">The creation data used to create the <paramref name="categoryName"/>.</param>
		protected PerformanceObject(string categoryName, CounterCreationDataCollectionWrapper creationData)
		{
			this.categoryName = categoryName;
			CreationData = creationData;
		}

		/// <summary>
		/// Initializes a performance counter that has the instance name based on the current process.
		/// </summary>
		protected PerformanceCounterValueProducer CreatePerformanceCounter(string name)
		{
			// Names are matched case-insensitively; an unknown name falls back to Count instead of
			// failing.
			EltenoPerformanceCounterType type = EltenoPerformanceCounterType.Count;
			foreach (var item in CreationData.CounterCreationDataCollection)
			{
				if (String.Compare(name, item.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					type = item.Type;
					break;
				}
			}

			// A null categoryExists is passed here, while the other overload passes the caller's
			// known value.
			return new PerformanceCounterValueProducer(categoryName, name, type, null){RawValue = 0};
		}

		/// <summary>
		/// Initializes a performance counter that has the instance name based on the current process.
		/// </summary>
		protected PerformanceCounterValueProducer CreatePerformanceCounter(string name, bool categoryExists)
		{
			EltenoPerformanceCounterType type = EltenoPerformanceCounterType.Count;
			foreach (var item in CreationData.CounterCreationDataCollection)
			{
				if (String.Compare(name, item.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					type = item.Type;
					break;
				}
			}

			// RawValue is reset to 0 so each new producer starts from zero.
			return new PerformanceCounterValueProducer(categoryName, name, type, categoryExists){RawValue = 0};
		}
	}
}
