/*
 * Shows a standing figure at the island's origin that is clothed or naked by a coin toss in
 * ConfigureMan. It either loops the drink animation or alternates random idle pauses with single
 * drinks. The bubble names the invitee taken from a ManInvitee component on the man, and it stays
 * empty when there is no such component.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ObvaLin
{
  [ExecuteInEditMode]
	public class ManIslandInvite : ManIslandBase
	{
		private const float WaitTimeMin = 1f;
		private const float WaitTimeMax = 4f;
		public static readonly Vector2 BubblePosition = new Vector2(13f, 39f);
		public static readonly string[] Phrases = new string[] {
            "Bubbles.Invite.1",
            "Bubbles.Invite.2",
		};

		/// <summary>
		/// Both flags are rolled in ConfigureMan and read by LogicCoroutine on every pass.
		/// </summary>
		bool _constantDrinking = false;
		bool _naked = false;
		#region implemented abstract members of ManIslandBase
		protected override void ConfigureMan(ManBase man)
		{
			_constantDrinking = UnityEngine.Random.value > 0.5f;
			_naked = UnityEngine.Random.value > 0.5f;
			if(_constantDrinking)
				man.SetState(_naked ? "naked_drink" : "drink");
			else
				man.SetState(_naked ? "naked_idle" : "idle");

			man.flip = UnityEngine.Random.value < 0.5f;

			man.SetBubblePosition(BubblePosition, man.flip);

			man.transform.parent = transform;
			man.transform.localPosition = Vector2.zero;
			man.transform.localScale = Vector3.one;
		}
		protected override IEnumerator LogicCoroutine(ManBase man)
		{
			while(_isActive)
			{
				// When _constantDrinking is set, this pause is skipped and the drink animation
				// plays back to back.
				if(!_constantDrinking)
				{
					man.SetState(_naked ? "naked_idle" : "idle");
					Utilities.RandomizeSpeed(man);
					var waitTime = UnityEngine.Random.Range(WaitTimeMin, WaitTimeMax);
					float time = 0;
					while(time < waitTime)
					{
						yield return null;
						time += Time.deltaTime;
					}
					if(!_isActive)
						break;
				}

				using(var state = man.SetStateAndWatch(_naked ? "naked_drink" : "drink"))
				{
					Utilities.RandomizeSpeed(man);
					while(!state.isFinished)
						yield return null;
				}
			}
			_logic = null;
		}
		public override ManBubbleConfig GetBubbleConfig()
		{
			// Returns an empty config when there is no man or no ManInvitee. Otherwise it formats
			// one of the two phrases with the invitee's shortName.
			var invitee = (man != null) ? man.GetComponent<ManInvitee>() : null;
			if(invitee == null)
			{
				return new ManBubbleConfig(){
				};
			}
			return new ManBubbleConfig
			{
				message = RalteNex.Localization.GetMessageFormat(ManIslandInvite.Phrases[UnityEngine.Random.Range(0, ManIslandInvite.Phrases.Length)], invitee.invitee.shortName),
			};
		}
		#endregion

    private void OnDrawGizmos()
    {
      Gizmos.color = Color.Lerp(Color.blue, Color.white, 0.25f);
      Gizmos.DrawSphere(transform.position, 3);
    }
  }
}
