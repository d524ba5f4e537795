/*
 * Base for an island slot that holds at most one man. SpawnMan creates him through a delegate,
 * then configures and preloads him. Activate starts the subclass's logic coroutine on the man
 * once. DetachMan and DestroyMan clear the man and the logic, so a later Activate starts a fresh
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	[ExecuteInEditMode]
	public abstract class ManIslandBase : MonoBehaviour
	{
		protected ManBase _man;
		public int maxLevel = -1;

		protected bool _isActive;
		protected IEnumerator _logic;


		public ManBase man { get { return _man; } }

		public ManBase SpawnMan( ManSpawnDelegate spawner, PPOpacityController parentOpacity, LotUI lotUi)
		{
			// An existing man is returned as-is; the spawner is not called again.
			if ( _man) {
				return _man;
			}

			_man = spawner( this, parentOpacity, lotUi );
			ConfigureMan( _man );
			_man.Preload();
			return _man;
		}

		public ManBase DetachMan()
		{
			ManBase man = _man;
			if ( !man ) {
				return null;
			}

			man.Unconfigure();
			_man = null;

			// The coroutine handle is dropped here but not stopped.
			_isActive = false;
			_logic = null;
			return man;
		}

		public void DestroyMan()
		{
			ManBase man = DetachMan();
			if ( !man ) {
				return;
			}
			Destroy( man.gameObject );
		}

		public void Activate()
		{
			if ( !_man ) {
				return;
			}

			_isActive = true;
			// The coroutine starts only when none is recorded and the subclass returns one, and it
			// runs on the man's MonoBehaviour.
			if ( _logic == null ) {
				_logic = LogicCoroutine( _man );
				if ( _logic != null ) {
					_man.StartCoroutine( _logic );
				}
			}
		}

		public void Deactivate()
		{
			_isActive = false;
		}

		protected virtual void ConfigureMan( ManBase man )
		{
		}

		protected virtual IEnumerator LogicCoroutine( ManBase man )
		{
			return null;
		}

		public virtual ManBubbleConfig GetBubbleConfig()
		{
			return default( ManBubbleConfig );
		}
	}
}
