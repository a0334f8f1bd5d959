// Usings every file of the application relies on.
// Range: the data layer's range; System.Range (Microsoft.Bcl.Memory, through Elteno.Dxp.Drawing) is newer than this code.
global using Range = Elteno.Dxp.Data.Range;
// The ordinal string extensions (ContainsOrdinal, ReplaceOrdinal, GetHashCodeOrdinal, IndexOfOrdinal, ...).
global using Elteno.Dxp.Shared;
// The document node extensions (GetAncestor<T>, ...).
global using Elteno.Dxp.Framework.Services;
