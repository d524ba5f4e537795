/*
 * A prompt popup created from the Social/VKRecoverPopup resource. TrySpawn returns null while the
 * last spawned one still exists, so only one shows at a time.
 */
using UnityEngine;

namespace ObvaLin
{
	public class VKRecoverPopup : PromptPopup
	{
		private static VKRecoverPopup _currentPopup;

		/////////////////////////////////////////////////////////////////////////
		#region Methods

		public static VKRecoverPopup TrySpawn()
		{
			if (_currentPopup)
			{
				return null;
			}

			return _currentPopup = PromptPopup.Spawn<VKRecoverPopup>(Resources.Load<VKRecoverPopup>("Social/VKRecoverPopup"));
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
