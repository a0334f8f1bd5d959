using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Represents a resize handle.
	/// </summary>
	internal sealed class ResizeHandle
	{
		private readonly float originalWidth;
		private readonly Alignment alignment;
		private readonly ResizeCallback resizeMethod;
		private readonly DocumentNode owner;
		private readonly Guid stickyGuid;
		private readonly RangeF availableSpanRange;

		/// <summary>
		/// Creates a new resize handle with the given alignment.
		/// </summary>
		/// <param name="owner">The AreaNode that is being resized.</param>
		/// <param name="originalWidth">The original width the handle represents.</param>
		/// <param name="alignment">The alignment.</param>
		/// <param name="resizeMethod">A method that will handle the actual size change.</param>
		/// <param name="availableSpanRange">The range of sizes that are possible using this handle to set size.</param>
		public ResizeHandle(DocumentNode owner, float originalWidth, Alignment alignment, ResizeCallback resizeMethod, RangeF availableSpanRange)
		{
			this.owner = owner;
			this.originalWidth = originalWidth;
			this.alignment = alignment;
			this.resizeMethod = resizeMethod;
			this.availableSpanRange = availableSpanRange;
			// One id per handle groups every SetSize call made through this handle into the same
			// sticky transaction.
			this.stickyGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Gets a value indicating whether the handle is horizontal or not.
		/// </summary>
		/// <returns>A value indicating whether the handle is horizontal or not.</returns>
		public bool IsHorizontal
		{
			get
			{
				// A handle of a Top or Bottom area is horizontal and is dragged vertically; Left and
				// Right, and any other alignment, return false.
				return this.alignment == Alignment.Top || this.alignment == Alignment.Bottom;
			}
		}

		/// <summary>
		/// Gets the alignment.
		/// </summary>
		/// <value>The alignment.</value>
		public Alignment Alignment
		{
			get
			{
				return this.alignment;
			}
		}

		/// <summary>
		/// Gets the original width associated with the handle.
		/// </summary>
		public float OriginalWidth
		{
			get
			{
				return this.originalWidth;
			}
		}

		/// <summary>
		/// Sets the size of the resized object.
		/// </summary>
		/// <param name="size">The new size.</param>
		public void SetSize(Size size)
		{
			if (this.resizeMethod != null)
			{
				if (this.owner != null)
				{
					// All size changes made through this handle join one sticky transaction, so a
					// drag becomes a single document change.
					this.owner.Transactions.ExecuteStickyTransaction(this.stickyGuid, delegate { this.resizeMethod(this, size); });
				}
				else
				{
					// Without an owner there are no transactions, so the callback runs directly.
					this.resizeMethod(this, size); 
				}
			}
		}

		internal RangeF AvailableSpanRange { get => availableSpanRange; }
	}
}
