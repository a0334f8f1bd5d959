/*
 * Pairs a start and an end relative time and turns the pair into display labels. The default end
 * is Today for a Yesterday start, none for Now or Custom, and Now for every other start type. A
 * range that ends at its default gets a single label, other ranges with no Custom side get a from
 * label and a to label, and ranges with a Custom side get the generic custom label.
 */
using System.Collections.Generic;
using System.Globalization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Immutable representation of a range of dates such as "last 5 minutes" or "last 2 weeks to yesterday".
    /// </summary>
    [Immutable]
    internal sealed class RelativeTimeRange
    {
        private readonly RelativeTime start;
        private readonly RelativeTime end;

        /// <summary>
        /// start is dereferenced by IsDefaultEndTime and GetDisplayInfoLabels, and end by both as
        /// well.
        /// </summary>
        public RelativeTimeRange(RelativeTime start, RelativeTime end)
        {
            this.start = start;
            this.end = end;
        }

        public RelativeTime Start
        {
            get { return this.start; }
        }

        public RelativeTime End
        {
            get { return this.end; }
        }

        public bool IsDefaultEndTime
        {
            // For a Now or Custom start the default is null, so this is false unless the end's
            // type is itself null.
            get { return this.end.Type == GetDefaultEndType(this.start.Type); }
        }

        public static RelativeTimeType GetDefaultEndType(RelativeTimeType startType)
        {
            if (startType == RelativeTimeType.Now || startType == RelativeTimeType.Custom)
            {
                return null;
            }

            if (startType == RelativeTimeType.Yesterday)
            {
                return RelativeTimeType.Today;
            }

            return RelativeTimeType.Now;
        }

        /// <summary>
        /// Start 5 MinutesBeforeNow with end Now gives LabelLastNUnits with 5 and the plural short
        /// name; an amount of 1 gives LabelLastUnit with the singular name. Yesterday to Today has
        /// no amount and gives just the short display name.
        /// </summary>
        public IList<string> GetDisplayInfoLabels()
        {
            if (this.IsDefaultEndTime)
            {
                string labelText;

                if (this.start.HasAmountBeforeNow == false)
                {
                    labelText = this.start.Type.GetShortDisplayName(false);
                }
                else if (this.start.AmountBeforeNow == 1)
                {
                    labelText = Localization.Format(Resources.WhenClause_LabelLastUnit, this.start.Type.GetShortDisplayName(true));
                }
                else
                {
                    labelText = Localization.Format(Resources.WhenClause_LabelLastNUnits, this.start.AmountBeforeNow, this.start.Type.GetShortDisplayName(false));
                }

                return new string[] { labelText };
            }

            // Both ends are labelled separately, start as "from" and end as "to".
            if (this.start.Type != RelativeTimeType.Custom && this.end.Type != RelativeTimeType.Custom)
            {
                return new string[] { GetLabel(this.start, true), GetLabel(this.end, false) };
            }

            // Any range with a Custom start or end gets the single generic custom label.
            return new string[] { Resources.WhenClause_LabelCustom };
        }

        private static string GetLabel(RelativeTime time, bool from)
        {
            // With an amount, the FromAgo or ToAgo resource gets the amount and a short name that
            // is singular only when the amount is 1.
            if (time.HasAmountBeforeNow)
            {
                var isOneUnit = time.AmountBeforeNow == 1;
                
                return Localization.Format(
                    from ? Resources.WhenClause_LabelFromAgo : Resources.WhenClause_LabelToAgo,
                    time.AmountBeforeNow, time.Type.GetShortDisplayName(isOneUnit));
            }

            // Without an amount, the From or To resource gets the type's long name, lowercased
            // with the current culture.
            return Localization.Format(
                    from ? Resources.WhenClause_LabelFrom : Resources.WhenClause_LabelTo,
                    time.Type.LongDisplayName.ToLower(CultureInfo.CurrentCulture));
        }
    }
}
