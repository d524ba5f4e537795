/*
 * Moves a walking figure between ManSpot points with eight direction-specific walk animations,
 * clothed or naked by a coin toss in ConfigureMan. Each pass of the logic coroutine draws a 3 to 7
 * second wait, sometimes splits it around one drink, idles, then walks one random route from the
 * current spot. ConfigureMoveDirection maps the move direction to a _walkMap entry.
 * ManIslandCleaner and ManIslandWorker build on this class.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
  public class ManIslandWalk : ManIslandMoveBase
	{
		#region structs
		protected struct WalkInfo
		{
			public string animation;
			public string nakedAnimation;
			public bool flip;
			public Vector2 bubble;
		}
		#endregion

		#region const
		protected const float WaitTimeMin = 3f;
		protected const float WaitTimeMax = 7f;
		protected const float DrinkProbability = 0.3f;
		protected const float WalkSpeed = 50f;
		/// <summary>
		/// These are 45-degree sectors, so a full turn holds exactly the eight _walkMap entries.
		/// </summary>
		protected const float WalkAnglePart = (float)(Math.PI / 4);
		#endregion
		public static readonly string[] Phrases = new string[] {
            "Bubbles.Walking.1",
            "Bubbles.Walking.2",
            "Bubbles.Walking.3",
            "Bubbles.Walking.4",
            "Bubbles.Walking.5",
            "Bubbles.Walking.6",
		};
		/// <summary>
		/// Entry i covers directions near i times 45 degrees counterclockwise from +x, so the order
		/// matters. Leftward sectors reuse the east-facing animations with flip set.
		/// </summary>
		protected static readonly WalkInfo[] _walkMap = new[]
		{
			new WalkInfo
			{
				animation = "walk_e",
				nakedAnimation = "naked_walk_e",
				bubble = new Vector2(15f, 44f),
			},
			new WalkInfo
			{
				animation = "walk_ne",
				nakedAnimation = "naked_walk_ne",
				bubble = new Vector2(14f, 36f),
			},
			new WalkInfo
			{
				animation = "walk_n",
				nakedAnimation = "naked_walk_n",
				bubble = new Vector2(15f, 48f),
			},
			new WalkInfo
			{
				animation = "walk_ne",
				nakedAnimation = "naked_walk_ne",
				bubble = new Vector2(14f, 36f),
				flip = true,
			},
			new WalkInfo
			{
				animation = "walk_e",
				nakedAnimation = "naked_walk_e",
				bubble = new Vector2(15f, 44f),
				flip = true,
			},
			new WalkInfo
			{
				animation = "walk_se",
				nakedAnimation = "naked_walk_se",
				bubble = new Vector2(14f, 38f),
				flip = true,
			},
			new WalkInfo
			{ // 6
				animation = "walk_s",
				nakedAnimation = "naked_walk_s",
				bubble = new Vector2(19f, 37f),
			},
			new WalkInfo
			{ // 7
				animation = "walk_se",
				nakedAnimation = "naked_walk_se",
				bubble = new Vector2(14f, 38f),
			},
		};
		public static readonly Vector2 StartBubblePosition = new Vector2(13f, 39f);

		bool _naked;
		#region implemented abstract members of ManIslandMoveBase
		protected override void ConfigureMan(ManBase man)
		{
			base.ConfigureMan(man);
			man.SetBubblePosition(StartBubblePosition, man.flip);
			// _naked also selects the naked walk animations later, in ConfigureMoveDirection.
			_naked = UnityEngine.Random.value > 0.5f;
			man.SetState(_naked ? "naked_idle" : "idle");
			man.flip = UnityEngine.Random.value < 0.5f;
		}
		protected override IEnumerator LogicCoroutine(ManBase man)
		{
			while(_isActive)
			{

				var waitTime = UnityEngine.Random.Range(WaitTimeMin, WaitTimeMax);

				if(UnityEngine.Random.value < DrinkProbability)
				{
					// With DrinkProbability, the wait is halved and spent both before the drink
					// and in the idle below. A 6 s draw becomes 3 s idle, one drink, then 3 s
					// idle; otherwise the full 6 s is idled.
					waitTime *= 0.5f;
					man.SetState(_naked ? "naked_idle" : "idle");
					Utilities.RandomizeSpeed(man);
					float time = 0;
					while(time < waitTime)
					{
						yield return null;
						time += Time.deltaTime;
					}
					if(!_isActive)
						break;

					using(var state = man.SetStateAndWatch(_naked ? "naked_drink" : "drink"))
					{
						Utilities.RandomizeSpeed(man);
						while(!state.isFinished)
							yield return null;
					}

					if(!_isActive)
						break;
				}

				man.SetState(_naked ? "naked_idle" : "idle");
				Utilities.RandomizeSpeed(man);
				float idleTime = 0;
				while(idleTime < waitTime)
				{
					yield return null;
					idleTime += Time.deltaTime;
				}
				if(!_isActive)
					break;
				ManRoute manRoute;
				if(!FindMoveRoute(_spot, out manRoute))
					continue;

				var e = MoveCoroutine(manRoute, man, WalkSpeed);
				while(e.MoveNext())
					yield return e.Current;
				// Restores the standing bubble offset after the walk entries replaced it.
				man.SetBubblePosition(StartBubblePosition, man.flip);
			}
			_logic = null;
		}

		protected override void ConfigureMoveDirection(ManBase man, Vector2 dir)
		{
			// Atan2 gives -π to π, and Repeat wraps that to 0 to 2π; adding 0.5 before flooring
			// rounds to the nearest sector. For (0, 1) the value is 2.5, giving index 2, walk_n.
			// For (1, -1) it is 7π/4, giving index 7, walk_se. For (1, -0.1) it is about 8.37,
			// which floors to 8 and wraps by % 8 to 0, walk_e.
			int index = Mathf.FloorToInt(((Mathf.Repeat(Mathf.Atan2(dir.y, dir.x), 2f * (float)Math.PI)) / WalkAnglePart)
                                         + .5f) % _walkMap.Length;

            man.SetState(_naked ? _walkMap[index].nakedAnimation : _walkMap[index].animation);
            man.flip = _walkMap[index].flip;
            man.SetBubblePosition(_walkMap[index].bubble, _walkMap[index].flip);
            lastBubblePos = _walkMap[index].bubble;
        }

    public override ManBubbleConfig GetBubbleConfig()
    {
      return new ManBubbleConfig
      {
        message = RalteNex.Localization.GetMessage(Phrases[UnityEngine.Random.Range(0, Phrases.Length)]),
        isFixed = true,
      };
    }

    #endregion
  }
}
