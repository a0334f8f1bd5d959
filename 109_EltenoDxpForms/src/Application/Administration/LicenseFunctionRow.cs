/*
 * Presents one licensed function as a row of the license grid, forwarding most values to the
 * wrapped LicensedFunctionAdministration. It always reports itself as a function rather than a
 * license, with a function count of zero.
 */
namespace Elteno.Dxp.Forms.Application.Administration;

using Elteno.Dxp.Framework.License.Administration;

/// <summary>
/// License function row
/// </summary>
[Internal.DoNotUseOutsideAssembly]
internal class LicenseFunctionRow : LicenseRowBase
{
    private LicensedFunctionAdministration function;

    public LicenseFunctionRow(LicensedFunctionAdministration function)
    {
        this.function = function;
    }

    public override bool IsLicense => false;

    public override bool IsFunction => true;

    public override string Name
    {
        get
        {
            // A null or empty function name is shown as N/A.
            if (string.IsNullOrEmpty(this.function.Name))
            {
                return "N/A";
            }
            return this.function.Name;
        }
    }

    public override string Description => this.function.Description;

    public override LicenseEnabled Enabled
    {
        get
        {
            // A function has only two states here: true maps to All and false to None, and setting
            // any value other than None enables it.
            return this.function.Enabled ? LicenseEnabled.All : LicenseEnabled.None;
        }

        set
        {
            this.function.Enabled = !(value == LicenseEnabled.None);
        }
    }

    public override bool IsInherited => this.function.IsInherited;

    public override string InheritedFrom
    {
        get
        {
            // A row that is not inherited gives an empty string; otherwise the names of the groups
            // it inherits from are formatted by FormatInheritance.
            if (!this.IsInherited)
            {
                return string.Empty;
            }
            else
            {
                return FormatInheritance(this.function.InheritedFromGroupNames);
            }
        }
    }

    public override bool IsReadOnlyOrInherited => this.function.ReadOnly || this.IsInherited;

    public override bool IsReadOnly => this.function.ReadOnly;

    public override string ConfirmationMessage => this.function.ConfirmationMessage;

    public override int FunctionCount => 0;
}
