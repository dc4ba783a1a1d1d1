/*
 * Parses MiniJSON text into Dictionary/List trees to pull out named sections, and does file and
 * directory work for the app. The key getters (GetResult, GetData, GetGamer and the rest) all go
 * through GetKeyValue. GetKeyValue turns nested objects and lists back into JSON text and reports
 * their kind through an out string; the gamer getters then unwrap a list to its first object.
 * DevideToIndividualJsons splits one top-level object into per-key JSON array strings and returns
 * its version number. The save helpers call CreateDirectory before writing so that the parent
 * folders exist.
 */
using System.Collections.Generic;
using MiniJSON;
using System;
using System.IO;
using UnityEngine;

namespace CyreRia
{
    public class Utils
    {

        /// <summary>
        /// Key names that the getters below pass to GetKeyValue.
        /// </summary>
        private const string GENERIC_TIMESTAMP = "timestamp";
        private const string GENERIC_SUCCESS = "success";
        private const string GENERIC_UPDATED = "updated";
        private const string GENERIC_DELETED = "deleted";
        private const string GENERIC_RESULT = "result";
        private const string GENERIC_GAMER = "Gamer";
        private const string GENERIC_GAMER_PROGRESS = "GamerProgress";
        private const string GENERIC_GAMER_GIFTS = "GamerGifts";
        private const string GENERIC_BONUS_STAGE = "bonusStage";
        private const string GENERIC_DATA = "data";

        /// <summary>
        /// CheckTheResult compares the lowercased success value with this; a JSON true becomes
        /// "True" and then "true".
        /// </summary>
        private const string GENERIC_TRUE = "true";
        private const string GENERIC_FALSE = "false";

        private static List<string> mKeyWords = new List<string>()
        {
            GENERIC_GAMER, GENERIC_GAMER_PROGRESS
        };

        /// <summary>
        /// Gets the keyword in ventry.
        /// </summary>
        /// <returns>The keyword in ventry.</returns>
        /// <param name="json">Json.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="keyword">Keyword.</param>
        public static string GetEntity(string json, string entry, string keyword)
        {
            // Reads data[entry][keyword]. A missing key throws KeyNotFoundException, and a json or
            // entry that is not an object gives null and a NullReferenceException. For example,
            // {"a":{"b":5}} with entry "a" and keyword "b" returns "5".
            Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
            object entitiy = data[entry];
            Dictionary<string, object> value = entitiy as Dictionary<string, object>;

            return value[keyword].ToString();
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <returns>The entity.</returns>
        /// <param name="json">Json.</param>
        /// <param name="keyword">Keyword.</param>
        public static string GetEntity(string json, string keyword)
        {
            // Nested objects and lists come back as their .NET type name from ToString, not as
            // JSON; GetKeyValue handles those.
            Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
            return data[keyword].ToString();
        }

        public static object GetEntityObject(string json, string keyword)
        {
            // Returns the parsed value as it stands: a Dictionary, List, string, number, bool or
            // null.
            Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
            return data[keyword];
        }

        /// <summary>
        /// Devides to individual jsons.
        /// </summary>
        /// <returns>The to individual jsons.</returns>
        /// <param name="json">Json.</param>
        /// <param name="devided">Dictionary that accept key and json.</param>
        public static int DevideToIndividualJsons(string json, Dictionary<string, string> devided)
        {
            string jsonStr = string.Empty;
            string keyStr = string.Empty;

            // Stays 0 unless a "version" key has been read. It is also returned after an
            // exception, and the entries added before the failure remain in devided.
            int version = 0;

            try
            {
                // Every top-level key except version and the two store URL keys adds one entry to
                // devided. That entry's value is JSON array text of flattened objects, one per
                // line.
                Dictionary<string, object> jsonData = Json.Deserialize(json) as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> kv in jsonData)
                {
                    jsonStr = "[\n";
                    keyStr = kv.Key;
                    if (keyStr == "version")
                    {
                        // A version that is not an integer throws, and the catch below ends the
                        // whole split.
                        version = Convert.ToInt32(jsonData[keyStr].ToString());
                        continue;
                    }
                    if (keyStr.Trim() == "ios_appstore_url") continue;
                    if (keyStr == "android_appstore_url")
                    {
                        // The Android store link goes to the manager singleton instead of into
                        // devided.
                        BridaFenManager.GetInstance().Pop_Store_Link = jsonData[keyStr].ToString();
                        continue;
                    }

                    // A key whose value is not a list is skipped.
                    List<object> data = jsonData[keyStr] as List<object>;
                    if (data == null) continue;
                    string tempStr = string.Empty;

                    foreach (object obj in data)
                    {
                        tempStr += "{";
                        // An element that is not an object gives null here, so value.Keys throws
                        // and the catch returns the version.
                        Dictionary<string, object> value = obj as Dictionary<string, object>;

                        string entryStr = string.Empty;
                        foreach (string keyValue in value.Keys)
                        {
                            // Every field is written as a JSON string, so {"id":3} becomes
                            // {"id":"3"}. A null value becomes an empty string through
                            // Convert.ToString.
                            string v = Convert.ToString(value[keyValue]);

                            // Nested lists are found by their type name and written as array text,
                            // one element at a time. Nested dictionaries do not match and keep
                            // their type-name text.
                            if (Convert.ToString(value[keyValue]).Contains("Generic.List"))
                            {
                                List<object> a = (List<object>)value[keyValue];

                                string json1 = MiniJSON.Json.Serialize(a);
                                v = "[";
                                foreach (object obj2 in a)
                                {
                                    // A length above 1 means an element already follows "[", so a
                                    // comma separator is needed.
                                    if (v.Length > 1) v += ",";
                                    v += MiniJSON.Json.Serialize(obj2);
                                }
                                v += "]";
                            }

                            // Escaping the quotes keeps the embedded text inside one string. For
                            // example, tags ["a","b"] becomes "tags":"[\"a\",\"b\"]".
                            v = v.Replace("\"", "\\\"");
                            entryStr += "\"" + keyValue + "\":\"" + v + "\",";
                        }

                        // Drops the trailing comma; an empty object gives {}.
                        tempStr += entryStr.TrimEnd(',') + "},\n";
                    }

                    // Drops the trailing ",\n" of the last object; an empty list gives an empty array.
                    jsonStr += tempStr.TrimEnd(',', '\n') + "\n]";

                    // Add throws ArgumentException if devided already has this key. The catch then
                    // returns the version, and the earlier entries stay in devided.
                    devided.Add(keyStr, jsonStr);
                }
            }
            catch (Exception)
            {
                // Any failure ends processing without a message, including null or non-object
                // json, where the foreach over null throws.
                return version;
            }
            finally
            {

            }

            return version;
        }

