/*
 * Abstract base for island visitors: static factories instantiate a prefab and call Configure. A
 * tap opens a visitor popup when ManInfo is present, and speech bubbles are placed, shown and
 * faded out. Bubble positions are mirrored in x so the bubble lies toward the opposite side of
 * world x = 0 from the man. CreateBubble loads the bubble prefab once into a static field, and
 * ShowBubble is a coroutine that grows, holds, shrinks and destroys a bubble. Spawn helpers come
 * from a small static pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObvaLin
{
	public abstract class ManBase : MonoBehaviour
	{
		private static ManBubble _bubblePrototype;
		/// <summary>
		/// Pool of reusable spawn helpers; ReleaseSpawnHelper keeps at most two.
		/// </summary>
		private static Stack<ManSpawnHelper> _spawnData = new Stack<ManSpawnHelper>(2);

		[SerializeField] protected  PPButtonBase button;
		public ManIslandBase island { get; private set; }

		private Vector3 _bubblePosition;
		private bool _bubbleFlip;
		private ManBubble _bubble;
		private ManInfo _manInfo;
		
		public abstract float opacity { get; set; }
		public abstract bool flip { get; set; }

		public static ManBase Create(GameObject prototype, ManIslandBase island, PPOpacityController opacityController, ManInfo manInfo)
		{
			var go = Instantiate( prototype );
			var man = go.GetComponent<ManBase>();
			man.Configure( island, opacityController, manInfo );
			return man;
		}

        public static ManBase Create( string type, ManIslandBase island, PPOpacityController opacityController, ManInfo manInfo )
        {
            // This overload always uses the ManLWF prototype. The type string becomes lwfName only
            // when there is no ManInfo.
            var go = Instantiate( ManLWF.prototype );
            var man = go.GetComponent<ManLWF>();
            if ( manInfo == null ) {
                man.lwfName = type;
            }
            man.Configure( island, opacityController, manInfo );
            return man;
        }

        public static ManSpawnHelper AcquireSpawnHelper()
        {
            if( _spawnData.Count > 0 )
                return _spawnData.Pop();
            else
                return new ManSpawnHelper();
        }

        public static void ReleaseSpawnHelper( ManSpawnHelper helper )
        {
            // Every released helper is reset. Once the pool already holds two, further helpers are
            // freed instead of kept.
            helper.Reset();

            if ( _spawnData.Count < 2 )
                _spawnData.Push( helper );
            else
                helper.Free();
        }

        public virtual void Configure(
			ManIslandBase island,
			PPOpacityController opacityController,
			ManInfo manInfo )
		{
			this.island = island;
			this._manInfo = manInfo;
			// The button is optional; without one the man does not react to taps.
			if(button)
			    button.Tap = OnManTap;
		}

		public virtual void Unconfigure()
		{
			island = null;
		}

		public virtual void Preload()
		{
		}

		public void OnManTap( PPButtonBase baseButton )
		{
			// Men without ManInfo ignore taps.
			if ( _manInfo != null ) {
				var popup = Instantiate(SingletonBehaviour<MainGame>.current.newVisitorPopupPrototype,
					new Vector3( 0, 0, 20 ), Quaternion.identity );
				popup.SetData( _manInfo );
				popup.closeButton.Tap = popup.Close;
				popup.yourVisitorLabel.text = RalteNex.Localization.GetMessage( "Main.YourVisitor" );

				popup.nameChangeButtonContainer.SetActive( false );
				popup.hatButtonContainer.SetActive( true );

				// The hat button shows once the hat tutorial is passed or while it is the current
				// stage, and is hidden otherwise.
				if ( !GlobalSingleton<GameCore>.current.tutorialData.hatsPassed && GlobalSingleton<GameCore>.current.tutorialData.stage != TutorialStage.HatTutorial ) {
					popup.hatButtonContainer.SetActive( false );
				}
			}
		}

		public void SetBubblePositionNew( Vector2 pos, bool flip )
		{
			Transform t = transform;
			// Mirrors x when the man and the offset are on the same side of x = 0. Example: a man
			// at x = 50 with offset (13, 39) stores (-13, 39). Here a value of 0 counts as the
			// positive side.
			if ( ( t.position.x >= 0.0f && pos.x >= 0.0f ) || ( t.position.x < 0.0f && pos.x < 0.0f ) ) {
				pos.x = -pos.x;
			}

			_bubblePosition = pos;

			if ( !_bubble || _bubble.isFixed ) {
				return;
			}

			_bubble.transform.localPosition = pos;
		}

		public void SetBubblePosition( Vector2 pos, bool flip )
		{
			// Same mirroring as SetBubblePositionNew, except that 0 counts as the negative side.
			// Because the mirrored value is stored, calling again with it changes nothing unless
			// the man has crossed x = 0.
			if ( transform.position.x <= 0.0f && pos.x <= 0.0f ) {
				pos.x = -pos.x;
			} else if ( transform.position.x > 0.0f && pos.x > 0.0f ) {
				pos.x = -pos.x;
			}

			_bubblePosition = pos;

			if ( _bubble && !_bubble.isFixed ) {
				Transform t = _bubble.transform;
				t.localPosition = pos;

				Vector3 s = t.localScale;
				// When the bubble's x scale and position disagree in sign, both the bubble and its
				// content are flipped. Their product stays the same, so the content's net
				// orientation does not change.
				if ( Mathf.Sign( s.x ) >= 0.0f != Mathf.Sign( pos.x ) >= 0.0f ) {
					s.x = -s.x;
					t.localScale = s;

					s = _bubble.content.localScale;
					s.x = -s.x;
					_bubble.content.localScale = s;
				}
			}
		}

		public ManBubble CreateBubble( ManBubbleConfig config )
		{
			if ( !_bubblePrototype ) {
				_bubblePrototype = Resources.Load<ManBubble>( "Prefabs/ManBubble" );
			}

			// Re-applies the stored offset for the man's current side before the new bubble copies
			// it.
			SetBubblePosition( _bubblePosition, false );
			ManBubble bubble = Instantiate( _bubblePrototype );
			bubble.isFixed = config.isFixed;
			Transform bubbleTransform = bubble.transform;
			bubbleTransform.parent = transform;
			bubbleTransform.localPosition = _bubblePosition;

			// A bubble on the left is mirrored, and its content is mirrored back.
			if ( _bubblePosition.x < 0 ) {
				bubble.content.localScale = new Vector3( -1.0f, 1.0f, 1.0f );
				bubbleTransform.localScale = new Vector3( -1.0f, 1.0f, 1.0f );
			}

			// Message text is wrapped with a width argument of 15.
			bubble.label.text = RalteNex.PPText.Wrap( config.message, 15 );
			// Only the latest bubble is remembered, for the position setters.
			return _bubble = bubble;
		}

		public IEnumerator ShowBubble( ManBubble bubble, float waitTime )
		{
			// Each phase stops if the bubble's transform is gone, which happens when the bubble is
			// destroyed elsewhere.
			if ( !bubble ) {
				yield break;
			}

			Transform tr = bubble.transform;
			float time = 0;
			while ( time < 0.6f ) {
				if ( tr == null ) {
					yield break;
				}

				float t = time / 0.6f;
				float s = Easings.easeInOutBack( 0.1f, 0.75f, t );
				// Grow phase of 0.6 s: the eased scale keeps the existing x sign, and opacity
				// rises linearly with t.
				tr.localScale = new Vector3( Mathf.Sign( tr.localScale.x ) * s, s, 1 );
				bubble.opacityController.opacity = t;
				yield return null;
				time += Time.deltaTime;
			}

			if ( tr == null ) {
				yield break;
			}

			// Sets the y scale to the magnitude of x and opacity to 1 before the hold.
			tr.localScale = new Vector3( tr.localScale.x, Mathf.Abs( tr.localScale.x ), 1 );
			bubble.opacityController.opacity = 1.0f;

			while ( waitTime > 0.0f ) {
				yield return null;
				waitTime -= Time.deltaTime;
			}

			time = 0;
			while ( time < 0.6f ) {
				if ( tr == null ) {
					yield break;
				}

				float t = time / 0.6f;
				// Shrink phase of 0.6 s from the current size toward 0.1, with opacity (1 − t)²,
				// e.g. 0.25 at t = 0.5.
				float s = Mathf.Lerp( Mathf.Abs( tr.localScale.x ), 0.1f, t );
				tr.localScale = new Vector3( Mathf.Sign( tr.localScale.x ) * s, s, 1 );
				bubble.opacityController.opacity = ( 1 - t ) * ( 1 - t );
				yield return null;
				time += Time.deltaTime;
			}

			if ( tr == null ) {
				yield break;
			}

			bubble.opacityController.opacity = 0.0f;
			Destroy( bubble.gameObject );
		}

        public abstract void SetState(string state);
        public abstract ManState SetStateAndWatch(string state);
        public abstract void Speed(float speed);

        public abstract void SetHat(string name);
	}
}
