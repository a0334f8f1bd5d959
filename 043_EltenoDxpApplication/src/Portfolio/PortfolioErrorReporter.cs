/*
 * Declares two small enumerations: a delete-or-cut reason and a list logic operation with explicit
 * values 0 to 2.
 */
namespace Elteno.Dxp.Application.Portfolio
{
    using log4net;

    using Elteno.Dxp.Application.Portfolio.Model;
    using Elteno.Dxp.Application.Portfolio.Prompting;
    using Elteno.Dxp.Application.Portfolio.Serialization;

    enum DeleteReason
    {
        Delete,
        Cut
    }

    enum ListLogicOperation
    {
        And = 0,
        Or = 1,
        Only = 2
    }
}
