/*
 * Reads and writes local files as raw bytes, text, JSON, BinaryFormatter data or protobuf
 * messages, through UniTask methods and obsolete callback twins. Errors are swallowed: loaders
 * return null or default(T), and savers return false. SaveString, SaveBytes and both
 * SaveProtobufAsync overloads first write a sibling file ending in .tmp, then copy or move it onto
 * the target. Every loader except the binary ones falls back to that .tmp when the main file is
 * missing, unreadable or gives nothing. JSON loading goes through the string loaders and shares
 * their fallback. The UniTask SaveStringAsync and SaveBytesAsync write the target directly.
 */
using Google.Protobuf;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace NorroVel.DataManager.Provider
{
    public class FileProvider : ILoadBytesSerializeProvider, ILoadSerializeProvider, ILoadStringSerializeProvider,
        ILoadBinarySerializeProvider, ILoadJsonSerializeProvider, ISaveBytesSerializeProvider, ISaveSerializeProvider,
        ISaveStringSerializeProvider, ISaveBinarySerializeProvider, ISaveJsonSerializeProvider,
        ISaveProtobufSerializeProvider, ILoadProtobufSerializeProvider
    {
        /// <summary>
        /// One formatter shared by every instance and every binary load and save, including the
        /// saves and loads the obsolete methods run on thread-pool threads.
        /// </summary>
        private static readonly BinaryFormatter _binaryFormatter = new BinaryFormatter();

        #region Load

       
        /// <summary>
        /// Returns default(T) for an empty path, for a missing or empty file, or for JSON that
        /// fails to deserialize. Because LoadStringAsync falls back to path.tmp, a valid .tmp is
        /// read when the main file is absent or empty.
        /// </summary>
        public async UniTask<T> LoadJsonAsync<T>(string path)
        {
            if (string.IsNullOrEmpty(path)) return default(T);
            var obj = default(T);
            
            var strJson = await LoadStringAsync(path);
            if (string.IsNullOrEmpty(strJson)) return obj;

            try
            {
                // A JSON literal null also yields default(T) here, without an exception.
                obj = JsonConvert.DeserializeObject<T>(strJson);
            }
            catch (Exception e)
            {
                obj = default(T);
            }

            return obj;
        }

        /// <summary>
        /// Follows the same rules as the UniTask version and reports through onLoaded once the
        /// callback string load completes. It has no empty-path check of its own.
        /// </summary>
        [Obsolete("Use LoadJsonAsync<T>(string path) instead")]
        public void LoadJsonAsync<T>(string path, Action<T> onLoaded)
        {
            var obj = default(T);

            LoadStringAsync(path, strResult =>
            {
                if (string.IsNullOrEmpty(strResult))
                {
                    onLoaded?.Invoke(obj);
                    return;
                }

                try
                {
                    obj = JsonConvert.DeserializeObject<T>(strResult);
                }
                catch
                {
                    obj = default(T);
                }

                onLoaded?.Invoke(obj);
            });
        }

        /// <summary>
        /// Deserializes with BinaryFormatter straight from path, with no .tmp fallback. A missing
        /// file, a stream that fails to deserialize, or an object that can't be cast to T all give
        /// default(T). Opening the stream sits outside the try, so an existing but unopenable file
        /// throws to the caller.
        /// </summary>
        public async UniTask<T> LoadBinaryAsync<T>(string path)
        {
            if (string.IsNullOrEmpty(path)) return default(T);
            
            var obj = default (T);
                            
            if (!File.Exists(path)) return obj;

            await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                obj = (T)_binaryFormatter.Deserialize(fs); 
            }
            catch (Exception e)
            {
                obj = default(T);
            }
            finally
            {
                // The stream is closed and disposed here and again by the await using declaration.
                // A repeated dispose of a FileStream does nothing.
                fs.Close();
                await fs.DisposeAsync();
            }

            return obj;
        }

        /// <summary>
        /// As async void this can't be awaited, and Deserialize runs on a thread-pool thread
        /// through Task.Run. onLoaded gets default(T) when the file is missing or deserialization
        /// fails, and an exception while opening the stream is not caught.
        /// </summary>
        [Obsolete("Use LoadBinaryAsync<T>(string path) instead")]
        public async void LoadBinaryAsync<T>(string path, Action<T> onLoaded)
        {
            if (!File.Exists(path))
            {
                onLoaded?.Invoke(default(T));
                return;
            }

            var fs = new FileStream(path, FileMode.Open, FileAccess.Read);

            var disposeObject = default(T);
            try
            {
                await Task.Run(() => { disposeObject = (T)_binaryFormatter.Deserialize(fs); });
            }
            catch (Exception e)
            {
                disposeObject = default(T);
            }
            finally
            {
                fs.Close();
                await fs.DisposeAsync();
            }

            onLoaded?.Invoke(disposeObject);
        }

        /// <summary>
        /// Parses path first. If that leaves null, because the file was missing or parsing threw,
        /// it parses path.tmp, which SaveProtobufAsync writes first and leaves in place. Every
        /// failure is swallowed, so the result is default(T) when neither file parses.
        /// </summary>
        public async UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, string path) where T : IMessage<T>
        {
            if (string.IsNullOrEmpty(path)) return default(T);
            
            var obj = default(T);
            if (File.Exists(path))
            {
                try
                {
                    await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    {
                        obj = parser.ParseFrom(fs);
                    }
                }
                catch (Exception)
                {
                }
            }

            // An empty main file parses to an empty message, which is not null, so in that case no
            // fallback to .tmp happens.
            if (obj != null)
                return obj;

            var tempPath = path + ".tmp";
            if (!File.Exists(tempPath)) return default(T);

            try
            {
                await using var fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read);
                {
                    obj = parser.ParseFrom(fs);
                }
            }
            catch (Exception)
            {
            }

            return obj;
        }
        
        /// <summary>
        /// Callback form of the same main-then-.tmp lookup. It runs synchronously, so onLoaded
        /// fires before the method returns.
        /// </summary>
        [Obsolete("Use LoadProtobufAsync<T>(MessageParser<T> parser, string path) instead")]
        public void LoadProtobufAsync<T>(MessageParser<T> parser, string path, Action<T> onLoaded) where T : IMessage<T>
        {
            var obj = default(T);
            if (File.Exists(path))
            {
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        obj = parser.ParseFrom(fs);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (obj != null)
            {
                onLoaded?.Invoke(obj);
                return;
            }

            var tempPath = path + ".tmp";
            if (File.Exists(tempPath))
            {
                try
                {
                    using (var fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                    {
                        obj = parser.ParseFrom(fs);
                    }
                }
                catch (Exception)
                {
                }
            }

            onLoaded?.Invoke(obj);
        }
        
        /// <summary>
        /// Returns null for an empty path. Reads path, and if that is missing, throws or has no
        /// text, reads path.tmp instead. Example: an empty save.json next to a save.json.tmp
        /// holding text returns the .tmp text. If save.json.tmp is missing, the empty string read
        /// from save.json is returned.
        /// </summary>
        public async UniTask<string> LoadStringAsync(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string text = null;

            if (File.Exists(path))
            {
                try
                {
                    text = await File.ReadAllTextAsync(path);
                }
                catch
                {
                    text = null;
                }
            }

            if (!string.IsNullOrEmpty(text)) return text;
            
            var tmpPath = path + ".tmp";
            if (!File.Exists(tmpPath)) return text;

            try
            {
                text = await File.ReadAllTextAsync(tmpPath);
            }
            catch
            {
                text = null;
            }

            return text;
        }

        /// <summary>
        /// Same main-then-.tmp lookup, with the result passed to onLoaded. As async void, callers
        /// can't await it.
        /// </summary>
        [Obsolete("Use LoadStringAsync(string path) instead")]
        public async void LoadStringAsync(string path, Action<string> onLoaded)
        {
            string text = null;

            if (File.Exists(path))
            {
                try
                {
                    text = await File.ReadAllTextAsync(path);
                }
                catch
                {
                    text = null;
                }
            }

            if (!string.IsNullOrEmpty(text))
            {
                onLoaded?.Invoke(text);
                return;
            }

            var tmpPath = path + ".tmp";
            if (File.Exists(tmpPath))
            {
                try
                {
                    text = await File.ReadAllTextAsync(tmpPath);
                }
                catch
                {
                    text = null;
                }
            }

            onLoaded?.Invoke(text);
        }
        
        /// <summary>
        /// Byte form of the same lookup, except that only null triggers the fallback. An existing
        /// zero-length file returns an empty array without trying path.tmp.
        /// </summary>
        public async UniTask<byte[]> LoadBytesAsync(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            byte[] data = null;

            if (File.Exists(path))
            {
                try
                {
                    data = await File.ReadAllBytesAsync(path);
                }
                catch
                {
                    data = null;
                }
            }

            if (data != null) return data;

            var tmpPath = path + ".tmp";
            if (!File.Exists(tmpPath)) return data;

            try
            {
                data = await File.ReadAllBytesAsync(tmpPath);
            }
            catch
            {
                data = null;
            }

            return data;
        }
        
        /// <summary>
        /// Callback form of LoadBytesAsync, which likewise treats an empty array as a result.
        /// </summary>
        [Obsolete("Use LoadBytesAsync(string path) instead")]
        public async void LoadBytesAsync(string path, Action<byte[]> onLoaded)
        {
            byte[] data = null;

            if (File.Exists(path))
            {
                try
                {
                    data = await File.ReadAllBytesAsync(path);
                }
                catch
                {
                    data = null;
                }
            }

            if (data != null)
            {
                onLoaded?.Invoke(data);
                return;
            }

            var tmpPath = path + ".tmp";
            if (File.Exists(tmpPath))
            {
                try
                {
                    data = await File.ReadAllBytesAsync(tmpPath);
                }
                catch
                {
                    data = null;
                }
            }

            onLoaded?.Invoke(data);
        }

        /// <summary>
        /// Synchronous read that relies on exceptions rather than File.Exists: any failure on path,
        /// a missing file included, falls through to path.tmp. An empty main file yields "" and
        /// stops there, unlike LoadStringAsync.
        /// </summary>
        public string LoadString(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            
            string text = null;

            try
            {
                text = File.ReadAllText(path);
            }
            catch
            {
                text = null;
            }

            if (text != null) return text;
            
            try
            {
                return File.ReadAllText(path + ".tmp");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Synchronous byte read with the same exception-driven fallback to path.tmp. Returns null
        /// only when both reads fail.
        /// </summary>
        public byte[] LoadBytes(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            
            byte[] data = null;
          
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch
            {
                data = null; 
            }

            if (data != null) return data;
            
            try
            {
                return File.ReadAllBytes(path + ".tmp");
            }
            catch
            {
                return null;
            }
        }
       

        #endregion

        #region Save

        /// <summary>
        /// Rejects an empty path or a null object, serializes with Json.NET and writes through
        /// SaveStringAsync, which writes path directly with no .tmp staging. A serialization error,
        /// such as a self-referencing loop, returns false.
        /// </summary>
        public async UniTask<bool> SaveJsonAsync<T>(string path, T obj)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (obj == null) return false;
            
            try
            {
                var strJson = JsonConvert.SerializeObject(obj);
                return await SaveStringAsync(path, strJson);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Goes through the callback SaveStringAsync, which stages through path.tmp by way of
        /// SaveString. It has no path or null checks of its own.
        /// </summary>
        [Obsolete("Use SaveJsonAsync<T>(string path, T obj) instead")]
        public void SaveJsonAsync<T>(string path, T obj, Action<bool> onSaved)
        {
            try
            {
                var strJson = JsonConvert.SerializeObject(obj);
                SaveStringAsync(path, strJson, onSaved);
            }
            catch (Exception e)
            {
                onSaved?.Invoke(false);
            }
        }

        /// <summary>
        /// Writes obj with BinaryFormatter directly to path, with no .tmp. Returns false for an
        /// empty path, a null object or a serialization error. The stream is opened outside the
        /// try, so a failure to open throws instead.
        /// </summary>
        public async UniTask<bool> SaveBinaryAsync<T>(string path, T obj)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (obj == null) return false;
            
            var result = true;

            await using var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            try
            {
                _binaryFormatter.Serialize(fs, obj);
            }
            catch (Exception e)
            {
                result = false;
            }
            finally
            {
                fs.Close();
                await fs.DisposeAsync();
            }

            return result;
        }

        /// <summary>
        /// async void variant that serializes on a thread-pool thread and reports success or
        /// failure through onSaved.
        /// </summary>
        [Obsolete("Use SaveBinaryAsync<T>(string path, T obj) instead")]
        public async void SaveBinaryAsync<T>(string path, T obj, Action<bool> onSaved)
        {
            var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            var result = true;
            
            try
            {
                await Task.Run(() => { _binaryFormatter.Serialize(fs, obj); });
            }
            catch (Exception e)
            {
                result = false;
            }
            finally
            {
                fs.Close();
                await fs.DisposeAsync();
            }

            onSaved?.Invoke(result);
        }

        /// <summary>
        /// Writes the message to path.tmp with FileMode.Create, which truncates any older .tmp, and
        /// with FileShare.None, so no other handle can open it during the write. Only after that
        /// write succeeds is the file copied over path. A failure during the copy is not caught.
        /// </summary>
        public async UniTask<bool> SaveProtobufAsync<T>(T obj, string path) where T : IMessage
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (obj == null) return false;

            var tmpPath = path + ".tmp";
            var result = true;
            try
            {
                await using (var fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    obj.WriteTo(fs);
                }
            }
            catch (Exception e)
            {
                result = false;
            }
            
            if (result)
            {
                // Copying rather than moving keeps path.tmp as a second copy of the latest
                // message, for LoadProtobufAsync to fall back on.
                File.Copy(tmpPath, path, true);
            }

            return result;
        }
        
        /// <summary>
        /// Despite its name the body is synchronous, so onSaved fires before the method returns.
        /// </summary>
        [Obsolete("Use SaveProtobufAsync<T>(T obj, string path) instead")]
        public void SaveProtobufAsync<T>(T obj, string path, Action<bool> onSaved) where T : IMessage
        {
            string tmpPath = path + ".tmp";
            var result = true;
            try
            {
                using (var fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    obj.WriteTo(fs);
                }
            }
            catch (Exception e)
            {
                result = false;
            }

            if (result)
            {
                File.Copy(tmpPath, path, true);
            }

            onSaved?.Invoke(result);
        }

        /// <summary>
        /// Writes the text straight to path, with no .tmp staging, and returns false on an empty
        /// path or any write error.
        /// </summary>
        public async UniTask<bool> SaveStringAsync(string path, string subject)
        {
            if (string.IsNullOrEmpty(path)) return false;
            
            try
            {
                await File.WriteAllTextAsync(path, subject);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the synchronous SaveString on a thread-pool thread, so this path stages through
        /// path.tmp, and passes its result to onSaved.
        /// </summary>
        [Obsolete("Use SaveStringAsync(string path, string subject) instead")]
        public async void SaveStringAsync(string path, string subject, Action<bool> onSaved)
        {
            bool result;

            try
            {
                result = await Task.Run(() => SaveString(path, subject));
            }
            catch (Exception e)
            {
                result = false;
            }

            onSaved?.Invoke(result);
        }

        /// <summary>
        /// Returns false for an empty path or for a null or empty array, so an empty file is never
        /// written. Otherwise it writes path directly, without a .tmp.
        /// </summary>
        public async UniTask<bool> SaveBytesAsync(string path, byte[] bytes)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (bytes == null || bytes.Length == 0) return false;
            
            try
            {
                await File.WriteAllBytesAsync(path, bytes);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Rejects empty data itself, then runs SaveBytes on a thread-pool thread, which stages
        /// through path.tmp.
        /// </summary>
        [Obsolete("Use SaveBytesAsync(string path, byte[] bytes) instead")]
        public async void SaveBytesAsync(string path, byte[] bytes, Action<bool> onSaved)
        {
            if (bytes == null || bytes.Length == 0)
            {
                onSaved?.Invoke(false);
                return;
            }

            bool result;

            try
            {
                result = await Task.Run(() => SaveBytes(path, bytes));
            }
            catch (Exception e)
            {
                result = false;
            }

            onSaved?.Invoke(result);
        }

        /// <summary>
        /// Writes the whole text to path.tmp and copies it over path only after that write
        /// succeeds, so a failed write leaves the old path untouched. Afterwards the .tmp remains,
        /// matching path, and a failure during the copy throws.
        /// </summary>
        public bool SaveString(string path, string subject)
        {
            if (string.IsNullOrEmpty(path)) return false;
            var tmpPath = path + ".tmp"; //нужно копировать
            
            try
            {
                File.WriteAllText(tmpPath, subject);
            }
            catch (Exception e)
            {
                return false;
            }
            
            File.Copy(tmpPath, path, true);
            return true;
        }
        
        /// <summary>
        /// Stages through path.tmp like SaveString, but moves the .tmp onto path after deleting any
        /// existing path, so no .tmp remains on success. If the process stops between the delete
        /// and the move, only path.tmp exists, and LoadBytes and LoadBytesAsync will find it.
        /// </summary>
        public bool SaveBytes(string path, byte[] bytes)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (bytes == null || bytes.Length == 0) return false;
            var tmpPath = path + ".tmp";
            
            try
            {
                File.WriteAllBytes(tmpPath, bytes);
            }
            catch (Exception e)
            {
                return false;
            }
            
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmpPath, path);
            return true;
        }

        #endregion

        public bool Exist(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Deletes path, and by default its .tmp sibling too. Without removing the .tmp, later
        /// loads could fall back to it and return the deleted data.
        /// </summary>
        public void Remove(string path, bool removeTemp = true)
        {
            File.Delete(path);
            if (removeTemp && File.Exists(path + ".tmp")) File.Delete(path + ".tmp");
        }

        /// <summary>
        /// Deletes only the files directly inside path. Subfolders and their contents stay, and a
        /// missing folder is ignored.
        /// </summary>
        public void ClearFolder(string path)
        {
            if (!Directory.Exists(path)) return;

            foreach (var filePath in Directory.GetFiles(path))
            {
                File.Delete(filePath);
            }
        }
    }
}
