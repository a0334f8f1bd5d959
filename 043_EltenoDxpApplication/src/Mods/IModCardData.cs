/*
 * Supplies the parts of one mod card: certificate bytes, a JSON card bundle, metadata and an SVG
 * icon.
 */
namespace Elteno.Dxp.Application.Mods
{
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Application.WebView;

    interface IModCardData
    {
        byte[] GetCertificateBytes();

        JsonBundle GetCardBundle();

        ModMetadata GetMetadata();

        SvgReadResult GetSvgIcon();
    }
}
