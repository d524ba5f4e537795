/*
 * An alert popup with group and invite buttons. Spawn creates it from the Social/VKPearlsPopup
 * resource and sets its message.
 */
using RalteNex;
using UnityEngine;

namespace ObvaLin
{
	public class VKPearlsPopup : AlertPopup
	{
		public PPSpriteButton groupButton = null;

		public PPSpriteButton inviteButton = null;

		/////////////////////////////////////////////////////////////////////////
		#region Methods

		public static VKPearlsPopup Spawn(string message)
		{
			VKPearlsPopup dialog = AlertPopup.Spawn<VKPearlsPopup>(Resources.Load<VKPearlsPopup>("Social/VKPearlsPopup"));
			dialog.message = message;
			return dialog;
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