        /// <summary>
        /// Reads to json.
        /// </summary>
        /// <returns>The to json.</returns>
        /// <param name="filePath">File path.</param>
        public static string ReadToJson(string filePath)
        {
            // Returns null when the file is missing, so callers must check before parsing.
            if (File.Exists(filePath))
            {
                return File.ReadAllText(filePath);
            }
            return null;
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Determines whether this file is exist the specified filePath.
        /// </summary>
        /// <returns><c>true</c> if this instance is exist the specified filePath; otherwise, <c>false</c>.</returns>
        /// <param name="filePath">File path.</param>
        public static bool IsExist(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Gets the temp persistent assets path.
        /// </summary>
        /// <returns>The temp persistent assets path.</returns>
        public static string GetTempPersistentAssetsPath()
        {
            // Under Unity's per-user writable data folder.
            string tempBundlePath = Path.Combine(Application.persistentDataPath, "TempContents");
            return tempBundlePath;
        }

        public static void CreateDirectory(string path)
        {
            // Only '/' separates segments, and the last segment is treated as a file name and not
            // created. For example, "/data/app/x.txt" splits into "", "data", "app", "x.txt". The
            // loop combines the first three into "/", "/data" and "/data/app". A relative "a/b/c"
            // is built from root as "/a/b", and a path with no '/' creates nothing.
            string[] pathToCreate = path.Split('/');
            string currentPath = "/";
            for (int loop = 0; loop < pathToCreate.Length - 1; loop++)
            {
                currentPath = Path.Combine(currentPath, pathToCreate[loop]);
                if (!Directory.Exists(currentPath))
                {
                    Directory.CreateDirectory(currentPath);
                }
            }
        }

        public static void DeleteDirectory(string path)
        {
            // Empties the directory but leaves it in place: files first, then each subdirectory
            // recursively. Access denial stops the work partway without a message; other IO errors
            // propagate.
            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(path);

                    // Files in directory
                    FileInfo[] files = dir.GetFiles();
                    foreach (FileInfo file in files)
                    {
                        file.Delete();
                    }

                    // Directores in directory
                    DirectoryInfo[] subDirs = dir.GetDirectories();
                    foreach (DirectoryInfo subdir in subDirs)
                    {
                        subdir.Delete(true);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }


        public static void SaveFile(string path, string contents)
        {
            // The path must use '/' separators for CreateDirectory to create its parents.
            Utils.CreateDirectory(path);
            File.WriteAllText(path, contents);
        }

        public static void SaveFile(string path, object contents)
        {
            Utils.CreateDirectory(path);
            // Passes null bytes for null contents, which File.WriteAllBytes rejects with
            // ArgumentNullException.
            File.WriteAllBytes(path, ObjectToByteArray(contents));
        }

        private static byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;

            // BinaryFormatter needs the object's type and everything it references to be marked
            // [Serializable], or Serialize throws.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }

        public static void AppendFile(string path, string contents, int size)
        {
            // Size-based rotation: the check runs before the append, so the file can grow past
            // size by one write.
            if (File.Exists(path))
            {
                FileInfo info = new FileInfo(path);
                // For example, with size 1024 and a 1500-byte log.txt, the file becomes
                // log.txt.old and replaces any older backup. AppendAllText then creates a new
                // log.txt holding only contents.
                if (info.Length > size)
                {
                    string newPath = path + ".old";
                    Utils.DeleteFile(newPath);
                    File.Move(path, newPath);
                }
                File.AppendAllText(path, contents);
            }
            else
            {
                // Creates the parent folders before the first write, as SaveFile does.
                Utils.CreateDirectory(path);
                File.WriteAllText(path, contents);
            }
        }

        public static void MoveFiles(string pathRootSource, string pathRootDestination)
        {
            if (System.IO.Directory.Exists(pathRootSource))
            {
                // Only empties the destination; the directory itself stays.
                DeleteDirectory(pathRootDestination);

                System.IO.Directory.Move(pathRootSource, pathRootDestination);
            }
            else
            {

            }
        }

        public static void CopyFiles(string pathRootSource, string pathRootDestination)
        {
            try
            {
                if (System.IO.Directory.Exists(pathRootSource))
                {
                    DeleteDirectory(pathRootDestination);
                    // Flattens the tree: files from every subdirectory are copied straight into
                    // the destination under their file names only. If two subfolders hold the same
                    // name, the copy made later overwrites the earlier one.
                    foreach (string filepath in System.IO.Directory.GetFiles(pathRootSource, "*.*", SearchOption.AllDirectories))
                    {
                        var fileToCopy = new System.IO.FileInfo(filepath);
                        string localPath = System.IO.Path.GetFileName(filepath);
                        string pathDestination = pathRootDestination + System.IO.Path.DirectorySeparatorChar + localPath;

                        var destinationFile = new System.IO.FileInfo(pathDestination);

                        // If directory doesn't exists then create
                        if (!destinationFile.Directory.Exists)
                        {
                            // Creates the file's parent folders, whatever separator the platform uses.
                            destinationFile.Directory.Create();
                        }
                        // Overwrite is true, so existing destination files are replaced.
                        System.IO.File.Copy(fileToCopy.FullName, destinationFile.FullName, true);
                    }
                }
                else
                {
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }

        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public static void ProcessUpdatedSection(string json)
        {
            string gamer = Utils.GetGamer(json);
            string gamerProgress = Utils.GetGamerProgress(json);
        }

        public static void ProcessResultSection(string json)
        {
            string type = string.Empty;

            string data = GetKeyValue(json, GENERIC_DATA, out type);
        }

        /// <summary>
        /// Gets the key value.
        /// </summary>
        /// <returns>The key value.</returns>
        /// <param name="json">Json.</param>
        /// <param name="keyword">Keyword.</param>
        public static string GetKeyValue(string json, string keyword, out string type)
        {
            // The kind is decided from the value's ToString type name. For example,
            // {"data":{"a":1}} gives type "Dictionary" and returns {"a":1}. {"success":true} gives
            // type "string" and returns "True". A missing key returns empty text with an empty
            // type.
            Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
            if (data.ContainsKey(keyword))
            {
                if (data[keyword].ToString().Contains("Generic.Dictionary"))
                {
                    Dictionary<string, object> obj = (Dictionary<string, object>)data[keyword];
                    string d = Json.Serialize(obj);
                    type = "Dictionary";
                    return d;
                }
                if (data[keyword].ToString().Contains("Generic.List"))
                {
                    List<object> obj = (List<object>)data[keyword];
                    string d = Json.Serialize(obj);
                    type = "List";
                    return d;
                }
                type = "string";
                // A JSON null here is a null object, so ToString throws NullReferenceException.
                return data[keyword].ToString();
            }

            type = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Checks the result.
        /// true/false.
        /// </summary>
        /// <returns>The result.</returns>
        /// <param name="json">Json.</param>
        public static bool CheckTheResult(string json)
        {
            string type = string.Empty;
            // A missing success key gives an empty string and false; a string "TRUE" also counts
            // as true.
            return GetKeyValue(json, GENERIC_SUCCESS, out type).ToLower() == GENERIC_TRUE;
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <returns>The result.</returns>
        /// <param name="json">Json.</param>
        public static string GetResult(string json)
        {
            string type = string.Empty;
            return GetKeyValue(json, GENERIC_RESULT, out type);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="json">Json.</param>
        public static string GetData(string json)
        {
            string type = string.Empty;
            return GetKeyValue(json, GENERIC_DATA, out type);
        }

        /// <summary>
        /// Gets the updated.
        /// </summary>
        /// <returns>The updated.</returns>
        /// <param name="json">Json.</param>
        public static string GetUpdated(string json)
        {
            string type = string.Empty;
            return GetKeyValue(json, GENERIC_UPDATED, out type);
        }

        /// <summary>
        /// Gets the deleted.
        /// </summary>
        /// <returns>The deleted.</returns>
        /// <param name="json">Json.</param>
        public static string GetDeleted(string json)
        {
            string type = string.Empty;
            return GetKeyValue(json, GENERIC_DELETED, out type);
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <returns>The timestamp.</returns>
        /// <param name="json">Json.</param>
        public static string GetTimestamp(string json)
        {
            string type = string.Empty;
            return GetKeyValue(json, GENERIC_TIMESTAMP, out type);
        }

        /// <summary>
        /// Gets the gamer.
        /// </summary>
        /// <returns>The gamer.</returns>
        /// <param name="json">Json.</param>
        public static string GetGamer(string json)
        {
            string type = string.Empty;
            string gamer = GetKeyValue(json, GENERIC_GAMER, out type);
            // When Gamer is a list, only its first object is returned as JSON text. For example,
            // {"Gamer":[{"id":1},{"id":2}]} returns {"id":1}. An empty list throws
            // ArgumentOutOfRangeException, and a first element that is not an object throws
            // InvalidCastException.
            if (type == "List")
            {
                List<object> list = Json.Deserialize(gamer) as List<object>;
                Dictionary<string, object> dic = (Dictionary<string, object>)list[0];
                string listJson = Json.Serialize(dic);
                return listJson;
            }
            return gamer;
        }

        /// <summary>
        /// Gets the gamer progress.
        /// </summary>
        /// <returns>The gamer progress.</returns>
        /// <param name="json">Json.</param>
        public static string GetGamerProgress(string json)
        {
            string type = string.Empty;
            string gamer = GetKeyValue(json, GENERIC_GAMER_PROGRESS, out type);
            // Same unwrapping as GetGamer, applied to the GamerProgress section.
            if (type == "List")
            {
                List<object> list = Json.Deserialize(gamer) as List<object>;
                Dictionary<string, object> dic = (Dictionary<string, object>)list[0];
                string listJson = Json.Serialize(dic);
                return listJson;
            }
            return gamer;
        }


        /// <summary>
        /// Gets the gamer gifts.
        /// </summary>
        /// <returns>The gamer gifts.</returns>
        /// <param name="json">Json.</param>
        public static string GetGamerGifts(string json)
        {
            string type = string.Empty;
            string gamer = GetKeyValue(json, GENERIC_GAMER_GIFTS, out type);
            // Same unwrapping as GetGamer, applied to the GamerGifts section.
            if (type == "List")
            {
                List<object> list = Json.Deserialize(gamer) as List<object>;
                Dictionary<string, object> dic = (Dictionary<string, object>)list[0];
                string listJson = Json.Serialize(dic);
                return listJson;
            }
            return gamer;
        }

        public static void DLog(string message)
        {

        }
    }
}
