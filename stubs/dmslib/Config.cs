// Stands in for the outside dmslib library: command-line switches, configuration, log, language
// texts and XML settings files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace dmslib
{
    public static class Constants
    {
        public const string DMSCONFIG = "-config=";
        public const string PRIMARYSERVER = "-primary=";
        public const string SECONDARYSERVER = "-secondary=";
        public const string CONNECTEDSERVER = "-server=";
        public const string CURRENTSETTINGS = "-settings=";
        public const string SELECTEDJOB = "-job=";
        public const string LIMITEDACCESS = "-limited";
        public const string AP_QUICK_JOBREPORT = "-quickreport";
        public const string DESTINATION_PICTUREFILE = "-picture=";
        public const string DESTINATION_SETTINGSFILE = "-reportsettings=";
        public const string JOB_START = "-jobstart=";
        public const string JOB_END = "-jobend=";
        public const string NP_EVENTLOGGER_LOADED = "EventLoggerLoaded:";
        public const string NP_CLOSEWINDOW = "CloseWindow";
        public const string NP_JOBIDENTIFIER = "JobIdentifier:";
    }

    public static class DateTimeFunction
    {
        public const string SqlFormat = "yyyy-MM-dd HH:mm:ss";

        public static bool ParseFromSQLFormat(string text, ref DateTime dateTime)
        {
            if (!DateTime.TryParseExact(text, SqlFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)) return false;
            dateTime = result;
            return true;
        }

        public static string ConvertToSqlFormat(DateTime dateTime)
        {
            return dateTime.ToString(SqlFormat, CultureInfo.InvariantCulture);
        }
    }

    public enum RoleInSystem { PrimaryServer, SecondaryServer, Client }

    /// <summary>
    /// The configuration file, stored as XML. A relative mainDirectoryPath is taken from the config file's folder.
    /// </summary>
    public class MainData
    {
        public string language = "en";
        public string mainDirectoryPath = "";
        public string configFolder = "config";
        public string licenseFilename = "license.lic";
        public string LSTempFolder = "temp";
        public string SQLServerName = "";
        public string SQLAdminName = "";
        public string SQLAdminPassword = "";
        public RoleInSystem roleInSystem = RoleInSystem.Client;
    }

    public class SaveLoadMainData
    {
        public MainData Load(string path)
        {
            MainData mainData = Serialization.DeserializeObject<MainData>(path) ?? new MainData();
            if (!Path.IsPathRooted(mainData.mainDirectoryPath))
                mainData.mainDirectoryPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), mainData.mainDirectoryPath));
            Directory.CreateDirectory(Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder));
            Directory.CreateDirectory(Path.Combine(mainData.mainDirectoryPath, mainData.configFolder));
            return mainData;
        }
    }

    public static class MyLog
    {
        static readonly object fileLock = new object();

        /// <summary>
        /// Appends one time-stamped line to log.txt in the main directory; a failing write is dropped.
        /// </summary>
        public static void Write(MainData mainData, string text)
        {
            if (mainData == null) return;
            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(mainData.mainDirectoryPath, "log.txt"), DateTimeFunction.ConvertToSqlFormat(DateTime.Now) + " " + text + Environment.NewLine);
                }
                catch { }
            }
        }
    }

    public static class Serialization
    {
        /// <summary>
        /// A file name of its own for this process, so windows open at the same time keep apart.
        /// </summary>
        public static string GetFilename(MainData mainData, string prefix)
        {
            return prefix + "_" + Environment.ProcessId + ".xml";
        }

        public static void SerializeObject<T>(string path, T obj)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (var stream = new FileStream(path, FileMode.Create))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }

        /// <summary>
        /// Returns default (null) when the file is missing or can't be read as T.
        /// </summary>
        public static T DeserializeObject<T>(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch { return default; }
        }
    }

    /// <summary>
    /// Texts of a language come from Languages/&lt;language&gt;.txt beside the program, one key=text per line.
    /// </summary>
    public class LngDictionary
    {
        readonly ResourceDictionary baseResources;
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public LngDictionary(ResourceDictionary resources)
        {
            baseResources = resources;
        }

        /// <summary>
        /// Returns the program's resources with the language's texts added, so styles stay in place.
        /// </summary>
        public ResourceDictionary SetLanguage(string language)
        {
            texts.Clear();
            var result = new ResourceDictionary();
            result.MergedDictionaries.Add(baseResources);
            string path = Path.Combine(AppContext.BaseDirectory, "Languages", language + ".txt");
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i <= 0) continue;
                    texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                    result[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return result;
        }

        public string Translate(string key)
        {
            return texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
