/*
 * Tracks when throttling ends: SetThrottlingDelayInSeconds sets TimeToRetry to UTC now plus the
 * delay, and IsRequestThrottled stays true until that moment.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal class SharepointThrottlingService
	{
		public DateTime TimeToRetry { get; private set; }

		public bool IsRequestThrottled
		{
			get
			{
				return DateTime.UtcNow < this.TimeToRetry;
			}
		}
		
		public void SetThrottlingDelayInSeconds(int delayInSeconds)
		{
			this.TimeToRetry = DateTime.UtcNow.AddSeconds(delayInSeconds);
		}
	}
}
