// Stands in for the outside dmslib data-server access. Instead of the SQL server it reads a plain
// file store: one folder per server address under the main directory, holding jobs.csv and, per
// job, units.csv, channels.csv and one value file per unit (see README).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;

namespace dmslib
{
    public class ChannelType
    {
        public string name;
        /// <summary>Measurement unit, such as °C.</summary>
        public string unitName;
        public bool isSelected;
    }

    public class UnitType
    {
        public string connection;
        public string name;
        public List<ChannelType> channelList;
    }

    public class JobType
    {
        public string identifier;
        public string name;
        public DateTime startJob;
        /// <summary>Default DateTime while the job is running.</summary>
        public DateTime stopJob;
        public List<UnitType> unitList;
    }

    public class DatabaseType
    {
        public string ip;
        public string port;
        public List<JobType> jobList = new List<JobType>();
    }

    public class ServerIpAndPortType
    {
        public string ip;
        public string port;
    }

    public class ChannelViewType
    {
        public string serverIp;
        public string identifier;
        public string jobName;
        public string channelName;
        public string unitConnection;
        public string unitNameUser;
        public string channelNameUser;
        public string channelUnitNameUser;

        public static int GetNumberOfUnits(List<ChannelViewType> channels)
        {
            return channels.Select(x => x.serverIp + ";" + x.identifier + ";" + x.unitConnection).Distinct().Count();
        }
    }

    public class DB
    {
        readonly string serverFolder;

        public DB(string connectionString, MainData mainData)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string server = builder["Data Source"].ToString().Split('\\')[0];
            serverFolder = ServerFolder(mainData, server);
        }

        public static string ServerFolder(MainData mainData, string ip)
        {
            return Path.Combine(mainData.mainDirectoryPath, ip);
        }

        public static string CreateConnectionString(string ip, string sqlServerName, string user, string password)
        {
            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = string.IsNullOrEmpty(sqlServerName) ? ip : ip + "\\" + sqlServerName;
            builder["User ID"] = user;
            builder["Password"] = password;
            return builder.ConnectionString;
        }

        public static string GetConnectionString(string serverIp, MainData mainData)
        {
            return CreateConnectionString(serverIp, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
        }

        /// <summary>
        /// Lines of a store file split at ';', without empty lines and lines starting with '#'.
        /// </summary>
        static List<string[]> ReadLines(string path)
        {
            if (!File.Exists(path)) return new List<string[]>();
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(';')).ToList();
        }

        /// <summary>
        /// jobs.csv: identifier;name;start;stop, times in SQL format, stop empty while the job runs.
        /// </summary>
        public List<JobType> ReadJobList()
        {
            var jobs = new List<JobType>();
            foreach (var f in ReadLines(Path.Combine(serverFolder, "jobs.csv")))
            {
                var j = new JobType { identifier = f[0], name = f[1] };
                if (f.Length > 2) DateTimeFunction.ParseFromSQLFormat(f[2], ref j.startJob);
                if (f.Length > 3) DateTimeFunction.ParseFromSQLFormat(f[3], ref j.stopJob);
                jobs.Add(j);
            }
            return jobs;
        }

        /// <summary>
        /// units.csv: connection;name. Null when the job has no unit file.
        /// </summary>
        public List<UnitType> ReadUnitList(string identifier, LngDictionary dictionary)
        {
            string path = Path.Combine(serverFolder, identifier, "units.csv");
            if (!File.Exists(path)) return null;
            return ReadLines(path).Select(f => new UnitType { connection = f[0], name = dictionary.Translate(f[1]) }).ToList();
        }

        /// <summary>
        /// channels.csv: unitConnection;channelName;measurementUnit, in the column order of the unit's value file.
        /// Null when the job has no channel file.
        /// </summary>
        public List<ChannelType> ReadChannelList(string identifier, string unitConnection, LngDictionary dictionary)
        {
            string path = Path.Combine(serverFolder, identifier, "channels.csv");
            if (!File.Exists(path)) return null;
            return ReadLines(path).Where(f => f[0] == unitConnection).Select(f => new ChannelType { name = f[1], unitName = f.Length > 2 ? f[2] : "" }).ToList();
        }

        public static void RenameServerAndJobIdInChannelList(List<ChannelViewType> channels, string ip, string sqlServerName, string identifier)
        {
            foreach (var c in channels)
            {
                c.serverIp = ip;
                c.identifier = identifier;
            }
        }

