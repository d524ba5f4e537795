/*
 * Wraps one VK friend who can be invited, read from a JSON object. It fills the base invitee's
 * short name and gender, and opens the invite popup for that friend when tapped.
 */
using LitJson;
using RalteNex;
using System;

namespace ObvaLin
{
	public class VKInvitee : SocialInvitee
	{
		public string id { get; private set; }
		public string firstName { get; private set; }
		public string lastName { get; private set; }
		public string photoUrlDefault { get; private set; }
		public string photoUrlRetina { get; private set; }
		
		public VKInvitee(JObject data)
		{
			id = data.String("id") ?? string.Empty;
			
			string firstName = data.String("first_name") ?? string.Empty;
			this.shortName = firstName;
			this.firstName = firstName;
			this.lastName = data.String("last_name") ?? string.Empty;
			
			isFemale = data.Int("sex") == 1;
			
			photoUrlDefault = data.String("photo_100");
			photoUrlRetina = data.String("photo_200");
		}
		
		/// <summary>
		/// The seed comes from the full name, so two invitees with identical first and last names
		/// get the same visual seed.
		/// </summary>
		protected override int GetVisualRandomSeed()
		{
			return (firstName + " " + lastName).GetHashCode();
		}
		
		public override void OnTap()
		{
			VKInviteePopup popup = Popup.Spawn(UnityEngine.Resources.Load<VKInviteePopup>("Social/VKInviteePopup"));
			popup.SetData(this, (VKSocialProvider)GlobalSingleton<SocialManager>.current.provider);
		}
	}
}
