/*
 * Runs the cleaner routine with one change: the first pass draws no wait, so the figure starts
 * working, or walks off, at once instead of idling first. Placement and direction handling come
 * from ManIslandCleaner.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
	public class ManIslandWorker : ManIslandCleaner
	{
		#region implemented abstract members of ManIslandMoveBase
		protected override IEnumerator LogicCoroutine(ManBase man)
		{
			bool firstTime = true;
			while(_isActive)
			{
				// A zero wait stays zero after halving, so on the first pass both idle loops below
				// end without yielding.
				float waitTime = firstTime ? 0f : UnityEngine.Random.Range(3f, 7f);
				firstTime = false;
				var workProbability = 0.9f;

				if(UnityEngine.Random.value < workProbability)
				{
					waitTime *= 0.5f;
					man.SetState("idle");
					Utilities.RandomizeSpeed(man);
					float time = 0;
					while(time < waitTime)
					{
						yield return null;
						time += Time.deltaTime;
					}
					if(!_isActive)
						break;

					int workCycles = 3;
					for(int i = 0; i < workCycles; ++ i)
					{
						using(var state = man.SetStateAndWatch("work"))
						{
							Utilities.RandomizeSpeed(man);
							while(!state.isFinished)
								yield return null;
						}
					}
					if(!_isActive)
						break;
				}

				man.SetState("idle");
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

				var e = MoveCoroutine(manRoute, man, 50f);
				while(e.MoveNext())
					yield return e.Current;
				// Uses the same standing bubble offset as ManIslandStand after each walk.
				man.SetBubblePosition(ManIslandStand.BubblePosition, man.flip);
			}
			_logic = null;
		}

		#endregion
	}
}
