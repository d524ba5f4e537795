/*
 * Queues saves and loads of persistent data and runs them against a SaveStorage one at a time.
 * Callers get a SaveOperationResult to poll. Requests that can't start at once wait in
 * _pendingOperations, and LateUpdate finishes the in-flight storage result and starts the next
 * one. _currentOperation and _currentStorageResult together describe that single in-flight
 * operation and are cleared together when it ends. Saves can be held back with storeEnabled while
 * loads keep running.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

using LitJson;
using RalteNex;

using ObvaLin.Core;

namespace ObvaLin.GameData {
    public class DataManager : GlobalSingletonBehaviour<DataManager>
    {
        private List<PendingOperation> _pendingOperations = new List<PendingOperation>(2);
        private bool _saveDisabled;
        
        private SaveStorage _storage;
        
        private PendingOperation _currentOperation;
        private ICompletable _currentStorageResult;

        protected override void DoAwake()
        {
            // DefaultStorage is the only backend created here, rooted at the platform's save
            // directory.
            _storage = new DefaultStorage(PlatformUtilities.saveDataDirectory);
        }
        
        public SaveOperationResult Save(IPersistentData data)
        {
            // Null or local data needs no storage, so success is reported at once and nothing is
            // written.
            if (data == null || data.isLocal) {
                return new SaveOperationResult() { IsCompleted = true, IsSuccessful = true };
            }
            string name = data.dataId;
            // A queued save for the same object and name is reused, so repeated saves before the
            // queue runs share one result and one write. With DefaultStorage the object is
            // serialized when the write starts, so the file reflects that moment, not the call.
            for (int i = 0; i < _pendingOperations.Count; ++i) {
                if (_pendingOperations[i].Load || _pendingOperations[i].Data != data || _pendingOperations[i].Name != name) {
                    continue;
                }
                return _pendingOperations[i].Result;
            }
            var result = new SaveOperationResult() {
                IsCompleted = false, IsSuccessful = false
            };
            _pendingOperations.Add(new PendingOperation() {
                Data = data, Name = name, Result = result
            });
            return result;
        }
        
        private class WriteOperationResult : SaveOperationResult
        {
            /// <summary>
            /// The saver travels inside the result because LateUpdate passes the result itself as
            /// the write's data object, and jsonRawWriter casts it back.
            /// </summary>
            public Action<JsonWriter> Saver;
        }
        
        public SaveOperationResult Save(string name, Action<JsonWriter> saver)
        {
            if (PPText.IsNullOrWhiteSpace(name) || saver == null) {
                return new SaveOperationResult() { IsCompleted = true, IsSuccessful = false };
            }
            // Raw saves aren't merged: every call queues its own write, even for the same name.
            var result = new WriteOperationResult() {
                IsCompleted = false, IsSuccessful = false, Saver = saver
            };
            _pendingOperations.Add(new PendingOperation() {
                Name = name, Result = result
            });
            return result;
        }
        
        public SaveOperationResult TryForceSave(IPersistentData data)
        {
            var result = Save(data);
            if (!result.IsCompleted) {
                // Runs the queue now instead of waiting for LateUpdate. DefaultStorage completes
                // at once, so every eligible queued operation finishes before return, this save
                // included, unless saves are disabled. The caller should still check IsCompleted.
                LateUpdate();
            }
            return result;
        }
        
        public SaveOperationResult Load(IPersistentData data)
        {
            if (data == null || data.isLocal) {
                return new SaveOperationResult() { IsCompleted = true, IsSuccessful = false };
            }
            string name = data.dataId;
            // While another storage operation is in flight the load is queued behind it. Otherwise
            // it reads at once, ahead of any saves still waiting in the queue.
            if (_currentStorageResult != null) {
                var result = new SaveOperationResult() { IsCompleted = false, IsSuccessful = false };
                _pendingOperations.Add(new PendingOperation() {
                    Data = data, Name = name, Load = true, Result = result
                });
                return result;
            }
            var readResult = _storage.Read(name);
            if (!readResult.IsCompleted) {
                var result = new SaveOperationResult() { IsCompleted = false, IsSuccessful = false };
                _currentStorageResult = readResult;
                _currentOperation = new PendingOperation() {
                    Data = data, Load = true, Result = result
                };
                return result;
            }
            // ReadJson runs only on success, but the reader is disposed either way.
            if (readResult.IsSuccess) {
                data.ReadJson(readResult.Data);
            }
            readResult.Dispose();
            return new SaveOperationResult() { IsCompleted = true, IsSuccessful = readResult.IsSuccess };
        }
        
        public SaveOperationResult Load(string name, Action<JsonReader> loader)
        {
            if (PPText.IsNullOrWhiteSpace(name) || loader == null) {
                return new SaveOperationResult() { IsCompleted = true, IsSuccessful = false };
            }
            if (_currentStorageResult != null) {
                var result = new ReadOperationResult() { IsCompleted = false, IsSuccessful = false, Loader = loader };
                _pendingOperations.Add(new PendingOperation() {
                    Name = name, Load = true, Result = result
                });
                return result;
            }
            var readResult = _storage.Read(name);
            if (!readResult.IsCompleted) {
                var result = new ReadOperationResult() { IsCompleted = false, IsSuccessful = false, Loader = loader };
                _currentStorageResult = readResult;
                _currentOperation = new PendingOperation() {
                    Name = name, Load = true, Result = result
                };
                return result;
            }
            // The loader runs even when the read failed. With DefaultStorage a missing file yields
            // a null reader, so loaders must accept null; the queued path in LateUpdate does the
            // same.
            loader(readResult.Data);
            readResult.Dispose();
            return new SaveOperationResult() { IsCompleted = true, IsSuccessful = readResult.IsSuccess };
        }
        
        private class ReadOperationResult : SaveOperationResult
        {
            public Action<JsonReader> Loader;
        }
        
        public void ClearPendingSaves()
        {
            // Queued loads and the in-flight operation are kept. Dropped saves never have their
            // results completed.
            for (int i = _pendingOperations.Count - 1; i >= 0; --i) {
                if (_pendingOperations[i].Load) {
                    continue;
                }
                _pendingOperations.RemoveAt(i);
            }
        }
        
        private static int? _currentSlot;
        public static int currentSlot
        {
            get {
                // When GameCore.allowDebugUI is false the slot is always 0 and the setter ignores
                // its value. Otherwise the value is cached after the first PlayerPrefs read and
                // written through on each set.
                if (GameCore.allowDebugUI) {
                    return _currentSlot ?? (_currentSlot = PlayerPrefs.GetInt("ObvaLin.CurrentSaveSlot", 0)).Value;
                }
                return 0;
            }
            set {
                if (GameCore.allowDebugUI) {
                    _currentSlot = value;
                    PlayerPrefs.SetInt("ObvaLin.CurrentSaveSlot", value);
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// Disabling keeps saves queued instead of dropping them; LateUpdate skips them until
        /// saving is enabled again, and loads are unaffected.
        /// </summary>
        public bool storeEnabled
        {
            get { return !_saveDisabled; }
            set { _saveDisabled = !value; }
        }

        /// <summary>
        /// The storage passes the data object back untyped, so these static delegates cast it: to
        /// IPersistentData for object saves and to WriteOperationResult for raw saves.
        /// </summary>
        private static readonly Action<object, JsonWriter> jsonWriter = (o, w) => ((IPersistentData)o).WriteJson(w);
        
        private void LateUpdate()
        {
            // Loops so that a storage backend completing synchronously can finish several
            // operations in one call. It returns while the in-flight result is incomplete and
            // stops when nothing new was started.
            while (true) {
                if (_currentStorageResult != null) {
                    if (!_currentStorageResult.IsCompleted) {
                        return;
                    }
                    var result = _currentOperation.Result;
                    result.IsCompleted = true;
                    result.IsSuccessful = _currentStorageResult.IsSuccess;
                    // For a read, a persistent object gets ReadJson only on success while a raw
                    // loader is called regardless, and the reader is disposed here in both cases.
                    if (_currentOperation.Load) {
                        var read = (SaveStorageReadResult)_currentStorageResult;
                        if (_currentOperation.Data != null) {
                            if (result.IsSuccessful) {
                                _currentOperation.Data.ReadJson(read.Data);
                            }
                        } else {
                            ((ReadOperationResult)result).Loader(read.Data);
                        }
                        read.Dispose();
                    }
                    _currentStorageResult = null;
                    _currentOperation = default(PendingOperation);
                }
                // Picks the earliest queued operation allowed to run, so work starts in request
                // order apart from saves skipped while saving is disabled.
                for (int i = 0; i < _pendingOperations.Count; ++i) {
                    var current = _pendingOperations[i];
                    if (!current.Load && _saveDisabled) {
                        continue;
                    }
                    // The entry is removed before starting so it can't be picked again, and the
                    // loop is left at once, so the shifted index is never reused.
                    _pendingOperations.RemoveAt(i);
                    _currentOperation = current;
                    if (current.Load) {
                        _currentStorageResult = _storage.Read(current.Name);
                    } else if (current.Data != null) {
                        _currentStorageResult = _storage.Write(current.Name, jsonWriter, current.Data);
                    } else {
                        _currentStorageResult = _storage.Write(current.Name, jsonRawWriter, current.Result);
                    }
                    break;
                }
                if (_currentStorageResult == null) {
                    break;
                }
            }
        }

        private static readonly Action<object, JsonWriter> jsonRawWriter = (o, w) => ((WriteOperationResult)o).Saver(w);

        /// <summary>
        /// A Data of null with Load false marks a raw save, whose saver sits in Result.
        /// </summary>
        private struct PendingOperation
        {
            public string Name;
            public bool Load;
            public IPersistentData Data;
            public SaveOperationResult Result;
        }
    }
    
    /// <summary>
    /// Filled in by DataManager; IsSuccessful only means something once IsCompleted is true.
    /// </summary>
    public class SaveOperationResult
    {
        public bool IsCompleted { get; set; }
        public bool IsSuccessful { get; set; }
    }
}
