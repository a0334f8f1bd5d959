/*
 * Backend image attributes holding a colour matrix, passed to the DrawImage overloads that take
 * SfImageAttributes.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
    [DoNotUseOutsideAssembly]
    internal interface IImageAttributesImpl : IDisposable
    {
        void SetColorMatrix(SfColorMatrix newColorMatrix);
    }
}
