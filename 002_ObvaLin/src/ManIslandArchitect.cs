/*
 * Island that holds one idle man at the island origin, without changing his flip, plus a bubble
 * offset. No logic coroutine runs. Bubble messages are chosen with the same no-repeat rule as
 * Anna's.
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
	public class ManIslandArchitect : ManIslandBase
	{
		public static readonly Vector2 BubblePosition = new Vector2( 13, 39 );

		public string[] ArchitectMessages = new[] {
			"Bubbles.WhatToBuild.1",
		};

		private int _lastArchitectMessage = -1;

		protected override void ConfigureMan(ManBase man)
		{
			man.SetState( "idle" );
			man.SetBubblePosition( BubblePosition, man.flip );

			var manTransform = man.transform;
			manTransform.parent = transform;
			manTransform.localPosition = Vector2.zero;
			manTransform.localScale = Vector3.one;
		}

		protected override IEnumerator LogicCoroutine( ManBase man )
		{
			_logic = null;
			return null;
		}

		public override ManBubbleConfig GetBubbleConfig()
		{
			int index;
			// With the single default message, Length > 1 fails, so Range(0, 1) always picks index
			// 0.
			if ( ArchitectMessages.Length > 1 && _lastArchitectMessage >= 0 && _lastArchitectMessage < ArchitectMessages.Length ) {
				index = Random.Range( 0, ArchitectMessages.Length - 1 );
				if ( index >= _lastArchitectMessage ) {
					++index;
				}
			} else {
				index = Random.Range( 0, ArchitectMessages.Length );
			}

			_lastArchitectMessage = index;

			return new ManBubbleConfig
			{
				message = Localization.GetMessage( ArchitectMessages[index] ),
			};
		}

		void OnDrawGizmos()
		{
			Gizmos.color = Color.Lerp( Color.blue, Color.white, 0.25f );
			Gizmos.DrawSphere( transform.position, 3.0f );
		}
	}
}
