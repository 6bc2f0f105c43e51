// Stands in for the outside dct library: the dialogs that add or edit an event of a job and list its
// recent events, through dmslib.EventLogger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dmslib;

namespace dct
{
    public class EventLogger_AddEvent : Window
    {
        readonly LngDictionary dictionary;
        readonly EventLogger eventLogger;
        readonly TextBox tbTime = new TextBox();
        readonly ComboBox cbType = new ComboBox();
        readonly TextBox tbText = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 80, Width = 350 };
        readonly Button btnSavedEvents = new Button { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 5, 0, 0) };
        DateTime eventTime;

        public EventLogger_AddEvent(LngDictionary dictionary, MainData mainData, string identifier, DateTime dateTime, string ip)
            : this(dictionary, mainData, identifier, dateTime, "", ip)
        {
        }

        public EventLogger_AddEvent(LngDictionary dictionary, MainData mainData, string identifier, DateTime dateTime, string text, string ip)
        {
            this.dictionary = dictionary;
            eventLogger = new EventLogger(identifier, mainData, ip);
            Title = dictionary.Translate("Event");
            tbTime.Text = DateTimeFunction.ConvertToSqlFormat(dateTime);
            tbText.Text = text;
            foreach (var type in Enum.GetNames(typeof(EventType.Types))) cbType.Items.Add(dictionary.Translate(type));
            cbType.SelectedIndex = (int)EventType.Types.information;
            btnSavedEvents.Content = dictionary.Translate("SavedEvents");
            btnSavedEvents.Click += (s, e) => new EventLogger_RecentEvents(dictionary, mainData, identifier, ip) { Owner = this }.ShowDialog();
            DialogLayout.Fill(this, dictionary, Accept, DialogLayout.Label(dictionary, "Time"), tbTime, DialogLayout.Label(dictionary, "Type"), cbType,
                DialogLayout.Label(dictionary, "Event"), tbText, btnSavedEvents);
        }

        public bool ShowButtonSavedEvents
        {
            get { return btnSavedEvents.Visibility == Visibility.Visible; }
            set { btnSavedEvents.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        bool Accept()
        {
            if (DateTimeFunction.ParseFromSQLFormat(tbTime.Text.Trim(), ref eventTime)) return true;
            MessageBox.Show(this, dictionary.Translate("WrongTimeFormat") + " (yyyy-MM-dd HH:mm:ss)", dictionary.Translate("Error"));
            return false;
        }

        /// <summary>
        /// Shows the dialog; when it is confirmed, ev takes the entered time, type and text.
        /// </summary>
        bool ShowAndRead(EventType ev)
        {
            if (ShowDialog() != true) return false;
            ev.Datetime = eventTime;
            ev.TypeOfEventInt = cbType.SelectedIndex;
            ev.Text = tbText.Text;
            return true;
        }

        /// <summary>
        /// Stores a new event of the job when the dialog is confirmed.
        /// </summary>
        public void AddEvent()
        {
            var ev = new EventType();
            if (ShowAndRead(ev)) eventLogger.AddEvent(ev);
        }

        /// <summary>
        /// Stores the changed event when the dialog is confirmed; cancelling leaves it as it was.
        /// </summary>
        public void EditEvent(EventType ev)
        {
            cbType.SelectedIndex = ev.TypeOfEventInt;
            if (ShowAndRead(ev)) eventLogger.EditEvent(ev);
        }
    }

    /// <summary>
    /// Lists the job's events that are not deleted, newest first.
    /// </summary>
    public class EventLogger_RecentEvents : Window
    {
        public EventLogger_RecentEvents(LngDictionary dictionary, MainData mainData, string identifier, string ip)
        {
            Title = dictionary.Translate("RecentEvents");
            var events = new List<EventType>();
            new EventLogger(identifier, mainData, ip).TryGetSavedEvents(ref events, new DateTime(), true, new DateTime(), new DateTime());
            var list = new ListBox { Width = 500, Height = 300 };
            foreach (var ev in events.OrderByDescending(x => x.Datetime))
                list.Items.Add(DateTimeFunction.ConvertToSqlFormat(ev.Datetime) + "  " + dictionary.Translate(ev.TypeOfEvent.ToString()) + "  " + ev.Text);
            var close = new Button { Content = dictionary.Translate("Close"), Width = 80, Margin = new Thickness(5), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(list);
            panel.Children.Add(close);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
