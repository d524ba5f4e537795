/*
 * Spawns the figure for the invitee set beforehand. It is a ManLWF from its prototype, animated by
 * the invitee's man type, with a ManInvitee component linking back to the invitee.
 */
using ObvaLin.Core;
using RalteNex;
using UnityEngine;

namespace ObvaLin
{
	public class SocialInviteeSpawner : ManSpawnHelper
	{
		public SocialInvitee invitee { get; set; }

		public ManBase Spawn(ManIslandBase island, PPOpacityController opacityController, LotUI lotUi)
		{
            ManLWF man = (ManLWF)ManBase.Create(ManLWF.prototype, island, opacityController, null);
            man.lwfName = invitee.GetManType();

			ManInvitee manInvitee = man.gameObject.AddComponent<ManInvitee>();
			manInvitee.invitee = invitee;

			return man;
		}
	}
}
