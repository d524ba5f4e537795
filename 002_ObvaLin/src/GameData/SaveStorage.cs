/*
 * Declares the storage backend that DataManager drives, with separate read and write result types
 * it polls through ICompletable. A read result owns its JsonReader: Dispose closes it and sets
 * disposed, and subclasses extend Dispose to release what they opened.
 */
using System;

using RalteNex;
using LitJson;

namespace ObvaLin.GameData {
    public abstract class SaveStorage
    {
        public abstract SaveStorageReadResult Read(string name);
        
        /// <summary>
        /// writer is called with data, so one static delegate can serialize many different objects.
        /// </summary>
        public abstract SaveStorageWriteResult Write(string name, Action<object, JsonWriter> writer, object data);
        
        public abstract SaveStorageWriteResult Delete(string name);
    }
    
    public abstract class SaveStorageReadResult : IDisposable, ICompletable
    {
        public bool IsCompleted { get; protected set; }
        public bool IsSuccess { get; protected set; }
        
        public JsonReader Data { get; protected set; }

        protected bool disposed;

        public virtual void Dispose()
        {
            if (Data != null) {
                Data.Close();
            }
            disposed = true;
        }
    }
    
    public abstract class SaveStorageWriteResult : ICompletable
    {
        public bool IsCompleted { get; protected set; }
        public bool IsSuccess { get; protected set; }
    }
}
