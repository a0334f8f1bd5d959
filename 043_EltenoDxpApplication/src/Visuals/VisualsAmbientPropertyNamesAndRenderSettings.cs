/*
 * Declares the ambient property names that page visuals inherit, a plain holder of visual render
 * settings, and synchronous wrappers around the asynchronous render calls of visuals and pages.
 * VisualRenderSettings starts its four Visibility values at Inherit and RenderPreview at false,
 * and its setters store any value without checks. Both RenderSync overloads tie a cancellation
 * token to the current progress and wait on the render task. If the wait is cancelled, they let
 * the current progress check for cancellation, then wrap whatever task exists with
 * RenderResult.FromTask.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using DataRow = Elteno.Dxp.Data.DataRow;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Ambient properties inherited by the visual contents of a page. These expose e.g. the ambient
	/// data table and ambient filtering.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class VisualsAmbientPropertyNames : AmbientPropertyNames
	{
		/// <summary>
		/// Protected constructor to prevent the construction of this class.
		/// </summary>
		protected VisualsAmbientPropertyNames()
		{
		}

		/// <summary>
		/// Name of the AmbientFiltering ambient value.
		/// </summary>
		public static AmbientPropertyName AmbientFiltering = CreateAmbientPropertyName("AmbientFiltering");

		/// <summary>
		/// Name of the AmbientMarking ambient value.
		/// </summary>
		public static AmbientPropertyName AmbientMarking = CreateAmbientPropertyName("AmbientMarking");

		/// <summary>
		/// Name of the AmbientDataTable ambient value.
		/// </summary>
		public static AmbientPropertyName AmbientDataTable = CreateAmbientPropertyName("AmbientDataTable");

		/// <summary>
		/// Name of the AmbientPage ambient value.
		/// </summary>
		public static AmbientPropertyName AmbientPage = CreateAmbientPropertyName("AmbientPage");
	}

	[ApiVersion("7.12.0")]
	public sealed class VisualRenderSettings
	{
		private Visibility showAnnotations;
		private Visibility showAxisLabels;
		private Visibility showLegend;
		private Visibility showTitle;
		/// <summary>
		/// Not assigned in the constructor, so it holds false until RenderPreview is set from
		/// inside the assembly.
		/// </summary>
		private bool renderPreview;

		[ApiVersion("7.12.0")]
		public VisualRenderSettings()
		{
			// Each visibility starts at Inherit rather than at the enum's zero value.
			this.showAxisLabels = Visibility.Inherit;
			this.showLegend = Visibility.Inherit;
			this.showTitle = Visibility.Inherit;
			this.showAnnotations = Visibility.Inherit;
		}

		[ApiVersion("7.12.0")]
		public Visibility ShowAnnotations
		{ 
			get 
			{ 
				return this.showAnnotations;  
			} 
			set 
			{ 
				this.showAnnotations = value; 
			} 
		}
		
		[ApiVersion("7.12.0")]
		public Visibility ShowAxisLabels 
		{ 
			get 
			{ 
				return this.showAxisLabels; 
			} 
			set 
			{ 
				this.showAxisLabels = value; 
			} 
		}
		
		[ApiVersion("7.12.0")]
		public Visibility ShowLegend 
		{ 
			get 
			{ 
				return this.showLegend; 
			} 
			set 
			{ 
				this.showLegend = value; 
			} 
		}
		
		[ApiVersion("7.12.0")]
		public Visibility ShowTitle 
		{ 
			get 
			{ 
				return this.showTitle; 
			} 
			set 
			{ 
				this.showTitle = value; 
			} 
		}

		internal bool RenderPreview 
		{
			get 
			{
				return this.renderPreview; 
			}	
			set 
			{
				this.renderPreview = value;
			} 
		}
	}

	internal static class VisualRenderExtensions
	{
		public static RenderResult RenderSync(this Visual visual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings)
		{
			CancellationToken cancellationToken;
			// The token comes from the current progress, so cancelling that progress stops both
			// the render and the wait. The using block disposes the returned handle after the
			// result is built.
			using (var cancellation = ProgressService.CreateCurrentProgressCancellationToken(out cancellationToken))
			{
				Task<RenderResult> task = null;
				try
				{
					// If RenderAsync itself throws OperationCanceledException before returning,
					// task stays null and FromTask receives null.
					task = visual.RenderAsync(resultSettings, visualSettings, cancellationToken);
					task.Wait(cancellationToken);
				}
				catch (OperationCanceledException)
				{
					// Runs only when the wait was cancelled. If CheckCancel returns normally,
					// execution falls through and a result is built from the task in whatever
					// state it is in.
					ProgressService.CurrentProgress.CheckCancel();
				}
				return RenderResult.FromTask(task);
			}
		}

		/// <summary>
		/// Same sequence as the Visual overload, using page render settings and Page.RenderAsync.
		/// </summary>
		public static RenderResult RenderSync(this Page page, RenderResultSettings resultSettings, PageRenderSettings pageSettings)
		{
			CancellationToken cancellationToken;
			using (var cancellation = ProgressService.CreateCurrentProgressCancellationToken(out cancellationToken))
			{
				Task<RenderResult> task = null;
				try
				{
					task = page.RenderAsync(resultSettings, pageSettings, cancellationToken);
					task.Wait(cancellationToken);
				}
				catch (OperationCanceledException)
				{
					ProgressService.CurrentProgress.CheckCancel();
				}
				return RenderResult.FromTask(task);
			}
		}
	}
}
