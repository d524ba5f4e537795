/*
 * Places a standing figure at the island's origin that is clothed or naked by a coin toss in
 * ConfigureMan. By a second toss, it either drinks continuously or alternates 1 to 4 second idle
 * pauses with single drinks. LogicCoroutine reads both flags on each pass, and GetBubbleConfig
 * picks one of the common phrases, which ManIslandSit also uses.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ObvaLin
{
  [ExecuteInEditMode]
	public class ManIslandStand : ManIslandBase
	{
		private const float WaitTimeMin = 1f;
		private const float WaitTimeMax = 4f;
		/// <summary>
		/// ManIslandCleaner and ManIslandWorker reuse this offset after each move.
		/// </summary>
		public static readonly Vector2 BubblePosition = new Vector2(13f, 39f);
		public static readonly string[] Phrases = new string[] {
            "Bubbles.Common.1",
            "Bubbles.Common.2",
            "Bubbles.Common.3",
            "Bubbles.Common.4",
            "Bubbles.Common.5",
            "Bubbles.Common.6",
            "Bubbles.Common.7",
            "Bubbles.Common.8",
		};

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
				if(!_constantDrinking)
				{
					man.SetState(_naked ? "naked_idle" : "idle");
					Utilities.RandomizeSpeed(man);
					// The float Random.Range includes both ends, so a pause lasts 1 to 4 seconds,
					// counted in frame deltas.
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

				// A new watcher is made for each drink. The using block disposes it once the
				// animation reports finished.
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
			return new ManBubbleConfig
			{
                message = RalteNex.Localization.GetMessage(ManIslandStand.Phrases[UnityEngine.Random.Range(0, ManIslandStand.Phrases.Length)]),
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
