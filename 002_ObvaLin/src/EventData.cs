namespace ObvaLin
{
   /// <summary>
   /// Listener of an EventDispatcher: id is the event id it was registered for.
   /// </summary>
   public delegate void EventHandler<T>( int id, T data );

   /// <summary>
   /// The two arguments of an Event&lt;T0, T1&gt; carried as one value.
   /// </summary>
   public struct EventData<T0, T1>
   {
      public T0 t0;
      public T1 t1;
   }
}
