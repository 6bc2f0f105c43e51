// Stands in for the outside dct library: the dialog that picks a job of the servers and its channels.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using dmslib;

namespace dct
{
    public class SelectingChannels : Window
    {
        readonly List<DatabaseType> databases;
        readonly LDData ldData;
        readonly MainData mainData;
        readonly LngDictionary dictionary;
        readonly List<int[]> jobs = new List<int[]>();
        readonly ComboBox cbJob = new ComboBox { MinWidth = 300 };
        readonly StackPanel spChannels = new StackPanel();
        readonly CheckBox cbShowModifiedData = new CheckBox { Margin = new Thickness(0, 5, 0, 0) };
        readonly CheckBox cbSaveAsDefault = new CheckBox { Margin = new Thickness(0, 5, 0, 0) };

        /// <summary>
        /// The job list offers every job of databases and of the servers in ipList; servers that
        /// databases lacks are added to it, so the indices that ShowWindow returns point into it.
        /// The flags, the text and progress are options of the outside dialog that this one does not use.
        /// </summary>
        public SelectingChannels(List<DatabaseType> databases, bool option1, bool option2, bool showModifiedData, bool option3, bool option4, LDData ldData, MainData mainData,
            int dbIndex, int jobIndex, string primaryServer, List<ServerIpAndPortType> ipList, string text, LngDictionary dictionary, object progress)
        {
            this.databases = databases;
            this.ldData = ldData;
            this.mainData = mainData;
            this.dictionary = dictionary;
            Title = dictionary.Translate("SelectChannels");
            foreach (var server in ipList)
            {
                if (databases.Exists(x => x.ip == server.ip)) continue;
                var db = new DB(DB.GetConnectionString(server.ip, mainData), mainData);
                databases.Add(new DatabaseType { ip = server.ip, port = server.port, jobList = db.ReadJobList() });
            }
            for (int d = 0; d < databases.Count; d++)
            {
                for (int j = 0; j < databases[d].jobList.Count; j++)
                {
                    jobs.Add(new[] { d, j });
                    cbJob.Items.Add(databases[d].ip + " - " + databases[d].jobList[j].name);
                }
            }
            cbJob.SelectionChanged += (s, e) => FillChannels();
            cbJob.SelectedIndex = jobs.FindIndex(x => x[0] == dbIndex && x[1] == jobIndex);
            cbShowModifiedData.Content = dictionary.Translate("ShowModifiedData");
            cbShowModifiedData.IsChecked = showModifiedData;
            cbSaveAsDefault.Content = dictionary.Translate("SaveAsDefault");
            DialogLayout.Fill(this, dictionary, () => cbJob.SelectedIndex != -1, DialogLayout.Label(dictionary, "Job"), cbJob,
                DialogLayout.Label(dictionary, "Channels"), spChannels, cbShowModifiedData, cbSaveAsDefault);
        }

        /// <summary>
        /// One check box per channel of the chosen job, checked when the settings' channel list holds it.
        /// </summary>
        void FillChannels()
        {
            spChannels.Children.Clear();
            if (cbJob.SelectedIndex == -1) return;
            var database = databases[jobs[cbJob.SelectedIndex][0]];
            var job = database.jobList[jobs[cbJob.SelectedIndex][1]];
            var db = new DB(DB.GetConnectionString(database.ip, mainData), mainData);
            job.unitList = db.ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>();
            foreach (var u in job.unitList)
            {
                u.channelList = db.ReadChannelList(job.identifier, u.connection, dictionary) ?? new List<ChannelType>();
                foreach (var ch in u.channelList)
                {
                    var channel = new ChannelViewType
                    {
                        serverIp = database.ip,
                        identifier = job.identifier,
                        jobName = job.name,
                        channelName = ch.name,
                        unitConnection = u.connection,
                        unitNameUser = u.name,
                        channelNameUser = dictionary.Translate(ch.name),
                        channelUnitNameUser = ch.unitName
                    };
                    bool selected = ldData.channelList.Exists(x => x.serverIp == database.ip && x.identifier == job.identifier && x.unitConnection == u.connection && x.channelName == ch.name);
                    spChannels.Children.Add(new CheckBox { Content = u.name + " / " + channel.channelNameUser, Tag = channel, IsChecked = selected });
                }
            }
        }

        /// <summary>
        /// False when cancelled, leaving everything as it was. Otherwise the settings' channel list
        /// holds the checked channels, and the indices, showModifiedData and isDefaultIzbrane (save as
        /// default) are set.
        /// </summary>
        public bool ShowWindow(Window owner, ref int dbIndex, ref int jobIndex, ref bool showModifiedData, ref bool isDefaultIzbrane, ref bool isDefaultNastavitve)
        {
            Owner = owner;
            if (ShowDialog() != true) return false;
            ldData.channelList.Clear();
            foreach (CheckBox cb in spChannels.Children)
                if (cb.IsChecked == true) ldData.channelList.Add((ChannelViewType)cb.Tag);
            dbIndex = jobs[cbJob.SelectedIndex][0];
            jobIndex = jobs[cbJob.SelectedIndex][1];
            showModifiedData = cbShowModifiedData.IsChecked == true;
            isDefaultIzbrane = cbSaveAsDefault.IsChecked == true;
            return true;
        }
    }
}
