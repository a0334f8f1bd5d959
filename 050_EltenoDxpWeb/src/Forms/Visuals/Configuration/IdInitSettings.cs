/*
 * Holds a single Guid as initialization settings.
 */
using System;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class IdInitSettings
    {
        public Guid Id { get; set; }
    }
}
