using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a render result of a visualization.
	/// </summary>
	[ApiVersion("7.12.0")]
	public sealed class RenderResult
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(RenderResult));
		private readonly byte[] imageData;
		private readonly string error;
		private readonly bool validInLive;

		/// <summary>
		/// A result built from image data has no error, so IsValid depends only on the data being
		/// non-null.
		/// </summary>
		internal RenderResult(byte[] imageData, bool validInLive = false)
		{
			Robustness.ValidateArgumentNotNull(nameof(imageData), imageData);

			this.imageData = imageData;
			this.validInLive = validInLive;
		}

		/// <summary>
		/// An error result has no image data, so WriteTo writes nothing and IsValid is false.
		/// </summary>
		internal RenderResult(string errorMessage)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("errorMessage", errorMessage);

			error = errorMessage;
		}

		/// <summary>
		/// Returns true if the result is generated without error.
		/// </summary>
		public bool IsValid
		{
			[ApiVersion("7.12.0")]
			get => imageData != null && string.IsNullOrEmpty(error);
		}

		internal string Error => error;

		internal bool ValidInLive => validInLive;

		/// <summary>
		/// Gets the rendered result, a <see cref="Image"/>, or null if the result is not valid.
		/// </summary>
		[ApiVersion("7.12.0")]
		[Obsolete("This API will not work on Linux. Please use WriteTo instead.")]
		public Image AsImage() => AsInternalImage().ConvertToSystemDrawing(true);

		/// <summary>
		/// Gets the rendered result, a <see cref="SfImage"/>, or null if the result is not valid.
		/// </summary>
		internal SfImage AsInternalImage() => imageData.ToImage(false);

		/// <summary>
		/// Writes the rendered result to a stream.
		/// </summary>
		[ApiVersion("7.12.0")]
		public void WriteTo(Stream outputStream)
		{
			if (imageData != null)
			{
				outputStream.Write(imageData, 0, imageData.Length);
			}
		}

		/// <summary>
		/// A null, canceled or still running task becomes an error result; only a completed task
		/// hands back its own result.
		/// </summary>
		internal static RenderResult FromTask(Task<RenderResult> task)
		{
			if (task != null)
			{
				if (task.IsCanceled)
				{
					return new RenderResult("Render task canceled");
				}
				else if (task.IsCompleted)
				{
					// A faulted task also counts as completed, so reading Result here rethrows its
					// exception wrapped in an AggregateException.
					return task.Result;
				}
			}

			return new RenderResult("Render task not completed");
		}
	}
}
