/*
 * Pooled handle: Dispose runs Reset and pushes the handle back onto the stack it was built with,
 * so it must not be used after disposing.
 */
using System;
using System.Collections.Generic;

namespace ObvaLin
{
	public abstract class ManState : IDisposable
	{
		private Stack<ManState> _storage;

		public abstract bool isFinished { get; }

		public ManState( Stack<ManState> storage )
		{
			_storage = storage;
		}

		public void Dispose()
		{
			Reset();
			_storage.Push( this );
		}

		protected virtual void Reset()
		{
		}
	}
}
