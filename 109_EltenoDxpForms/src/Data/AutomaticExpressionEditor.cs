using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Infoscreens;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Base.Expressions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Infoscreens;
using Elteno.Dxp.Data.Infoscreens.Snippets;
using Elteno.Dxp.Data.Internal;
using Elteno.Dxp.Data.Preprocessing.Methods;
using Elteno.Dxp.Data.Preprocessing.Services;
using Elteno.Dxp.Data.Preprocessing.Settings;
using Elteno.Dxp.Data.Preprocessing.Sidebar;
using Elteno.Dxp.Data.Preprocessing.Targets;
using Elteno.Dxp.Data.Preprocessing.Test;
using Elteno.Dxp.Data.Preprocessing.Values;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Visuals.Commands.Default;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Application.Core;
using Elteno.Dxp.Forms.Application.Extras;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Common;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Data.InformationDesigner.Commands.Sidebar.Actions;
using Elteno.Dxp.Forms.Data.InformationDesigner.Model.UndoRedo;
using Elteno.Dxp.Forms.Data.Infoscreens;
using Elteno.Dxp.Data.Expressions.Preprocessing.Preprocessor.Dialog;
using Elteno.Dxp.Data.Expressions.Preprocessing.Preprocessor.Sidebar;
using Elteno.Dxp.Forms.Data.Test;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Data.Transformations.Dialog;
using Elteno.Dxp.Forms.Data.Transformations.GroupBy;
using Elteno.Dxp.Forms.Framework.Layout;
using Elteno.Dxp.Forms.Framework.Loader;
using Elteno.Dxp.Forms.Framework.Serialization;
using Elteno.Dxp.Forms.Visuals.Controls;
using Elteno.Dxp.Forms.Visuals.Filters;
using Elteno.Dxp.Work.Command;
using Action=Elteno.Dxp.Framework.ApplicationModel.Action;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Called when the sample value of an expression has changed.
	/// </summary>
	/// <param name="newSampleValue">The new sample value.</param>
	/// <param name="isPreprocessorEntitiesUsed">Whether preprocessor entities are used.</param>
	internal delegate void NotifySampleValueChanged(ExpressionSample newSampleValue, bool isPreprocessorEntitiesUsed);
}
