namespace Elteno.Dxp.Application.WebView
{
	using System;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;

	/// <summary>
	/// Class that represents a pending read result.
	/// </summary>
	internal sealed class PendingReadResult : ReadResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PendingReadResult"/> class.
		/// </summary>
		/// <param name="id">The ID of the pending operation.</param>
		public PendingReadResult(Guid id)
		{
			this.Id = id;
		}

		/// <summary>
		/// Gets the status of this read result.
		/// </summary>
		public override ReadResultStatus Status
		{
			get
			{
				// Status reports Pending, and the body carries the id the client can use to refer
				// to the pending operation.
				return ReadResultStatus.Pending;
			}
		}

		/// <summary>
		/// Gets the ID of the pending operation.
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// Gets the headers and body content of this read result without taking the read result status into account.
		/// </summary>
		/// <returns>The headers and body content of this read result.</returns>
		protected override HttpContent GetContentCore()
		{
			// Example body: {"id":"<guid>"}, sent as UTF-8 JSON.
			var bundle = new JsonBundle().Add("id", this.Id);
			return new HttpContent("application/json;charset=UTF-8", bundle.ToJson());
		}
	}
}
