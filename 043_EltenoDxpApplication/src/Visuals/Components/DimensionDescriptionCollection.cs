using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Holds the dimensions and flags described for one plot, in insertion order. Lookups return
	/// the first match in that order, so the order of AddDimension calls decides which candidate
	/// wins.
	/// </summary>
	internal class DimensionDescriptionCollection : IEnumerable<DimensionDescription>
	{
		private readonly List<DimensionDescription> dimensions;
		private readonly List<FlagDescription> flags;
		private readonly string plotName;

		public DimensionDescriptionCollection(string plotName)
		{
			dimensions = new List<DimensionDescription>();
			flags = new List<FlagDescription>();
			this.plotName = plotName;
		}
		internal int Count
		{
			get { return dimensions.Count; }
		}

		internal string PlotName
		{
			get { return plotName; }
		}

		public IEnumerator<DimensionDescription> GetEnumerator()
		{
			return dimensions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return dimensions.GetEnumerator();
		}

		internal void AddDimension(DimensionDescription dimension)
		{
			dimensions.Add(dimension);
		}

		/// <summary>
		/// Will first look for a dimensions that has been specified with the correct hint and which has not already been used. If we can not find that one, we will return
		/// the first dimension that has not already been used.
		/// </summary>
		/// <param name="hintName">Hint name of the dimension</param>
		/// <param name="usedDimensions">List of dimensions that has already been used, we are not going to use any of these.</param>
		/// <returns>The found dimension, null if none can be found.</returns>
		internal DimensionDescription GetDimension(string hintName, IList<DimensionDescription> usedDimensions)
		{
			return GetDimension(hintName, false, false, usedDimensions);
		}

		/// <summary>
		/// Will first look for a categorical dimension that has been specified with the correct hint and which has not already been used. If we can not find that one, we will return
		/// the first categorical dimension that has not already been used.
		/// </summary>
		/// <param name="hintName">Hint name of the dimension</param>
		/// <param name="usedDimensions">List of dimensions that has already been used, we are not going to use any of these.</param>
		/// <returns>The found dimension, null if none can be found.</returns>
		internal DimensionDescription GetCategoricalDimension(string hintName, IList<DimensionDescription> usedDimensions)
		{
			return GetDimension(hintName, true, false, usedDimensions);
		}

		/// <summary>
		/// Will first look for a measure that has been specified with the correct hint and which has not already been used. If we can not find that one, we will return
		/// the first measure that has not already been used.
		/// </summary>
		/// <param name="hintName">Hint name of the measure</param>
		/// <param name="usedDimensions">List of dimensions that has already been used, we are not going to use any of these.</param>
		/// <returns>The found measure, null if none can be found.</returns>
		internal DimensionDescription GetContinuousDimension(string hintName, IList<DimensionDescription> usedDimensions)
		{
			return GetDimension(hintName, false, true, usedDimensions);
		}

		/// <summary>
		/// Will look for a object that has been specified with the correct hint and which has not already been used. Categorical and continuous differences are not taken into account
		/// </summary>
		/// <param name="hintName">Hint name of the dimension</param>
		/// <param name="usedDimensions">List of dimensions that has already been used, we are not going to use any of these.</param>
		/// <returns>The found dimension, null if none can be found.</returns>
		internal DimensionDescription GetObject(string hintName, IList<DimensionDescription> usedDimensions)
		{
			foreach(var dimension in dimensions)
			{
				// Unlike GetDimension, this skips IsValid, so empty expressions and axis-referring
				// ones can be returned. The non-short-circuit & still calls Contains even when the
				// name differs.
				if (!usedDimensions.Contains(dimension) & dimension.Name == hintName)
				{
					return dimension;
				}
			}
			return null;
		}
		
		internal void AddFlag(FlagDescription flagDescription)
		{
			flags.Add(flagDescription);
		}
	
		/// <summary>
		/// Returns the first flag with the given name. Duplicate names are allowed, but later ones
		/// are never found.
		/// </summary>
		internal FlagDescription GetFlag(string name)
		{
			foreach (var flag in flags)
			{
				if (flag.Name == name)
				{
					return flag;
				}
			}
			return null;
		}

		/// <summary>
		/// A candidate fails if its expression is empty or if IsThenReferringAxisExpression is set.
		/// Under forceCategorical it must be a dimension, and under forceContinuous a measure.
		/// </summary>
		private static bool IsValid(DimensionDescription dimension, bool forceCategorical, bool forceContinuous)
		{
			if (IsEmpty(dimension))
				return false;

			if (dimension.IsThenReferringAxisExpression)
				return false;

			if (forceCategorical && !dimension.IsDimension)
				return false;

			if (forceContinuous && !dimension.IsMeasure)
				return false;

			return true;
		}

		private static bool IsEmpty(DimensionDescription dimensionCandidate)
		{
			// "<>" counts as empty as well as a null or empty string.
			if(string.IsNullOrEmpty(dimensionCandidate.Expression) || dimensionCandidate.Expression == "<>")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This takes two passes: first an unused valid entry whose Name equals the hint, then any
		/// unused valid entry. A null hint simply falls through to the second pass. Returns null
		/// when every valid entry is already in usedDimensions.
		/// </summary>
		private DimensionDescription GetDimension(string hintName, bool forceCategorical, bool forceContinuous, IList<DimensionDescription> usedDimensions)
		{
			foreach (var dimension in dimensions)
			{
				if (!usedDimensions.Contains(dimension) && IsValid(dimension, forceCategorical, forceContinuous) && dimension.Name == hintName)
				{
					return dimension;
				}
			}
			foreach (var dimension in dimensions)
			{
				if (!usedDimensions.Contains(dimension) && IsValid(dimension, forceCategorical, forceContinuous))
				{
					return dimension;
				}
			}
			return null;
		}
	}
}