        /// <summary>
        /// Builds one entry per server of the channel list with its jobs, units and channels, marks the listed
        /// channels as selected, and points both indices at the job of the first channel (-1 when not found).
        /// </summary>
        public static List<DatabaseType> ReadDatabases(List<ChannelViewType> channels, MainData mainData, object progress, LngDictionary dictionary, ref int dbIndex, ref int jobIndex)
        {
            var databases = new List<DatabaseType>();
            dbIndex = -1;
            jobIndex = -1;
            foreach (var ip in channels.Select(x => x.serverIp).Distinct())
            {
                var db = new DB(GetConnectionString(ip, mainData), mainData);
                var database = new DatabaseType { ip = ip, port = mainData.SQLServerName, jobList = db.ReadJobList() };
                foreach (var j in database.jobList.Where(j => channels.Exists(c => c.serverIp == ip && c.identifier == j.identifier)))
                {
                    j.unitList = db.ReadUnitList(j.identifier, dictionary) ?? new List<UnitType>();
                    foreach (var u in j.unitList)
                    {
                        u.channelList = db.ReadChannelList(j.identifier, u.connection, dictionary) ?? new List<ChannelType>();
                        foreach (var ch in u.channelList)
                            ch.isSelected = channels.Exists(c => c.serverIp == ip && c.identifier == j.identifier && c.unitConnection == u.connection && c.channelName == ch.name);
                    }
                }
                databases.Add(database);
            }
            if (channels.Count > 0)
            {
                dbIndex = databases.FindIndex(d => d.ip == channels[0].serverIp);
                if (dbIndex != -1) jobIndex = databases[dbIndex].jobList.FindIndex(j => j.identifier == channels[0].identifier);
                if (jobIndex == -1) dbIndex = -1;
            }
            return databases;
        }

        /// <summary>
        /// Sets the shown job, unit and channel names from the store, translated.
        /// </summary>
        public static void RenameChannelAcordingLanguage(List<ChannelViewType> channels, List<DatabaseType> databases, MainData mainData, LngDictionary dictionary)
        {
            foreach (var c in channels)
            {
                var j = databases.Find(d => d.ip == c.serverIp)?.jobList.Find(x => x.identifier == c.identifier);
                var u = j?.unitList?.Find(x => x.connection == c.unitConnection);
                var ch = u?.channelList?.Find(x => x.name == c.channelName);
                if (ch == null) continue;
                c.jobName = j.name;
                c.unitNameUser = dictionary.Translate(u.name);
                c.channelNameUser = dictionary.Translate(ch.name);
                c.channelUnitNameUser = ch.unitName;
            }
        }

        /// <summary>
        /// The primary and secondary servers, then the connected ones, each once; this machine when none is given.
        /// </summary>
        public static List<ServerIpAndPortType> GetServerList(string machineName, string primaryServer, string secondaryServer, List<string> serverIpList, string sqlServerName)
        {
            var ips = new List<string> { primaryServer, secondaryServer };
            ips.AddRange(serverIpList);
            ips = ips.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            if (ips.Count == 0) ips.Add(machineName);
            return ips.Select(x => new ServerIpAndPortType { ip = x, port = sqlServerName }).ToList();
        }

        public static string GetDataTableName(string identifier, string unitConnection)
        {
            return Path.Combine(identifier, unitConnection + ".csv");
        }

        /// <summary>
        /// The value file holds time;value1;value2... per line, values in the order of channels.csv. Returns
        /// the line nearest in time to dateTime, for the given channels; null when there is none. Modified
        /// values, where a line has a second part after '|', are used with showModifiedData.
        /// </summary>
        public float[] ReadDataLineApprox(string tableName, DateTime dateTime, List<ChannelViewType> channels, bool showModifiedData)
        {
            string[] best = null;
            double bestDistance = double.MaxValue;
            foreach (var f in ReadLines(Path.Combine(serverFolder, tableName)))
            {
                DateTime t = new DateTime();
                if (!DateTimeFunction.ParseFromSQLFormat(f[0], ref t)) continue;
                double distance = Math.Abs((t - dateTime).TotalSeconds);
                if (distance < bestDistance) { bestDistance = distance; best = f; }
            }
            if (best == null || channels.Count == 0) return null;
            var names = ReadChannelList(channels[0].identifier, channels[0].unitConnection, new LngDictionary(null));
            if (names == null) return null;
            var result = new List<float>();
            foreach (var c in channels)
            {
                int i = names.FindIndex(x => x.name == c.channelName) + 1;
                if (i == 0 || i >= best.Length) break;
                string[] parts = best[i].Split('|');
                string text = showModifiedData && parts.Length > 1 ? parts[1] : parts[0];
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) break;
                result.Add(value);
            }
            return result.ToArray();
        }
    }
}
