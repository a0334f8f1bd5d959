/*
 * Reasons a comparison can report two things as inconsistent, such as differing equality, counts,
 * types or fields.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal enum InconsistentReason
    {
        EqualsDiffer,
        CountDiffer,
        TypeDiffer,
        RenameDiffer,
        MissingReference,
        TypeError,
        FieldCountDiffer,
        MissingField,
        TODO
    }
}
