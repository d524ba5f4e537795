/*
 * Island that holds one man standing idle and flipped at the island origin, with a bubble offset.
 * No logic coroutine runs. Each bubble message is chosen at random from AnnaMessages and is never
 * the same as the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using RalteNex;

namespace ObvaLin
{
	[ExecuteInEditMode]
	public class ManIslandAnna : ManIslandBase
	{
		public static readonly Vector2 BubblePosition = new Vector2( 13, 39 );

		public string[] AnnaMessages = new[] {
			"Bubbles.Anna.1",
			"Bubbles.Anna.2",
			"Bubbles.Anna.3",
		};

		private int _lastAnnaMessage = -1;

		protected override void ConfigureMan(ManBase man)
		{
			man.SetState( "idle" );
            // The bubble offset is mirrored using this flip setting.
            man.flip = true;
			man.SetBubblePosition( BubblePosition, man.flip );

			var manTransform = man.transform;
			manTransform.parent = transform;
			manTransform.localPosition = Vector2.zero;
			manTransform.localScale = Vector3.one;
		}

		protected override IEnumerator LogicCoroutine( ManBase man )
		{
			// Returning null means Activate starts no coroutine.
			_logic = null;
			return null;
		}

		public override ManBubbleConfig GetBubbleConfig()
		{
			int index;
			// Draws from one fewer message and steps past the last index, so a message never
			// repeats. Example: 3 messages, last 1: Range(0, 2) gives 0 or 1, and 1 becomes 2. The
			// first call draws from all of them.
			if ( AnnaMessages.Length > 1 && _lastAnnaMessage >= 0 && _lastAnnaMessage < AnnaMessages.Length ) {
				index = Random.Range( 0, AnnaMessages.Length - 1 );
				if ( index >= _lastAnnaMessage ) {
					++index;
				}
			} else {
				index = Random.Range( 0, AnnaMessages.Length );
			}

			_lastAnnaMessage = index;

			return new ManBubbleConfig
			{
				message = Localization.GetMessage( AnnaMessages[index] ),
			};
		}

		void OnDrawGizmos()
		{
			Gizmos.color = Color.Lerp( Color.blue, Color.white, 0.25f );
			Gizmos.DrawSphere( transform.position, 3.0f );
		}
	}
}
