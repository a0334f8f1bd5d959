/*
 * Creates fitting models of one type, and gives that type, its identifier and a context menu name.
 * It checks licensing against a license manager and whether a given visual content is supported.
 */
using System;
using System.Security.Policy;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Application.Extension
{
	internal interface IFittingModelFactory
	{
		Type FittingModelType { get; }

		TypeIdentifier TypeId { get; }

		string ContextMenuName { get; }

		FittingModel Create();

		bool IsLicensed(LicenseManager licenceManager);

		bool SupportsVisualType(VisualContent visualContent);
	}
}
