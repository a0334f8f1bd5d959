using System;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Creates an URL from a key
    /// </summary>
    internal delegate Uri UrlGenerator(string key);

    /// <summary>
    /// Creates an <see cref="UrlGenerator"/> for a particular web view given a view's ID.
    /// </summary>
    internal delegate UrlGenerator UrlGeneratorFactory(Guid viewId);
}
