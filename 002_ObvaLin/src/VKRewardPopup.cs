/*
 * An alert popup created from the Social/VKRewardPopup resource. TrySpawn returns null while the
 * last spawned one still exists, so only one shows at a time.
 */
using UnityEngine;

namespace ObvaLin
{
	public class VKRewardPopup : AlertPopup
	{
		private static VKRewardPopup _currentPopup;
		
		/////////////////////////////////////////////////////////////////////////
		#region Methods
		
		public static VKRewardPopup TrySpawn()
		{
			if (_currentPopup)
			{
				return null;
			}
			
			return _currentPopup = Popup.Spawn<VKRewardPopup>(Resources.Load<VKRewardPopup>("Social/VKRewardPopup"));
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
