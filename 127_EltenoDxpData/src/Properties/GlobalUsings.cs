// The string helpers (ContainsOrdinal, ReplaceOrdinal, ...) that the files of this assembly call
// without a using live in Elteno.Dxp.Shared (part 110).
global using Elteno.Dxp.Shared;
