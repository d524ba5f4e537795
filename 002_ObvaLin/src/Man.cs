/*
 * Visitor whose look is a single PPSprite: states are played by name, flip mirrors the sprite's x
 * scale, and SetHat does nothing. SetStateAndWatch hands back a pooled State that holds a retained
 * animation cookie. Disposing that State releases the cookie and returns the State to a static
 * pool shared by all Man instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObvaLin
{
	public class Man : ManBase 
	{
		public PPSprite sprite;

        /// <summary>
        /// Shared by every Man; the capacity of 2 is only a starting size, since Dispose pushes
        /// without limit.
        /// </summary>
        private static Stack<ManState> _statePool = new Stack<ManState>( 2 );

        public override float opacity {
			get {
				return sprite.opacity;
			}
			set {
				sprite.opacity = value;
			}
		}

		public override bool flip {
			get {
				return sprite.scale.x < 0;
			}
			set {
				// Setting flip also resets the y scale to 1.
				sprite.scale = value ? new Vector2( -1, 1 ) : Vector2.one;
			}
		}

		public override void Configure(
			ManIslandBase island,
			PPOpacityController opacityController,
            ManInfo manInfo )
		{
			base.Configure( island, opacityController, manInfo );
			sprite.opacityController = opacityController;
		}

		public override void Preload()
		{
			base.Preload();
			sprite.spriteBundle.Preload();
		}

		public override void SetState(string state)
		{
			sprite.Play( state );
		}

		public override ManState SetStateAndWatch(string state)
		{
            sprite.Play(state);

            State inst;
            // A pooled State is reused when one is available; Initialize replaces any cookie it
            // still holds.
            if (_statePool.Count == 0) {
                inst = new State(_statePool);
            } else {
                inst = ( State )_statePool.Pop();
            }

            inst.Initialize(sprite.GetCookie());
            return inst;
		}

		public override void Speed(float speed)
		{
			sprite.Speed( speed );
		}

        public override void SetHat(string name)
        {
        }

        private class State: ManState
        {
            private PPSpriteAnimationCookie _cookie;

            public State(Stack<ManState> pool) : base( pool )
            {
            }

            public override bool isFinished
            {
                get
                {
                    return _cookie.isFinished;
                }
            }

            public void Initialize( PPSpriteAnimationCookie cookie )
            {
                if ( _cookie != null )
                {
                    _cookie.Release();
                }
                // The cookie is retained here and released in Reset or in the next Initialize, so
                // each State holds at most one.
                _cookie = cookie.Retain();
            }

            protected override void Reset()
            {
                if ( _cookie != null )
                {
                    _cookie.Release();
                    _cookie = null;
                }
            }
        }
	}
}
