/*
 * Chooses which prompt wrapper an Excel import dialog gets and forwards data-loading callbacks to
 * the wrapped Excel2PromptModel.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Import
{
	[NotPersisted]
	[Serializable]
	internal abstract class Excel2PromptModelWrapper : ICallbackEnabledPromptModel
	{
		private readonly Excel2PromptModel excel2PromptModel;
		public Excel2PromptModelWrapper(Excel2PromptModel excel2PromptModel)
		{
			this.excel2PromptModel = excel2PromptModel;
		}

		public Excel2PromptModel Excel2PromptModel
		{
			get { return this.excel2PromptModel; }
		}

		/// <summary>
		/// Prefers the rich wrapper whenever the service can prompt it. The basic wrapper is used
		/// only when there is more than one worksheet, so a single-sheet file without rich
		/// prompting gets null, meaning no prompt is offered.
		/// </summary>
		public static Excel2PromptModelWrapper Create(IPromptUserService promptUserService, Excel2DataSourceSettings settings)
		{
			if (promptUserService.CanPrompt(typeof(RichExcel2PromptModelWrapper)))
			{
				return new RichExcel2PromptModelWrapper(new Excel2PromptModel(settings));
			}
			if (promptUserService.CanPrompt(typeof(BasicExcel2PromptModelWrapper)) && settings.WorksheetNames.Count > 1)
			{
				return new BasicExcel2PromptModelWrapper(new Excel2PromptModel(settings));
			}
			return null;
		}

		public static Excel2PromptModelWrapper Create(IPromptUserService promptUserService, ExcelDataSourceSettings settings)
		{
			if (promptUserService.CanPrompt(typeof(RichExcel2PromptModelWrapper)))
			{
				return new RichExcel2PromptModelWrapper(new Excel2PromptModel(settings));
			}
			if (promptUserService.CanPrompt(typeof(BasicExcel2PromptModelWrapper)) && settings.GetUnquotedWorksheetNames().Count > 1)
			{
				return new BasicExcel2PromptModelWrapper(new Excel2PromptModel(settings));
			}
			return null;
		}

		/// <summary>
		/// Explicit implementation, so callbacks reach the model only through the interface, and
		/// SetCallbacks must run before any preview load.
		/// </summary>
		void ICallbackEnabledPromptModel.SetCallbacks(IPromptModelCallbacks callbacks)
		{
			this.excel2PromptModel.SetCallbacks(callbacks);
		}
	}
}
