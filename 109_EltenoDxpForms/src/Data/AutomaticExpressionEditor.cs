using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Forms.Visuals.Filters;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Called when the sample value of an expression has changed.
	/// </summary>
	/// <param name="newSampleValue">The new sample value.</param>
	/// <param name="isPreprocessorEntitiesUsed">Whether preprocessor entities are used.</param>
	internal delegate void NotifySampleValueChanged(ExpressionSample newSampleValue, bool isPreprocessorEntitiesUsed);
}
