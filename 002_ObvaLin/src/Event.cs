using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObvaLin
{
   /// <summary>
   /// Base for typed events: holds delegates in add order and drops any whose target is a destroyed
   /// Unity object, since such objects compare equal to false while the reference stays non-null.
   /// </summary>
   public abstract class EventBase<T>
   {
      List<System.Delegate> _events;
      List<System.Delegate> _currentEvents;

      protected abstract void FireHandler( System.Delegate handler, T data );

      protected EventBase()
      {
      }

      public void RemoveDeadListeners()
      {
         if (_events == null)
            return;
         for (int i = _events.Count - 1; i >= 0; --i) {
            object target = _events[i].Target;
            // Unity's overloaded equality makes a destroyed object compare equal to false, so this
            // catches destroyed targets; static handlers have a null target and are kept.
            if (target != null && target is UnityEngine.Object && (target as UnityEngine.Object) == false) {
               _events.RemoveAt(i);
            }
         }
      }

      public void RemoveAllListeners()
      {
         if (_events != null) {
            _events.Clear();
            if (_currentEvents != null)
               _currentEvents.Clear();
         }
      }

      /// <summary>
      /// Returns false for a null handler or one already registered, so each delegate is held at
      /// most once.
      /// </summary>
      protected bool AddListener( System.Delegate handler )
      {
         if (handler == null)
            return false;
         if (_events == null)
            _events = new List<System.Delegate>(1);
         else if (_events.Contains(handler))
            return false;
         _events.Add(handler);
         return true;
      }

      protected bool RemoveListener( System.Delegate handler )
      {
         if (handler == null || _events == null)
            return false;
         for (int i = 0, iend = _events.Count; i < iend; ++i) {
            if (_events[i] == handler) {
               _events.RemoveAt(i);
               // Also removing it from the pending snapshots means a handler removed during a Fire
               // is not called later in that Fire, nor in an outer Fire still running.
               if (_currentEvents != null)
                  _currentEvents.RemoveAll(h => h == handler);
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Builds a snapshot first, so listeners added during dispatch wait for the next Fire, while
      /// removals still take effect through the snapshot.
      /// </summary>
      protected void Fire( T data )
      {
         if (_events == null || _events.Count == 0)
            return;

         if (_currentEvents == null)
            _currentEvents = new List<System.Delegate>(_events.Capacity);

         int index = 0;
         while (index < _events.Count) {
            System.Delegate handler = _events[index];
            object target = handler.Target;
            if (target != null && target is UnityEngine.Object && (target as UnityEngine.Object) == false) {
               _events.RemoveAt(index);
               continue;
            }

            _currentEvents.Insert(index, handler);
            ++index;
         }
         // A null entry ends this Fire's handlers. They go before those still pending in an outer
         // Fire, so a Fire nested inside a handler calls only its own, with its own data.
         _currentEvents.Insert(index, null);

         // Handlers are taken off the front one at a time so that removals made by a running
         // handler are seen.
         while (_currentEvents.Count > 0) {
            System.Delegate handler = _currentEvents[0];
            _currentEvents.RemoveAt(0);
            if (handler == null)
               break;

            FireHandler(handler, data);
         }
      }
   }

   public class Event : EventBase<object>
   {
      public Event()
      {
      }

      public bool AddListener( Action handler )
      {
         return base.AddListener( handler );
      }

      public bool RemoveListener( Action handler )
      {
         return base.RemoveListener( handler );
      }

      public void Fire()
      {
         base.Fire( null );
      }

      protected override void FireHandler( System.Delegate handler, object data )
      {
         (handler as Action)();
      }
   }

   public class Event<T> : EventBase<T>
   {
      public Event()
      {
      }

      public bool AddListener( Action<T> handler )
      {
         return base.AddListener( handler );
      }

      public bool RemoveListener( Action<T> handler )
      {
         return base.RemoveListener(handler);
      }

      public void Fire( T data )
      {
         base.Fire(data);
      }

      protected override void FireHandler( System.Delegate handler, T data )
      {
         (handler as Action<T>)( data );
      }
   }

   public class Event<T0, T1> : EventBase<EventData<T0, T1>>
   {
      public Event()
      {
      }

      public bool AddListener( Action<T0, T1> handler )
      {
         return base.AddListener(handler);
      }

      public bool RemoveListener( Action<T0, T1> handler )
      {
         return base.RemoveListener(handler);
      }

      public void Fire( T0 arg0, T1 arg1 )
      {
         // Packs both arguments into one value so the single-parameter base class can carry them.
         Fire( new EventData<T0, T1>{ t0 = arg0, t1 = arg1 } );
      }

      protected override void FireHandler( System.Delegate handler, EventData<T0, T1> data )
      {
         (handler as Action<T0, T1>)( data.t0, data.t1 );
      }
   }

   /// <summary>
   ///   A simplified eventing class for working with simple events.  This class
   ///   maintains a registry of all listeners for an event and allows you to
   ///   register, unregister, and fire events to registered listeners.
   /// </summary>
   public class EventDispatcher<T> : IComparer<KeyValuePair<int, EventHandler<T>>>
   {
      #region Members

      /// <summary>
      ///  Event ids paired with their listeners, sorted by id.
      /// </summary>
      List<KeyValuePair<int, EventHandler<T>>> _events;
      List<KeyValuePair<int, EventHandler<T>>> _currentEvents;
      int? _currentId;

      #endregion

      #region Constructors

      public EventDispatcher()
      {
         _events = new List<KeyValuePair<int, EventHandler<T>>>();
      }

      /// <summary>
      ///   Variational Constructor
      /// </summary>
      /// <param name="capacity">Initial capacity of event collection</param>
      public EventDispatcher(int capacity)
      {
         _events = new List<KeyValuePair<int, EventHandler<T>>>(capacity);
      }

      #endregion

      #region IEventDispatcher Members

      /// <summary>
      /// Listeners are kept sorted by id, and listeners under one id stay in add order; a new one
      /// goes after the existing ones for its id.
      /// </summary>
      public bool AddEventListener (int id, EventHandler<T> handler)
      {
         // find the event
         if (handler == null)
            return false;
         int index = BinarySearchFirst(_events, id);
         if (index < 0)
         {
            // not in vector. add it to vector
            _events.Insert(~index, new KeyValuePair<int, EventHandler<T>>(id, handler));
            return true;
         }
         // make sure it wasn't already added
         for (; index < _events.Count; ++index)
         {
            KeyValuePair<int, EventHandler<T>> kv = _events[index];
            if (kv.Key != id)
               break;
            // A handler already registered under this id is not added twice; the same handler may
            // still be used for other ids.
            if (kv.Value == handler)
               return false;
         }
         // add it to vector
         _events.Insert(index, new KeyValuePair<int, EventHandler<T>>(id, handler));
         return true;
      }

      /// <summary>
      ///  Unregister a function for event
      /// </summary>
      public bool RemoveEventListener( int id, EventHandler<T> handler )
      {
         // find the event
         int index = BinarySearchFirst(_events, id);
         if (index < 0)
            return false;
         for (; index < _events.Count; ++index)
         {
            KeyValuePair<int, EventHandler<T>> kv = _events[index];
            if (kv.Key != id)
               break;
            if (kv.Value == handler)
            {
               _events.RemoveAt(index);
               // While a dispatch is running, the handler is also dropped from the pending
               // snapshots so it will not run later in that dispatch or an outer one.
               if (_currentId != null)
               {
                  for (int i = _currentEvents.Count - 1; i >= 0; --i)
                  {
                     if (_currentEvents[i].Key == id && _currentEvents[i].Value == handler)
                        _currentEvents.RemoveAt(i);
                  }
               }
               return true;
            }
         }
         return false;
      }

      public void RemoveEventListeners(int id)
      {
         int index = BinarySearchFirst(_events, id);
         if (index >= 0)
         {
            int count = 0;
            int iend = index;
            while (iend < _events.Count && _events[iend].Key == id)
            {
               ++iend;
               ++count;
            }
            _events.RemoveRange(index, count);
            // Dropping them from the snapshots stops the listeners still pending in the running
            // dispatches from being called.
            if (_currentId != null)
               _currentEvents.RemoveAll(e => e.Key == id && e.Value != null);
         }
      }

      public void RemoveEventListeners()
      {
         _events.Clear();
         if (_currentId != null)
            _currentEvents.Clear();
      }

      /// <summary>
      ///  Fire an event to all registered functions
      /// </summary>
      public void DispatchEvent( int id, T data )
      {
         int index = BinarySearchFirst(_events, id);
         if (index < 0)
            return;

         if (_currentEvents == null)
            _currentEvents = new List<KeyValuePair<int, EventHandler<T>>>();

         // Marks which id is in flight so that removals made during callbacks can reach the
         // snapshot.
         int? outerId = _currentId;
         _currentId = id;
         int pending = 0;
         while (index < _events.Count)
         {
            KeyValuePair<int, EventHandler<T>> e = _events[index];
            if (e.Key != id)
               break;
            EventHandler<T> callback = e.Value;
            object target = callback.Target;
            // Destroyed Unity targets are pruned here; index is not advanced because RemoveAt
            // shifts the next entry into place.
            if (target != null && target is UnityEngine.Object && (target as UnityEngine.Object) == false)
            {
               _events.RemoveAt(index);
               continue;
            }
            _currentEvents.Insert(pending++, new KeyValuePair<int, EventHandler<T>>(id, callback));
            ++index;
         }
         // An entry without a callback ends this dispatch's callbacks. They go before those still
         // pending in an outer dispatch, so a dispatch nested inside a callback calls only its own.
         _currentEvents.Insert(pending, default(KeyValuePair<int, EventHandler<T>>));

         while (_currentEvents.Count > 0)
         {
            KeyValuePair<int, EventHandler<T>> e = _currentEvents[0];
            _currentEvents.RemoveAt(0);
            EventHandler<T> callback = e.Value;
            if (callback == null)
               break;
            callback(e.Key, data);
         }
         // A dispatch nested inside a callback gives the outer dispatch's id back on return.
         _currentId = outerId;
      }

      // Conforming to SortedList<T>
      static int BinarySearchFirst(List<KeyValuePair<int, EventHandler<T>>> list, int key)
      {
         int lo = -1;
         int hi = list.Count;
         while (lo + 1 != hi)
         {
            int mid = (lo + hi) / 2;
            if (list[mid].Key < key)
               lo = mid;
            else
               hi = mid;
         }
         if (hi >= list.Count)
            return ~list.Count;

         if (list[hi].Key != key)
            return ~hi;
         return hi;
      }

      /// <summary>
      /// Interface IComparer:
      /// </summary>
      public int Compare (KeyValuePair<int, EventHandler<T>> x, KeyValuePair<int, EventHandler<T>> y)
      {
         // Subtraction can overflow for ids far apart in sign.
         return x.Key - y.Key;
      }

      #endregion



   }
}
