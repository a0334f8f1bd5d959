namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class UserInfo
	{
		private readonly string userId;
		private readonly UserDisplayInfo displayInfo;

		public UserInfo(string userId, UserDisplayInfo displayInfo)
		{
			this.userId = userId;
			this.displayInfo = displayInfo;
		}

		/// <summary>
		/// The user id
		/// </summary>
		public string UserId => this.userId;

		/// <summary>
		/// The display info
		/// </summary>
		public UserDisplayInfo DisplayInfo => this.displayInfo;
	}
}
