/*
 * Forwards taps on this object's PPButtonBase, if it has one, to the assigned invitee's OnTap.
 */
using UnityEngine;

namespace ObvaLin
{
	public class ManInvitee : MonoBehaviour
	{
        public SocialInvitee invitee { get; set; }

		void Start()
		{
			PPButtonBase button = GetComponent<PPButtonBase>();
			if ( button ) {
				button.Tap = OnManTap;
			}
		}

		private void OnManTap( PPButtonBase button )
		{
            invitee.OnTap();
		}
	}
}
