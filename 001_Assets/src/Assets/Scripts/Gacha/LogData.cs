/*
 * Keeps four local queues of records: character acquisitions, outfit acquisitions, crystal events
 * and free-form messages. Each queue is a JSON array, passed through EncryptUtil with fpk and fiv,
 * Base64-encoded and stored in its own file under the persistent data path. Each Log method reads
 * its whole queue, appends one record and rewrites the file. SendLogToServer picks the first queue
 * file that exists, in the order character, suit, crystal, message, wraps its records with a
 * player id and starts one WWW request carrying an IV and a payload. Update is hooked to Futile's
 * SignalUpdate; on success it trims the sent records and calls SendLogToServer again, so the
 * queues drain one after another through the shared static request, count and type fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JsonFx.Json;
using GalriVo.Utility;
using GalriVo.DoctorWho.Config;

namespace GalriVo
{
    /// <summary>
    /// Every member is static, so the in-flight request, its record count and its queue type are
    /// shared by all callers in the process.
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// IV for server-bound payloads; SendLogToServer replaces it with EncryptUtil.generateIV()
        /// before each upload and sends it Base64-encoded as d1, so the initial value is never used
        /// for a request.
        /// </summary>
        static byte[] iv = {53, 55, 65, 54, 81, 51, 69, 83};
        // key placeholder
        static readonly byte[] pk = {0, 0, 0, 0, 0, 0, 0, 0};
        
        /// <summary>
        /// IV for the four local queue files; every Get and Write method uses this pair with fpk,
        /// so a file written by one Write method reads back through the matching Get method.
        /// </summary>
        static readonly byte[] fiv =  {67, 118, 34, 88, 81, 41, 68, 117};
        // key placeholder
        static readonly byte[] fpk = {0, 0, 0, 0, 0, 0, 0, 0};
        
        /// <summary>
        /// The single upload in flight; null means idle. SendLogToServer starts nothing while this
        /// is set, and Update disposes it and sets it back to null on every outcome except "still
        /// waiting".
        /// </summary>
        private static UnityEngine.WWW wwwLogRequest = null;
        /// <summary>
        /// Absolute deadline in Time.time seconds, set to the start time plus 15; -1 disables the
        /// check. Only the timeout path resets it to -1, and the next send overwrites it otherwise.
        /// </summary>
        private static float RequestTimeOut = -1f;
        /// <summary>
        /// How many records the in-flight upload carried. Update removes exactly this many from the
        /// front of the queue, so records appended by the Log methods while the request was pending
        /// are kept.
        /// </summary>
        private static int numOfRecordSent = 0;
        
        /// <summary>
        /// Each queue has its own file, and the existence of these files is how SendLogToServer
        /// decides which queue has pending records.
        /// </summary>
        public static string GetCharacterDataPath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "charlog.data");
        }
        
        public static string GetSuitDataPath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "suitlog.data");
        }    
        
        public static string GetCrystalDataPath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "cryslog.data");
        }        
        
        public static string GetMessageLogDataPath()
        {
            return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "messagelog.data");
        }
        
        /// <summary>
        /// Reads the whole file as UTF-8, Base64-decodes it and decrypts it with fpk and fiv. It
        /// returns an empty string when the file is missing. If decoding or decryption throws, the
        /// file is deleted and an empty string is returned, so a corrupt queue is dropped instead
        /// of blocking later appends. Callers treat the empty string as "no records".
        /// </summary>
        public static string GetUnhandledCharacterData()
        {
            string path = GetCharacterDataPath();
            if(!File.Exists(path))
                return string.Empty;
            
            string text = string.Empty;
            using (StreamReader fileStream = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                text = fileStream.ReadToEnd();
            }
            
            string ret = string.Empty;
            try
            {
                // Convert.FromBase64String throws FormatException on malformed text, so a
                // truncated or edited file ends up in the catch below along with decryption
                // errors.
                ret  = EncryptUtil.decrypt(Convert.FromBase64String(text), fpk, fiv);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("File is corrupted");
                DebugUtils.Log("Exception: " + ex.ToString());
                RemoveAllUnhandledCharacterData();
            }
            return ret;
        }
        
        /// <summary>
        /// Same read, decode and decrypt path as GetUnhandledCharacterData, applied to
        /// suitlog.data; any failure deletes that file and yields an empty string.
        /// </summary>
        public static string GetUnhandledSuitData()
        {
            string path = GetSuitDataPath();
            if(!File.Exists(path))
                return string.Empty;
            
            string text = string.Empty;
            using (StreamReader fileStream = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                text = fileStream.ReadToEnd();
            }
            
            string ret = string.Empty;
            try
            {
                ret  = EncryptUtil.decrypt(Convert.FromBase64String(text), fpk, fiv);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("File is corrupted");
                DebugUtils.Log("Exception: " + ex.ToString());
                RemoveAllUnhandledSuitData();
            }
            return ret;
        }
        
        /// <summary>
        /// Same read, decode and decrypt path as GetUnhandledCharacterData, applied to
        /// cryslog.data; any failure deletes that file and yields an empty string.
        /// </summary>
        public static string GetUnhandledCrystalData()
        {
            string path = GetCrystalDataPath();
            if(!File.Exists(path))
                return string.Empty;
            
            string text = string.Empty;
            using (StreamReader fileStream = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                text = fileStream.ReadToEnd();
            }
            
            string ret = string.Empty;
            try
            {
                ret  = EncryptUtil.decrypt(Convert.FromBase64String(text), fpk, fiv);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("File is corrupted");
                DebugUtils.Log("Exception: " + ex.ToString());                
                RemoveAllUnhandledCrystalData();
            }
            return ret;
        }
        
        /// <summary>
        /// Same read, decode and decrypt path as GetUnhandledCharacterData, applied to
        /// messagelog.data; any failure deletes that file and yields an empty string.
        /// </summary>
        public static string GetUnhandledMessageLogData()
        {
            string path = GetMessageLogDataPath();
            if(!File.Exists(path))
                return string.Empty;
            
            string text = string.Empty;
            using (StreamReader fileStream = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                text = fileStream.ReadToEnd();
            }
            
            string ret = string.Empty;
            try
            {
                ret  = EncryptUtil.decrypt(Convert.FromBase64String(text), fpk, fiv);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("File is corrupted");
                DebugUtils.Log("Exception: " + ex.ToString());
                RemoveAllUnhandledMessageLogData();
            }
            return ret;
        }
        
        /// <summary>
        /// Drops the whole character queue. File.Delete does not throw for a missing file, and
        /// other errors such as a locked file are swallowed, in which case the file stays and is
        /// read again later.
        /// </summary>
        public static void RemoveAllUnhandledCharacterData()
        {
            string path = GetCharacterDataPath();
            try
            {
                File.Delete(path);
            }
            catch
            {
                // Ignore deleting error
            }
        }
        
        /// <summary>
        /// Drops the whole suit queue; delete errors are swallowed as in
        /// RemoveAllUnhandledCharacterData.
        /// </summary>
        public static void RemoveAllUnhandledSuitData()
        {
            string path = GetSuitDataPath();
            try
            {
                File.Delete(path);
            }
            catch
            {
                // Ignore deleting error
            }
        }
        
        /// <summary>
        /// Drops the whole crystal queue; delete errors are swallowed as in
        /// RemoveAllUnhandledCharacterData.
        /// </summary>
        public static void RemoveAllUnhandledCrystalData()
        {
            string path = GetCrystalDataPath();
            try
            {
                File.Delete(path);
            }
            catch
            {
                // Ignore deleting error
            }
        }
        
        /// <summary>
        /// Drops the whole message queue; delete errors are swallowed as in
        /// RemoveAllUnhandledCharacterData.
        /// </summary>
        public static void RemoveAllUnhandledMessageLogData()
        {
            string path = GetMessageLogDataPath();
            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }          
        
        /// <summary>
        /// Replaces the character file with the given JSON, encrypted with fpk and fiv and then
        /// Base64-encoded. Encryption runs before the try, so an exception from it reaches the
        /// caller. Only opening and writing the file are caught and logged, and if opening fails
        /// the previous content stays.
        /// </summary>
        public static void WriteUnhandledCharacterData(string s)
        {
            string path = GetCharacterDataPath();
            string encrypted = Convert.ToBase64String(EncryptUtil.encrypt(s, fpk, fiv));
            try
            {
                // append is false, so the file is truncated: the caller must pass the complete
                // queue, not just the new record.
                using (StreamWriter streamWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    streamWriter.Write(encrypted);
                }
            }
            catch(Exception e)
            {
                DebugUtils.Log("Cannot write character log to " + path + ", Error=" + e.ToString());
            }
        }
        
        /// <summary>
        /// Same encrypt, encode and overwrite sequence as WriteUnhandledCharacterData, for the suit
        /// file.
        /// </summary>
        public static void WriteUnhandledSuitData(string s)
        {
            string path = GetSuitDataPath();
            string encrypted = Convert.ToBase64String(EncryptUtil.encrypt(s, fpk, fiv));
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    streamWriter.Write(encrypted);
                }
            }
            catch(Exception e)
            {
                DebugUtils.Log("Cannot write suit log to " + path + ", Error=" + e.ToString());
            }
        }
        
        /// <summary>
        /// Same encrypt, encode and overwrite sequence as WriteUnhandledCharacterData, for the
        /// crystal file.
        /// </summary>
        public static void WriteUnhandledCrystalData(string s)
        {
            string path = GetCrystalDataPath();
            string encrypted = Convert.ToBase64String(EncryptUtil.encrypt(s, fpk, fiv));
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    streamWriter.Write(encrypted);
                }
            }
            catch(Exception e)
            {
                DebugUtils.Log("Cannot write crystal log to " + path + ", Error=" + e.ToString());
            }
        }
        
        /// <summary>
        /// Same encrypt, encode and overwrite sequence as WriteUnhandledCharacterData, for the
        /// message file.
        /// </summary>
        public static void WriteUnahndledMessageLogData(string s)
        {
            string path = GetMessageLogDataPath();
            string encrypted = Convert.ToBase64String(EncryptUtil.encrypt(s, fpk, fiv));
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    streamWriter.Write(encrypted);
                }
            }
            catch(Exception e)
            {
                DebugUtils.Log("Cannot write message log to " + path + ", Error=" + e.ToString());
            }
        }

        /// <summary>
        /// One character-acquisition record. Its public fields are what JsonWriter writes into the
        /// queue and the upload. UID and GetTime are fixed when the object is built, so a record
        /// sent again after a failed upload keeps the same UID and time.
        /// </summary>
        public class CharacterGetData
        {
            public CharacterGetData()
            {
                UID = System.Guid.NewGuid().ToString();
                // UTC time with a 24-hour clock, so records made in different time zones sort the
                // same way.
                GetTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            }
            
            public string UID;
            public string GetTime;
            public string CharacterId;
            public string Type;
            public uint Price;
        }
        
        /// <summary>
        /// Read, append and rewrite: it loads the character queue, adds one record and writes the
        /// full array back. For example, a file holding 3 records holds 4 afterwards. The numeric
        /// id is stored as a string in CharacterId, and price defaults to 0.
        /// </summary>
        public static void LogCharacterGot(uint id, string type, uint price = 0)
        {
            string data = GetUnhandledCharacterData();
            List<CharacterGetData> allData;
            // An empty string covers both a missing file and a corrupt one that
            // GetUnhandledCharacterData has just deleted.
            if(string.IsNullOrEmpty(data))
            {
                allData = new List<CharacterGetData>();
            }
            else
            {
                try
                {
                    // If Deserialize returns null, the List constructor throws
                    // ArgumentNullException, which also lands in the catch and starts a fresh
                    // list.
                    CharacterGetData[] oldDatas = JsonReader.Deserialize<CharacterGetData[]>(data);
                    allData = new List<CharacterGetData>(oldDatas);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                    // Unparsable old content is discarded: the file is rewritten below with only
                    // the new record.
                    allData = new List<CharacterGetData>();
                }
            }
            
            CharacterGetData newData = new CharacterGetData();
            newData.CharacterId = id.ToString();
            newData.Type = type;
            newData.Price = price;
            allData.Add(newData);
            string newJson = JsonWriter.Serialize(allData);
            WriteUnhandledCharacterData(newJson);
            DebugUtils.Log("save character log: " + newJson);
        }
        
        /// <summary>
        /// One outfit-acquisition record, shaped like CharacterGetData but with OutfitId in place
        /// of CharacterId, so the two queues serialize to different field names.
        /// </summary>
        public class SuitGetData
        {
            public SuitGetData()
            {
                UID = System.Guid.NewGuid().ToString();
                GetTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            }
            
            public string UID;
            public string GetTime;
            public string OutfitId;
            public string Type;
            public uint Price;
        }
        
        /// <summary>
        /// Same read, append and rewrite sequence as LogCharacterGot, but for the suit queue; the
        /// id is stored as a string in OutfitId.
        /// </summary>
        public static void LogSuitGot(uint id, string type, uint price = 0)
        {
            string data = GetUnhandledSuitData();
            List<SuitGetData> allData;
            if(string.IsNullOrEmpty(data))
            {
                allData = new List<SuitGetData>();
            }
            else
            {
                try
                {
                    SuitGetData[] oldDatas = JsonReader.Deserialize<SuitGetData[]>(data);
                    allData = new List<SuitGetData>(oldDatas);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                    allData = new List<SuitGetData>();
                }
            }
            
            SuitGetData newData = new SuitGetData();
            newData.OutfitId = id.ToString();
            newData.Type = type;
            newData.Price = price;
            allData.Add(newData);
            string newJson = JsonWriter.Serialize(allData);
            WriteUnhandledSuitData(newJson);
            DebugUtils.Log("save suit log: " + newJson);
        }
        
        /// <summary>
        /// A crystal record. Unlike the other record types, Price is a signed int, and Type, Price
        /// and Data are all filled in by the caller before LogCrystal is called.
        /// </summary>
        public class CrystalLogData
        {
            public CrystalLogData()
            {
                UID = System.Guid.NewGuid().ToString();
                GetTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            }
            
            public string UID;
            public string GetTime;
            public string Type;
            public int Price;
            public string Data;
        }
        
        /// <summary>
        /// Appends a record the caller has already built. Its UID and GetTime come from when the
        /// caller constructed it, not from when it is logged. The read, append and rewrite sequence
        /// matches LogCharacterGot.
        /// </summary>
        public static void LogCrystal(CrystalLogData newdata)
        {
            string data = GetUnhandledCrystalData();
            List<CrystalLogData> allData;
            if(string.IsNullOrEmpty(data))
            {
                allData = new List<CrystalLogData>();
            }
            else
            {
                try
                {
                    CrystalLogData[] oldDatas = JsonReader.Deserialize<CrystalLogData[]>(data);
                    allData = new List<CrystalLogData>(oldDatas);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                    allData = new List<CrystalLogData>();
                }
            }

            allData.Add(newdata);
            string newJson = JsonWriter.Serialize(allData);
            WriteUnhandledCrystalData(newJson);
            DebugUtils.Log("save crystal log: " + newJson);
        }
        
        /// <summary>
        /// Does nothing if either the key or the value is null or empty. Otherwise it serializes a
        /// one-entry object such as {"k":"v"} and queues that JSON text as the Message of a message
        /// record, so the object is stored nested inside a string.
        /// </summary>
        public static void LogMessageKVP(string key, string value, bool printToConsole = false)
        {
            if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                return;
            
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            kvp.Add(key, value);
            string json = JsonWriter.Serialize(kvp);
            LogMessage(json);
            if(printToConsole)
                DebugUtils.Log(json);
        }
        
        /// <summary>
        /// An empty dictionary is not logged. The values are serialized by JsonWriter whatever
        /// their types, and the resulting JSON text becomes one message record.
        /// </summary>
        public static void LogDictionary(Dictionary<string, object> dict, bool printToConsole = false)
        {
            if(dict.Count <= 0)
                return;
            
            string json = JsonWriter.Serialize(dict);
            LogMessage(json);
            if(printToConsole)
                DebugUtils.Log(json);
        }

        /// <summary>
        /// One free-form message record. UID and GetTime are set at construction as in the other
        /// record types, and Message holds the caller's text unchanged.
        /// </summary>
        public class MessageLogData
        {
            public MessageLogData()
            {
                UID = System.Guid.NewGuid().ToString();
                GetTime = System.DateTime.UtcNow.ToString("yyy-MM-dd HH:mm:ss");
            }
            
            public string UID;
            public string GetTime;
            public string Message;
        }
        
        /// <summary>
        /// Returns at once for a null or empty message. Otherwise it follows the same read, append
        /// and rewrite sequence as LogCharacterGot against messagelog.data.
        /// </summary>
        public static void LogMessage(string message)
        {
            if(string.IsNullOrEmpty(message))
                return;
            
            DebugUtils.Log("Logging message: " + message);
            
            string data = GetUnhandledMessageLogData();
            List<MessageLogData> allData;
            if(string.IsNullOrEmpty(data))
            {
                allData = new List<MessageLogData>();
            }
            else
            {
                try
                {
                    MessageLogData[] oldDatas = JsonReader.Deserialize<MessageLogData[]>(data);
                    allData = new List<MessageLogData>(oldDatas);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                    allData = new List<MessageLogData>();
                }
            }
            
            MessageLogData newData = new MessageLogData();
            newData.Message = message;
            allData.Add(newData);
            string newJson = JsonWriter.Serialize(allData);
            WriteUnahndledMessageLogData(newJson);
            DebugUtils.Log("save message log: " + newJson);
        }
        
        /// <summary>
        /// Records which queue the in-flight upload came from, so that Update re-reads and trims
        /// the matching file; it is UNKNOWN while no trim is pending.
        /// </summary>
        private enum LogType
        {
            CHARACTER,
            SUIT,
            CRYSTAL,
            UNKNOWN,
            MESSAGE
        }
        private static LogType currentType = LogType.UNKNOWN;
        
        /// <summary>
        /// Starts at most one upload per call, and only while no request is in flight. The first
        /// queue file that exists is chosen, in the order character, suit, crystal, message. Later
        /// queues wait until Update calls this method again after a successful upload. The player
        /// id falls back to a fixed string when login data or its id is absent.
        /// </summary>
        public static void SendLogToServer()
        {
            string playerid = "unknown-playerid";
            if(UserData.Instance.data.loginData != null)
            {
                if(UserData.Instance.data.loginData.HasPlayerId())
                {
                    playerid = UserData.Instance.data.loginData.PlayerId;
                }
            }
            
            // Guard that keeps a single request: a call made while an upload is pending does
            // nothing, and Update's retry call starts the next one.
            if(LogData.wwwLogRequest == null)
            {
                // The branches are else-if. When this file exists but yields no array, nothing is
                // sent in this call and the suit, crystal and message queues are not tried.
                if(File.Exists(LogData.GetCharacterDataPath()))
                {
                    string data = GetUnhandledCharacterData();
                    try
                    {
                        // When GetUnhandledCharacterData has just deleted a corrupt file, data is
                        // empty here. The result of deserializing it decides between sending
                        // nothing and going to the catch, which deletes the queue file.
                        CharacterGetData[] oldDatas = JsonReader.Deserialize<CharacterGetData[]>(data);
                        
                        if(oldDatas != null)
                        {
                            Dictionary<string, object> kvp = new Dictionary<string, object>();
                            kvp.Add("PlayerID", playerid);
                            // The serialized body has the form {"PlayerID":"...","Data":[...]},
                            // with the whole queue as the array.
                            kvp.Add("Data", oldDatas);
                            
                            string json = JsonWriter.Serialize(kvp);
                            DebugUtils.Log("json: " + json);
                            // A fresh IV for each upload; it overwrites the static iv and travels
                            // Base64-encoded as d1 beside the Base64 ciphertext in d2.
                            iv = EncryptUtil.generateIV();
                            string iviv = System.Convert.ToBase64String(iv);
                            string encrypted = System.Convert.ToBase64String(EncryptUtil.encrypt(json, pk, iv));
                            // EscapeURL is required because Base64 output can contain '+', '/' and
                            // '=', which would otherwise change meaning inside a query string. A
                            // WWW built from a URL alone issues a GET.
                            LogData.wwwLogRequest = new UnityEngine.WWW(AppInformation.SERVICE_SERVER_IP + "/CharacterLog?d1=" 
                                                                + UnityEngine.WWW.EscapeURL(iviv) + "&d2=" 
                                                                + UnityEngine.WWW.EscapeURL(encrypted));
                            // Snapshot of how many records this request carries, used by Update to
                            // trim exactly these from the front of the file.
                            numOfRecordSent = oldDatas.Length;
                            currentType = LogType.CHARACTER;
                            // Deadline 15 seconds of Time.time after the start: starting at 100
                            // gives 115.
                            RequestTimeOut = UnityEngine.Time.time + 15f;
                            // Update unsubscribes itself once the request ends, so this
                            // subscription lasts for a single request.
                            Futile.instance.SignalUpdate += LogData.Update;
                        }
                    }
                    catch(Exception e)
                    {
                        // A queue whose content cannot be deserialized is deleted, so the next
                        // call can move on to the remaining files.
                        DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                        RemoveAllUnhandledCharacterData();
                    }
                }
                else if(File.Exists(LogData.GetSuitDataPath()))
                {
                    string data = GetUnhandledSuitData();
                    try
                    {
                        SuitGetData[] oldDatas = JsonReader.Deserialize<SuitGetData[]>(data);
                        
                        if(oldDatas != null)
                        {
                            Dictionary<string, object> kvp = new Dictionary<string, object>();
                            kvp.Add("PlayerID", playerid);
                            kvp.Add("Data", oldDatas);
                            
                            string json = JsonWriter.Serialize(kvp);
                            DebugUtils.Log("json: " + json);
                            iv = EncryptUtil.generateIV();
                            string iviv = System.Convert.ToBase64String(iv);
                            string encrypted = System.Convert.ToBase64String(EncryptUtil.encrypt(json, pk, iv));
                            // Same payload construction as the character branch, but sent to the
                            // OutfitLog endpoint and tagged SUIT for trimming.
                            LogData.wwwLogRequest = new UnityEngine.WWW(AppInformation.SERVICE_SERVER_IP + "/OutfitLog?d1=" 
                                                                + UnityEngine.WWW.EscapeURL(iviv) + "&d2=" 
                                                                + UnityEngine.WWW.EscapeURL(encrypted));
                            numOfRecordSent = oldDatas.Length;
                            currentType = LogType.SUIT;
                            RequestTimeOut = UnityEngine.Time.time + 15f;
                            Futile.instance.SignalUpdate += LogData.Update;
                        }
                    }
                    catch(Exception e)
                    {
                        DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                        RemoveAllUnhandledSuitData();
                    }
                }
                else if(File.Exists(LogData.GetCrystalDataPath()))
                {
                    string data = GetUnhandledCrystalData();
                    try
                    {
                        CrystalLogData[] oldDatas = JsonReader.Deserialize<CrystalLogData[]>(data);
                        
                        if(oldDatas != null)
                        {
                            Dictionary<string, object> kvp = new Dictionary<string, object>();
                            kvp.Add("PlayerID", playerid);
                            kvp.Add("Data", oldDatas);
                            
                            string json = JsonWriter.Serialize(kvp);
                            DebugUtils.Log("json: " + json);
                            iv = EncryptUtil.generateIV();
                            string iviv = System.Convert.ToBase64String(iv);
                            string encrypted = System.Convert.ToBase64String(EncryptUtil.encrypt(json, pk, iv));
                            // Same payload construction, sent to the CrystalLog endpoint and
                            // tagged CRYSTAL.
                            LogData.wwwLogRequest = new UnityEngine.WWW(AppInformation.SERVICE_SERVER_IP + "/CrystalLog?d1=" 
                                                                + UnityEngine.WWW.EscapeURL(iviv) + "&d2=" 
                                                                + UnityEngine.WWW.EscapeURL(encrypted));
                            numOfRecordSent = oldDatas.Length;
                            currentType = LogType.CRYSTAL;
                            RequestTimeOut = UnityEngine.Time.time + 15f;
                            Futile.instance.SignalUpdate += LogData.Update;
                        }
                    }
                    catch(Exception e)
                    {
                        DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                        RemoveAllUnhandledCrystalData();
                    }
                }
                else if(File.Exists(LogData.GetMessageLogDataPath()))
                {
                    string data = GetUnhandledMessageLogData();
                    try
                    {
                        MessageLogData[] oldDatas = JsonReader.Deserialize<MessageLogData[]>(data);
                        
                        if(oldDatas != null)
                        {
                            Dictionary<string, object> kvp = new Dictionary<string, object>();
                            kvp.Add("PlayerID", playerid);
                            kvp.Add("Data", oldDatas);
                            
                            string json = JsonWriter.Serialize(kvp);
                            DebugUtils.Log("json: " + json);
                            iv = EncryptUtil.generateIV();
                            string iviv = System.Convert.ToBase64String(iv);
                            string encrypted = System.Convert.ToBase64String(EncryptUtil.encrypt(json, pk, iv));
                            // Same payload construction, sent to the MessageLog endpoint and
                            // tagged MESSAGE.
                            LogData.wwwLogRequest = new UnityEngine.WWW(AppInformation.SERVICE_SERVER_IP + "/MessageLog?d1=" 
                                                                + UnityEngine.WWW.EscapeURL(iviv) + "&d2=" 
                                                                + UnityEngine.WWW.EscapeURL(encrypted));
                            numOfRecordSent = oldDatas.Length;
                            currentType = LogType.MESSAGE;
                            RequestTimeOut = UnityEngine.Time.time + 15f;
                            Futile.instance.SignalUpdate += LogData.Update;
                        }
                    }
                    catch(Exception e)
                    {
                        DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                        RemoveAllUnhandledMessageLogData();
                    }
                }
            }
        }
        
        /// <summary>
        /// Polled once per frame through SignalUpdate while a request is pending. The checks run in
        /// this order: no request, timeout, still running, transport error, empty body, unparsable
        /// body, server error, and finally success. Every path after "still running" ends the
        /// request. Only success changes a queue file; the failure paths keep the records for a
        /// later SendLogToServer call.
        /// </summary>
        public static void Update()
        {
            // A stray subscription with nothing to poll removes itself.
            if(LogData.wwwLogRequest == null)
            {
                Futile.instance.SignalUpdate -= LogData.Update;
                return;
            }
            
            // A timed-out request is dropped without touching the queue and without a retry from
            // here, so its records stay on disk until SendLogToServer is called again.
            if(RequestTimeOut > 0f && UnityEngine.Time.time >= RequestTimeOut)
            {
                Futile.instance.SignalUpdate -= LogData.Update;
                LogData.wwwLogRequest.Dispose();
                LogData.wwwLogRequest = null;
                RequestTimeOut = -1f;
                return;
            }

            // Still downloading: stay subscribed and check again next frame.
            if(!LogData.wwwLogRequest.isDone)
            {
                return;
            }
            
            // Unsubscribe before handling the result, since every path below finishes this
            // request.
            Futile.instance.SignalUpdate -= LogData.Update;

            // Transport failure: the request is released and the queue file is left as it was.
            if(!string.IsNullOrEmpty(LogData.wwwLogRequest.error))
            {
                DebugUtils.Log("Log request falied: " + LogData.wwwLogRequest.error);
                LogData.wwwLogRequest.Dispose();
                LogData.wwwLogRequest = null;
                return;
            }
            
            if(string.IsNullOrEmpty(LogData.wwwLogRequest.text))
            {
                DebugUtils.Log("Log no response returned!");
                LogData.wwwLogRequest.Dispose();
                LogData.wwwLogRequest = null;
                return;
            }
            
            // The response must be a JSON object with string values; anything that yields null is
            // treated as a failed upload.
            Dictionary<string, string> response = JsonReader.Deserialize<Dictionary<string, string>>(wwwLogRequest.text);
            if(response == null)
            {
                DebugUtils.Log("Log response parse fail!");
                LogData.wwwLogRequest.Dispose();
                LogData.wwwLogRequest = null;
                return;
            }
            
            // A non-empty "error" value from the server counts as failure, so the records are kept
            // for the next attempt.
            if(response.ContainsKey("error") && !string.IsNullOrEmpty(response["error"]))
            {
                DebugUtils.Log("Log request failed from server: " + response["error"]);
                LogData.wwwLogRequest.Dispose();
                LogData.wwwLogRequest = null;
                return;
            }
            
            // Success path. The queue is read again rather than reusing the sent array, because
            // Log methods may have appended records while the request was pending.
            if(currentType == LogType.CHARACTER)
            {
                string data = GetUnhandledCharacterData();
                CharacterGetData[] oldDatas = null;
                try
                {
                    oldDatas = JsonReader.Deserialize<CharacterGetData[]>(data);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                }
                DebugUtils.Log("Sent " + numOfRecordSent + " Character Log Data!");
                
                // With 5 records sent and 7 now on disk, the else branch keeps the last 2. With 5
                // sent and 5 or fewer on disk, or an unreadable file, the whole file is deleted.
                if(oldDatas == null || oldDatas.Length <= numOfRecordSent)
                {
                    RemoveAllUnhandledCharacterData();
                }
                else
                {
                    List<CharacterGetData> unsentData = new List<CharacterGetData>(oldDatas);
                    // Removes from the front because appends go to the end, so the first
                    // numOfRecordSent records are the ones that were uploaded.
                    unsentData.RemoveRange(0, numOfRecordSent);
                    string newJson = JsonWriter.Serialize(unsentData);
                    LogData.WriteUnhandledCharacterData(newJson);
                }
            }
            else if(currentType == LogType.SUIT)
            {
                string data = GetUnhandledSuitData();
                SuitGetData[] oldDatas = null;
                try
                {
                    oldDatas = JsonReader.Deserialize<SuitGetData[]>(data);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                }
                DebugUtils.Log("Sent " + numOfRecordSent + " Outfit Log Data!");
                
                // Same trimming rule as the character branch, applied to the suit queue.
                if(oldDatas == null || oldDatas.Length <= numOfRecordSent)
                {
                    RemoveAllUnhandledSuitData();
                }
                else
                {
                    List<SuitGetData> unsentData = new List<SuitGetData>(oldDatas);
                    unsentData.RemoveRange(0, numOfRecordSent);
                    string newJson = JsonWriter.Serialize(unsentData);
                    LogData.WriteUnhandledSuitData(newJson);
                }
            }
            else if(currentType == LogType.CRYSTAL)
            {
                string data = GetUnhandledCrystalData();
                CrystalLogData[] oldDatas = null;
                try
                {
                    oldDatas = JsonReader.Deserialize<CrystalLogData[]>(data);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                }
                DebugUtils.Log("Sent " + numOfRecordSent + " Crystal Log Data!");
                
                // Same trimming rule as the character branch, applied to the crystal queue.
                if(oldDatas == null || oldDatas.Length <= numOfRecordSent)
                {
                    RemoveAllUnhandledCrystalData();
                }
                else
                {
                    List<CrystalLogData> unsentData = new List<CrystalLogData>(oldDatas);
                    unsentData.RemoveRange(0, numOfRecordSent);
                    string newJson = JsonWriter.Serialize(unsentData);
                    LogData.WriteUnhandledCrystalData(newJson);
                }
            }
            else if(currentType == LogType.MESSAGE)
            {
                string data = GetUnhandledMessageLogData();
                MessageLogData[] oldDatas = null;
                try
                {
                    oldDatas = JsonReader.Deserialize<MessageLogData[]>(data);
                }
                catch(Exception e)
                {
                    DebugUtils.Log("Read old data fail: " + data + ", error=" + e.ToString());
                }
                DebugUtils.Log("Sent " + numOfRecordSent + " Message Log Data!");
                
                // Same trimming rule as the character branch, applied to the message queue.
                if(oldDatas == null || oldDatas.Length <= numOfRecordSent)
                {
                    RemoveAllUnhandledMessageLogData();
                }
                else
                {
                    List<MessageLogData> unsentData = new List<MessageLogData>(oldDatas);
                    unsentData.RemoveRange(0, numOfRecordSent);
                    string newJson = JsonWriter.Serialize(unsentData);
                    WriteUnahndledMessageLogData(newJson);
                }
            }
            
            // Resets the shared state and clears the request before calling SendLogToServer, which
            // is required for its null guard to pass. The next call sends any records that arrived
            // during the upload, or else moves on to the next queue, so the queues drain until
            // every file is gone or a request fails.
            numOfRecordSent = 0;
            currentType = LogType.UNKNOWN;
            LogData.wwwLogRequest.Dispose();
            LogData.wwwLogRequest = null;
            DebugUtils.Log("Retry sending log");
            LogData.SendLogToServer();
        }
        
        /// <summary>
        /// Builds a flat dictionary of account and save data. The authentication flag is stored as
        /// the bool's string form, and the platform user id is added only when authenticated.
        /// Missing login data and a missing player id get different placeholder strings, so the two
        /// cases can be told apart. The saved game is added as the raw DWDATA preference string,
        /// only if that key exists.
        /// </summary>
        public static Dictionary<string, object> BuildSeedCloudSave()
        {
            Dictionary<string, object> cloudSave = new Dictionary<string, object>();
            
            // A direct cast: the platform branch below runs only when Social.Active is a
            // PlayGamesPlatform instance.
            GooglePlayGames.PlayGamesPlatform pgp = (GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active;
            if(pgp != null)
            {
                cloudSave.Add("android_pgp_isauthenticated", pgp.IsAuthenticated().ToString());
                if(pgp.IsAuthenticated())
                {
                    cloudSave.Add("android_pgp_userid", pgp.GetUserId().ToString());
                }
            }
            else
            {
                cloudSave.Add("android_pgp_userid", "null");
            }
            
            if(UserData.Instance.data.loginData == null)
            {
                cloudSave.Add("playerId", "null-build-001");
            }
            else if(!UserData.Instance.data.loginData.HasPlayerId())
            {
                cloudSave.Add("playerId", "null-build-002");
            }
            else
            {
                cloudSave.Add("playerId", UserData.Instance.data.loginData.PlayerId);
            }
            
            if(UnityEngine.PlayerPrefs.HasKey("DWDATA"))
            {
                cloudSave.Add("saveGame", UnityEngine.PlayerPrefs.GetString("DWDATA"));
            }
            
            return cloudSave;
        }
        
        /// <summary>
        /// BuildSeedCloudSave returns a new dictionary on every path, so the null check passes
        /// whenever that call returns. The payload is serialized, encrypted with pk and a fresh IV,
        /// and sent the same way as the log uploads. The WWW object is kept only in a local, so no
        /// code here reads its response or error.
        /// </summary>
        public static void SendSaveGame()
        {
            Dictionary<string, object> cloudSave = LogData.BuildSeedCloudSave();
            
            if(cloudSave != null)
            {
                // This local iv hides the static field, so the upload IV used by SendLogToServer
                // is left unchanged.
                byte[] iv = EncryptUtil.generateIV();
                string iviv = System.Convert.ToBase64String(iv);
                string encrypted = System.Convert.ToBase64String(EncryptUtil.encrypt(JsonWriter.Serialize(cloudSave), pk, iv));
                UnityEngine.WWW request = new UnityEngine.WWW(AppInformation.SERVICE_SERVER_IP + "/SaveGameData?d1=" 
                                                              + UnityEngine.WWW.EscapeURL(iviv) + "&d2=" 
                                                              + UnityEngine.WWW.EscapeURL(encrypted));
            }
        }
    }
}
