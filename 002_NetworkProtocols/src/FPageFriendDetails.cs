/// <summary>
/// Friend-details page that reuses the social player-details page under the name "FriendDetails".
/// </summary>
public class FPageFriendDetails : FPageSocialPlayerDetails
{
		// Construction and Destruction	
		///////////////////////////////////////////////////////
		public FPageFriendDetails() : base("FriendDetails")
		{
		}

		protected override void UpdateButtons()
		{
				base.UpdateButtons();
		}

}
