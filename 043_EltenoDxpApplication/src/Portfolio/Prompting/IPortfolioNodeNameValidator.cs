/*
 * Validates a node name, giving a reason through an out string.
 */
namespace Elteno.Dxp.Application.Portfolio.Prompting
{
    interface IPortfolioNodeNameValidator
    {
        bool ValidateName(string name, out string reason);
    }
}
