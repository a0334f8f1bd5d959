/*
 * Declares an internal class holding no state, with only an empty constructor.
 */
namespace Composite.Data.CompositeClient;

internal class ProcedureCache
{
    public ProcedureCache()
    {
    }
}
