/*
 * Seats a figure at the island's origin, with animation, flip and bubble offset taken from
 * Orientations by the orientation field. Only East and West seats can drink: ConfigureMan rolls
 * _drinking as 0, 1 or 2. The logic coroutine ends at once for 0, alternates idle pauses with
 * drinks for 1, and drinks continuously for 2.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin
{
  [ExecuteInEditMode]
	public class ManIslandSit : ManIslandBase
	{
		#region structs
		struct SitInfo
		{
			public string animation;
			public bool flip;
			public Vector2 bubble;
		}
		#endregion

		#region const
		private const float WaitTimeMin = 1f;
		private const float WaitTimeMax = 4f;
		#endregion

		/// <summary>
		/// This array is indexed by the integer value of ManIslandSitOrientation, so the entries
		/// must stay in the enum's order.
		/// </summary>
		static readonly SitInfo[] Orientations = new []
		{
			new SitInfo
			{
				animation = "sit_e",
				bubble = new Vector2(12f, 25f),
			},
			new SitInfo
			{
				animation = "sit_n",
				bubble = new Vector2(18f, 33f),
			},
			new SitInfo
			{
				animation = "sit_e",
				bubble = new Vector2(12f, 25f),
				flip = true,
			},
			new SitInfo
			{
				animation = "sit_s",
				bubble = new Vector2(18f, 23f),
			},
		};
		public ManIslandSitOrientation orientation;
		
		int _drinking = 0;
		#region implemented abstract members of ManIslandBase
		protected override void ConfigureMan(ManBase man)
		{
			_drinking = 0;
			if(orientation == ManIslandSitOrientation.East || orientation == ManIslandSitOrientation.West)
				_drinking = UnityEngine.Random.Range(0, 3);

			man.SetState(Orientations[(int)orientation].animation);
			man.flip = Orientations[(int)orientation].flip;

			man.SetBubblePosition(Orientations[(int)orientation].bubble, Orientations[(int)orientation].flip);

			man.transform.parent = transform;
			man.transform.localPosition = Vector2.zero;
			man.transform.localScale = Vector3.one;
		}
		protected override IEnumerator LogicCoroutine(ManBase man)
		{
			if(_drinking == 0)
			{
				_logic = null;
				yield break;
			}

			while(_isActive)
			{
				if(_drinking == 1)
				{
					// The pause uses sit_e whatever the orientation. The flip set in ConfigureMan
					// is left unchanged.
					man.SetState("sit_e");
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

				using(var state = man.SetStateAndWatch("sit_drink"))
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
			// Reuses the standing phrases from ManIslandStand, with isFixed set.
			return new ManBubbleConfig
			{
                message = RalteNex.Localization.GetMessage(ManIslandStand.Phrases[UnityEngine.Random.Range(0, ManIslandStand.Phrases.Length)]),
				isFixed = true,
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
