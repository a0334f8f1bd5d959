/*
 * Exposes the minimum-producing TimeSpan binning under the public name BinByTimeSpan. It adds the
 * localized description, the display name and the binning-functions section, and inherits
 * calculation and formatting unchanged.
 */
using Elteno.Dxp.Data.Computations;
using BinByTimeSpanDescription = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.Methods.BinningMethods
{
    internal class PublicBinByTimeSpanMethod : BinByTimeSpanMethod, IPublicMethod
    {
        public PublicBinByTimeSpanMethod()
            : base("BinByTimeSpan", true)
        {
        }

        public string Description
        {
            get { return BinByTimeSpanDescription.BinByTimeSpanDescription; }
        }

        public string Section
        {
            get { return Computations.Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return BinByTimeSpanDescription.BinByTimeSpanDisplayName; }
        }
    }
}
