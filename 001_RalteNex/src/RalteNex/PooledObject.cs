/*
 * Reference-counted base class that recycles instances of each concrete type T through a small
 * static pool. AcquireInternal reuses the most recently pooled instance or constructs a new one,
 * then sets its count to 1 and calls Initialize. Retain and Release adjust the count. The release
 * that brings it to zero calls Cleanup and returns the instance to the pool.
 */
using System;
using System.Collections.Generic;

namespace RalteNex
{
    public abstract class PooledObject<T, Data> : IRefCountObject
        where T:PooledObject<T, Data>, new()
    {
        /// <summary>
        /// Because it is static in a generic class, each closed type T has its own pool, created on
        /// the first release that reaches zero.
        /// </summary>
        private static List<T> Pool;
        private const int PoolSize = 5;

        private int _refCount;

        protected PooledObject()
        {
        }

        IRefCountObject IRefCountObject.Retain()
        {
            return Retain();
        }

        public T Retain()
        {
            // A count of zero means the object is released or pooled, so retaining it is refused.
            if (_refCount == 0)
                throw new InvalidOperationException("Object is already released");

            _refCount++;
            return (T)this;
        }

        public void Release()
        {
            if (_refCount == 0)
                throw new InvalidOperationException("Object is already released");

            _refCount--;

            if (_refCount == 0)
            {
                Cleanup();

                if (Pool == null)
                    Pool = new List<T>(PoolSize);

                // At most five instances are kept. Example: a sixth release with five already
                // pooled is simply not stored.
                if (Pool.Count < PoolSize)
                    Pool.Add((T)this);
            }
        }

        public T AutoRelease()
        {
            AutoReleaseManager.current.Register(this);
            return (T)this;
        }

        protected static T AcquireInternal(Data data)
        {
            T result;

            if (Pool != null && Pool.Count > 0)
            {
                result = Pool[Pool.Count - 1];
                Pool.RemoveAt(Pool.Count - 1);
            }
            else
            {
                result = new T();
            }

            result._refCount = 1;
            result.Initialize(data);

            return result;
        }

        // will be invoked when it should be initialized after acquire
        protected virtual void Initialize(Data data)
        {
        }

        // will be invoked when refCount reaches 0, just before object is pooled
        protected virtual void Cleanup()
        {
        }
    }
}
