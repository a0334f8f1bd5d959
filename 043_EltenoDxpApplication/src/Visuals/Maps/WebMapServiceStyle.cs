/*
 * Maps an XML Style element to a named, titled style with an optional legend URL, and estimates
 * the bytes it occupies.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    [EltenoInternal]
    [XmlType("Style")]
    public class WebMapServiceStyle
    {
        public int ByteSize
        {
            get
            {
                // Six pointer-sized slots plus two bytes per character of Name and Title, plus the
                // legend's own estimate; null members add zero, so with 8-byte pointers, Name "ab"
                // alone gives 48+4=52.
                return Marshal.SizeOf(typeof (IntPtr))*6 + 2*(Name != null ? Name.Length : 0) + 2*(Title != null ? Title.Length : 0) +
                       (LegendUrl != null ? LegendUrl.ByteSize : 0);
            }
        }

        [XmlElement("LegendURL")] public WebMapServiceLegendUrl LegendUrl { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }
    }
}
