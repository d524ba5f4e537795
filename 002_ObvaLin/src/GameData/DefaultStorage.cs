/*
 * Stores each named save as a pretty-printed JSON file in one directory, as the file-system
 * SaveStorage. Every operation finishes before it returns, so its result is created already
 * completed. A read hands back an open JsonReader over the file, which the caller must Dispose to
 * close it.
 */
using System;

using System.IO;
using RalteNex;
using LitJson;

using System.Text;

namespace ObvaLin.GameData {
    public class DefaultStorage : SaveStorage
    {
        private class ReadResult : SaveStorageReadResult
        {
            /// <summary>
            /// Kept so Dispose also closes the text reader and the file stream under it, not just
            /// the JsonReader.
            /// </summary>
            public TextReader Reader;

            public ReadResult(JsonReader reader)
            {
                Data = reader;
                IsCompleted = true;
                // Success only means the file was opened; the JSON is parsed later by whoever
                // reads Data.
                IsSuccess = (reader != null);
            }

            public override void Dispose()
            {
                if (Reader != null) {
                    Reader.Dispose();
                }
                base.Dispose();
            }
        }
        
        private class WriteResult : SaveStorageWriteResult
        {
            public WriteResult(bool success)
            {
                IsCompleted = true;
                IsSuccess = success;
            }
        }
        
        private const string SaveFileExtension = ".json";
        
        private string saveDirectory;
        
        public DefaultStorage(string saveDirectory)
        {
            // Example: a directory given as C:\Saves becomes C:/Saves/, so saves resolve to
            // C:/Saves/name.json. An empty directory stays empty and the bare file name is used.
            this.saveDirectory = saveDirectory.Trim().Replace('\\', '/');
            if (this.saveDirectory.Length > 0 && this.saveDirectory[this.saveDirectory.Length - 1] != '/') {
                this.saveDirectory += '/';
            }
        }
        
        public override SaveStorageReadResult Read(string name)
        {
            var path = saveDirectory + name + SaveFileExtension;
            if (!File.Exists(path)) {
                return new ReadResult(null);
            }
            Stream stream = null;
            TextReader reader = null;
            try {
                stream = File.OpenRead(path);
                reader = new StreamReader(stream);
                return new ReadResult(new JsonReader(reader)) { Reader = reader };
            } catch {
                // Disposing the StreamReader also closes its stream, so only one of the two is
                // disposed.
                if (reader != null) {
                    reader.Dispose();
                } else if (stream != null) {
                    stream.Dispose();
                }
                return new ReadResult(null);
            }
        }
        
        public override SaveStorageWriteResult Delete(string name)
        {
            var path = saveDirectory + name + SaveFileExtension;
            // Deleting a save that doesn't exist still reports success, and an exception from
            // File.Delete isn't caught here.
            if (File.Exists(path)) {
                File.Delete(path);
            }
            return new WriteResult(true);
        }

        public override SaveStorageWriteResult Write(string name, Action<object, JsonWriter> writer, object data)
        {
            var path = saveDirectory + name + SaveFileExtension;
            bool success = false;
            try {
                // The data is written to a temporary file that replaces the save only once it is
                // complete, so a failed write leaves the previous save as it was. Encoding.UTF8
                // makes StreamWriter start the file with a byte-order mark.
                using (var fileStream = File.Create(path + ".tmp")) {
                    using (var sw = new StreamWriter(fileStream, Encoding.UTF8)) {
                        var json = new JsonWriter(sw);
                        // With Validate off, LitJson doesn't check the order of writes, so the
                        // callback must produce well-formed JSON itself.
                        json.Validate = false;
                        json.PrettyPrint = true;
                        json.IndentValue = 4;
                        // The callback serializes data right here, inside Write, so the file holds
                        // the object's state at this moment.
                        writer(data, json);
                    }
                }
                // The overwrite flag lets the move replace an existing save.
                File.Move(path + ".tmp", path, true);
                success = true;
            } catch {
                success = false;
            }
            return new WriteResult(success);
        }
        
        /// <summary>
        /// Returns true only if the whole file parses as JSON; any read or parse error gives false.
        /// </summary>
        private bool Verify(string path)
        {
            try {
                using (var fileStream = File.OpenRead(path)) {
                    using (var sr = new StreamReader(fileStream)) {
                        JValue.ReadJson(new JsonReader(sr));
                    }
                }
                return true;
            } catch {
                return false;
            }
        }
    }
}
