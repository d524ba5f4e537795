// Stand-in for the Unity engine (a host program, not rebuilt): coroutines and what they can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	/// <summary>Already done: nothing is loaded in the background here.</summary>
	public class AsyncOperation : YieldInstruction
	{
	}

	/// <summary>
	/// A running IEnumerator of a MonoBehaviour. It ends with its owner (destroyed or deactivated), and a coroutine
	/// waiting on it then goes on.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly string _methodName;
		internal bool _done;
		object _wait;
		double _resumeAt;
		int _stepFrame = -1;
		Coroutine _waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_owner = owner;
			_routine = routine;
			_methodName = methodName;
		}

		internal bool Ready()
		{
			// A coroutine goes on in a later frame than the one it yielded in.
			if (_stepFrame == EngineHost._frame)
				return false;
			switch (_wait)
			{
				case Coroutine c: return c._done;
				case WaitForSeconds _: return EngineHost._time >= _resumeAt;
				case WWW w: return w.isDone;
				default: return true;
			}
		}

		internal void Step()
		{
			if (_done)
				return;
			_stepFrame = EngineHost._frame;
			bool more;
			try
			{
				more = _routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				more = false;
			}
			if (_done)
				return;
			if (!more)
			{
				_done = true;
				// As in Unity, the coroutine that yielded this one goes on in the same frame.
				if (_waiter != null && _waiter._wait == this)
					_waiter.Step();
				return;
			}
			_wait = _routine.Current;
			if (_wait is WaitForSeconds s)
				_resumeAt = EngineHost._time + s._seconds;
			else if (_wait is IEnumerator nested)
				_wait = _owner.StartCoroutine(nested);
			if (_wait is Coroutine child)
				child._waiter = this;
		}
	}
}
