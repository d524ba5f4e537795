/*
 * Lays a figure asleep at the island's origin with a random flip. It shows a random sleeping
 * phrase unless the island itself is rotated.
 */
using UnityEngine;
using System;

namespace ObvaLin
{
  [ExecuteInEditMode]
	public class ManIslandSleep : ManIslandBase
	{
		public static readonly string[] Phrases = new string[] {
            "Bubbles.Sleeping.1",
            "Bubbles.Sleeping.2",
            "Bubbles.Sleeping.3",
            "Bubbles.Sleeping.4",
            "Bubbles.Sleeping.5",
        };

		private bool _disableBubble;

		public static readonly Vector2 BubblePosition = new Vector2(16f, 23f);

		#region implemented abstract members of ManIslandBase

		protected override void ConfigureMan(ManBase man)
		{
			man.SetState("sleep");
			Utilities.RandomizeSpeed(man);

			man.flip = UnityEngine.Random.value < 0.5f;

			man.SetBubblePosition(BubblePosition, man.flip);
	
			man.transform.parent = transform;
			man.transform.localPosition = Vector2.zero;
			man.transform.localScale = Vector3.one;
			// With an identity local rotation, the man takes exactly the island's rotation.
			man.transform.localRotation = Quaternion.identity;
		
            // This is checked only here: any world rotation on the island makes GetBubbleConfig
            // return an empty config.
            _disableBubble = transform.rotation != Quaternion.identity;
		}
		public override ManBubbleConfig GetBubbleConfig()
		{
			if(_disableBubble)
				return new ManBubbleConfig();
			return new ManBubbleConfig
			{
                message = RalteNex.Localization.GetMessage(Phrases[UnityEngine.Random.Range(0, Phrases.Length)]),
			};
		}
		#endregion
	}
}
