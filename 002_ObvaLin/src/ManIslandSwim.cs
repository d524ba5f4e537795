/*
 * Moves a swimming figure between ManSpot points. After a random 0.5 to 3.5 second idle, it
 * follows one random route from its current spot at base speed 50, then faces a random side.
 * ConfigureMoveDirection switches to the swim animation and bubble for the move, and
 * GetBubbleConfig shows a fixed swimming phrase.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
  public class ManIslandSwim : ManIslandMoveBase
	{
    #region const
    private const float WaitTimeMin = 0.5f;
    private const float WaitTimeMax = 3.5f;
		private const float DrinkProbability = 0.3f;
		private const float SwimSpeed = 50f;
		#endregion
		public static readonly string[] Phrases = new string[] {
            "Bubbles.Swimming.1",
            "Bubbles.Swimming.2",
            "Bubbles.Swimming.3",
            "Bubbles.Swimming.4",
            "Bubbles.Swimming.5",
            "Bubbles.Swimming.6",
		};
		#region const
		public static readonly Vector2 BubblePositionIdle = new Vector2(17f, 17f);
        public static readonly Vector2 BubblePositionSwim = new Vector2(-27f, 16f);
		#endregion
		#region implemented abstract members of ManIslandMoveBase
		protected override void ConfigureMan(ManBase man)
		{
			base.ConfigureMan(man);
			man.SetState("swim_idle");
			man.flip = UnityEngine.Random.value < 0.5f;
			man.SetBubblePosition(BubblePositionIdle, man.flip);
		}
		protected override IEnumerator LogicCoroutine(ManBase man)
		{
			while(_isActive)
			{
				var waitTime = UnityEngine.Random.Range(WaitTimeMin, WaitTimeMax);
				// After a move, this runs in the same frame as MoveCoroutine's last step,
				// replacing the swim state that step left set.
				man.SetState("swim_idle");
				Utilities.RandomizeSpeed(man);
				float time = 0;
				while(time < waitTime)
				{
					yield return null;
					time += Time.deltaTime;
				}
				if(!_isActive)
					break;
				ManRoute moveRoute = default(ManRoute);
				if(!FindMoveRoute(_spot, out moveRoute))
					continue;
				var e = MoveCoroutine(moveRoute, man, SwimSpeed);
				while(e.MoveNext())
					yield return e.Current;

				man.flip = UnityEngine.Random.value < 0.5f;
				man.SetBubblePosition(BubblePositionIdle, man.flip);
			}
			_logic = null;
		}

		protected override void ConfigureMoveDirection(ManBase man, Vector2 dir)
		{
			man.SetState("swim");
            // Facing depends only on horizontal direction: flip is set when moving toward positive
            // x. lastBubblePos is stored so MoveCoroutine keeps reapplying the swim offset every
            // frame.
            man.flip = dir.x > 0;
			man.SetBubblePosition(BubblePositionSwim, man.flip);
			lastBubblePos = BubblePositionSwim;
		}

    public override ManBubbleConfig GetBubbleConfig()
    {
      return new ManBubbleConfig
      {
        message = RalteNex.Localization.GetMessage(ManIslandSwim.Phrases[UnityEngine.Random.Range(0, ManIslandSwim.Phrases.Length)]),
        isFixed = true,
      };
    }

    #endregion
  }
}
