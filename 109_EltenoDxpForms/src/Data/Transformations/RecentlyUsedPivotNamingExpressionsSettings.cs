using System;
using System.Collections.Generic;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Version of the persisted preference layout for this class.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal class RecentlyUsedPivotNamingExpressionsSettings : PreferenceBase
	{
		#region Preference Properties
		private readonly PreferenceProperty<string[]> valueNamingExpressions;
		private readonly PreferenceProperty<string[]> transferNamingExpressions;
		private readonly PreferenceProperty<string[]> valueNamingExpressionsCommon;
		private readonly PreferenceProperty<int> numberOfNamingExpressionsToRemember;
		private readonly PreferenceProperty<string> defaultAggregationForNumeric;
		private readonly PreferenceProperty<string> defaultAggregationForStrings;
		private readonly PreferenceProperty<string> defaultAggregationsForOtherTypes;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="RecentlyUsedPivotNamingExpressionsSettings"/> class.
		/// </summary>
		public RecentlyUsedPivotNamingExpressionsSettings()
		{
			// The three aggregation defaults are stored per user only, unlike
			// the recent-expression lists below.
			defaultAggregationForNumeric = AddPreference(
				new PreferenceProperty<string>("DefaultAggregationForNumericType", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "Sum"));

			defaultAggregationForStrings = AddPreference(
				new PreferenceProperty<string>("DefaultAggregationForStringType", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "Concatenate"));

			defaultAggregationsForOtherTypes = AddPreference(
				new PreferenceProperty<string>("DefaultAggregationForOtherTypes", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "Count"));

			// This must be created before valueNamingExpressions, because that preference reuses
			// this one's default as its own.
			valueNamingExpressionsCommon = AddPreference(new PreferenceProperty<string[]>("DefaultNamingExpressions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new[] { Resources.PivotResultNamingExpression }));
			valueNamingExpressions = AddPreference(new PreferenceProperty<string[]>("NamingExpressions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, (string[])valueNamingExpressionsCommon.DefaultValue));
			transferNamingExpressions = AddPreference(new PreferenceProperty<string[]>("TransferNamingExpressions", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, new[] { "%A(%T)" }));
			numberOfNamingExpressionsToRemember = AddPreference(new PreferenceProperty<int>("NumberOfNamingExpressionsToRemember", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, 10));
		}

		/// <summary>
		/// The default aggregation method for numeric types.
		/// </summary>
		public string DefaultAggregationForNumericTypes { get { return defaultAggregationForNumeric.Value; } }

		/// <summary>
		/// The default aggregation method for string types.
		/// </summary>
		public string DefaultAggregationForStrings { get { return defaultAggregationForStrings.Value; } }

		/// <summary>
		/// The default aggregation method for all other types.
		/// </summary>
		public string DefaultAggregationForOtherTypes { get { return defaultAggregationsForOtherTypes.Value; } }
		/// <summary>
		/// The number of recently used naming expression to remember.
		/// </summary>
		public int NumberOfNamingExpressionsToRemember
		{
			get { return numberOfNamingExpressionsToRemember.Value; }
			set { numberOfNamingExpressionsToRemember.Value = value; }
		}

		/// <summary>
		/// Gets or sets the naming expressions for values.
		/// </summary>
		public IList<string> ValueNamingExpressions
		{
			// Each call builds a new list from the stored values, so changing the result persists
			// nothing until it is assigned back through the setter.
			get
			{
				List<string> list = new List<string>();

				foreach (var s in valueNamingExpressions.Value)
				{
					list.Add(s);
				}

				// Never below 3, and trimming stops at index 2. The first two stored entries are
				// therefore never removed to make room for a common expression.
				var numExp = Math.Max(list.Count, 3);

				foreach (string e in valueNamingExpressionsCommon.Value)
				{
					// Common expressions already in the list are skipped. Once trimming has
					// brought numExp down to 2, no further common expressions are appended.
					if (numExp > 2 && !list.Contains(e))
					{
						// Drops stored entries from the end until there is room. Example with
						// limit 10: ten stored entries and one missing common expression removes
						// index 9 and then appends the common one, so the count stays at 10.
						while (list.Count >= NumberOfNamingExpressionsToRemember && numExp > 2 && numExp <= list.Count)
						{
							list.RemoveAt(--numExp);
						}
						list.Add(e);
					}
				}

				return list;
			}

			set
			{
				// A null value throws here.
				string[] array = new string[value.Count];
				value.CopyTo(array, 0);
				valueNamingExpressions.Value = array;
			}
		}

		/// <summary>
		/// Gets or sets the naming expressions fort transfer.
		/// </summary>
		public IList<string> TransferNamingExpressions
		{
			get
			{
				// Returns the stored array as IList, which is fixed-size, so Add or Remove on the
				// result throws. To change it, assign a new list.
				return transferNamingExpressions.Value;
			}

			set
			{
				string[] array = new string[value.Count];
				value.CopyTo(array, 0);
				transferNamingExpressions.Value = array;
			}
		}

		#region methods

		/// <summary>
		/// Adds a value naming expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void AddValueNamingExpression(string expression)
		{
			// Reads through the getter, so any merged-in common expressions are also written back
			// to the stored list.
			int numberOfElements = NumberOfNamingExpressionsToRemember;
			var exp = new List<string>(ValueNamingExpressions);

			// Moves an existing entry to the front instead of duplicating it. Example: [a, b, c]
			// plus b gives [b, a, c].
			if (exp.Contains(expression))
			{
				exp.Remove(expression);
			}
			exp.Insert(0, expression);

			// Drops the oldest entries once the list exceeds the limit.
			while (exp.Count > numberOfElements)
			{
				exp.RemoveAt(exp.Count - 1);
			}

			ValueNamingExpressions = exp;
		}

		/// <summary>
		/// Adds a transfer naming expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void AddTransferNamingExpression(string expression)
		{
			int numberOfElements = NumberOfNamingExpressionsToRemember;
			var exp = new List<string>(TransferNamingExpressions);

			if (exp.Contains(expression))
			{
				exp.Remove(expression);
			}
			exp.Insert(0, expression);

			while (exp.Count > numberOfElements)
			{
				exp.RemoveAt(exp.Count - 1);
			}

			TransferNamingExpressions = exp;
		}

		#endregion

		#region PreferenceBase Members

		/// <summary>
		/// Gets the category to which the preferences belong. This is used when the preferences are presented in the UI.
		/// </summary>
		public override string Category
		{
			get { return "Transformations"; }
		}

		/// <summary>
		/// Gets the sub-category to which the preferences belong. This is used when the preferences are presented in the UI.
		/// </summary>
		public override string SubCategory
		{
			get
			{
				return "PivotPreferences";
			}
		}
		#endregion
	}
}
