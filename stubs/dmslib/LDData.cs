// Stands in for the outside dmslib window settings, stored as XML by Serialization.
using System.Collections.Generic;

namespace dmslib
{
    public class EventLoggerSettings
    {
        public bool HideEvents;
        public bool HideInfo;
        public bool HideWarnings;
        public bool HideAlarms;
        public bool ShowDetails;
        public bool ShowOnlyActive;
        public bool ReverseSorting;

        /// <summary>
        /// Each Hide flag hides the events of its type; HideEvents hides those of undefined type.
        /// </summary>
        public bool IsHidden(EventType ev)
        {
            switch (ev.TypeOfEvent)
            {
                case EventType.Types.information: return HideInfo;
                case EventType.Types.warning: return HideWarnings;
                case EventType.Types.alarm: return HideAlarms;
                default: return HideEvents;
            }
        }
    }

    public class LDData
    {
        public string WindowTitle = "";
        public bool showTitle = true;
        public int WindowFrameStyle = 1;
        public int colorTheme = 1;
        public double WindowX;
        public double WindowY;
        public double WindowWidth;
        public double WindowHeight;
        public List<ChannelViewType> channelList = new List<ChannelViewType>();
        public EventLoggerSettings eventLoggerSettings = new EventLoggerSettings();
        public ConvertDataGrid.DataGridProperties dataGridProperties;
    }
}
