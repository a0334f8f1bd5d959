/*
 * Describes the service section of a WMS capabilities response, read by XmlSerializer under the
 * type name Service, and estimates its size in the cache.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    [EltenoInternal]
    [XmlType("Service")]
    public class WebMapServiceService
    {
        public int ByteSize
        {
            get
            {
                // Six pointer sizes, plus two bytes per character of Name and Title (a null string
                // counts as zero), plus a fixed 12; on 64-bit with Name "wms" and an empty Title:
                // 48 + 6 + 0 + 12 = 66.
                return Marshal.SizeOf(typeof (IntPtr))*6 + 2*(Name != null ? Name.Length : 0) + 2*(Title != null ? Title.Length : 0) +
                       12;
            }
        }

        public int LayerLimit { get; set; }

        public int MaxHeight { get; set; }

        public int MaxWidth { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }
    }
}
