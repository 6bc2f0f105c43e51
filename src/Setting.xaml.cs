/*
 * Lets the user edit a shared LDData object in a dialog with Title, Window and Options tabs.
 * Loading copies the stored values into the controls, Default buttons only reset the controls, and
 * each Apply writes them back into the object and asks MainWindow to redraw. Because the object is
 * shared rather than copied here, values already applied stay applied even if the dialog is then
 * cancelled.
 */
using dmslib;
using dct;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EventLogger
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        LDData allSettings;
        LngDictionary dictionary;

        /// <summary>
        /// Both arguments are kept by reference, so Apply changes land directly in the caller's
        /// settings object.
        /// </summary>
        public Settings(LDData allSettings, LngDictionary dictionary)
        {            
            this.allSettings = allSettings;
            this.dictionary = dictionary;

            InitializeComponent();
        }

        private void Window_Loaded (object sender, RoutedEventArgs e)
        {          
            tbWindowTitle.Text = allSettings.WindowTitle;
            cbShowTitle.IsChecked = allSettings.showTitle;
            // The stored style and theme numbers are used directly as combo box indexes, so item
            // order in the XAML must match them.
            cbWindowFrameStyle.SelectedIndex = allSettings.WindowFrameStyle;
            cbColorTheme.SelectedIndex = allSettings.colorTheme;
         
            TabOptionsLoad();

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void tbWindowTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = tbWindowTitle.Text;
            // Keeps the title at 40 characters or fewer, such as a 45-character paste losing its
            // last 5. Setting Text raises this handler again, but the length is then 40, so it
            // stops; the caret moves to the end because replacing Text would otherwise move it.
            if (tbWindowTitle.Text.Length > 40)
            {
                tbWindowTitle.Text = tbWindowTitle.Text.Remove(40, text.Length - 40);
                tbWindowTitle.CaretIndex = tbWindowTitle.Text.Length;
            }
        }
        private void TabTitleApply()
        {
            allSettings.WindowTitle = tbWindowTitle.Text;
            allSettings.showTitle = (bool)cbShowTitle.IsChecked;
            
            // The main window refreshes only after both values are stored, so it reads the new
            // ones.
            MainWindow.Instance.UpdateTitle();
        }
        private void btnTabTitleApply_Click(object sender, RoutedEventArgs e)
        {
            TabTitleApply();
        }
        private void btnTabTitleDefault_Click(object sender, RoutedEventArgs e)
        {
            // Only the controls are reset; the settings change when Apply or OK runs.
            tbWindowTitle.Text = dictionary.Translate("DMSButtonEventLogger");
            cbShowTitle.IsChecked = MyGlobals.defaultShowTitle;
        }
        private void TabWindowApply()
        {
            allSettings.WindowFrameStyle = cbWindowFrameStyle.SelectedIndex;
            allSettings.colorTheme = cbColorTheme.SelectedIndex;
            MainWindow.Instance.SetBackgroundStyle();
            MainWindow.Instance.ChangeWindowStyle();
        }

        private void btnTabWindowApply_Click(object sender, RoutedEventArgs e)
        {
            TabWindowApply();
        }

        private void btnTabWindowDefault_Click(object sender, RoutedEventArgs e)
        {            
            cbWindowFrameStyle.SelectedIndex = MyGlobals.defaultWindowFrameStyle;
            cbColorTheme.SelectedIndex = MyGlobals.DefaultColorTheme;
        }


        private void TabOptionsLoad()
        {
            // Index 0 means normal order and 1 means reversed.
            if (!allSettings.eventLoggerSettings.ReverseSorting)
                cbSortDirection.SelectedIndex = 0;
            else
                cbSortDirection.SelectedIndex = 1;
        }

        private void btnTabOptionsApply_Click(object sender, RoutedEventArgs e)
        {
            // Any selection other than index 1, including none, stores normal order.
            allSettings.eventLoggerSettings.ReverseSorting = (cbSortDirection.SelectedIndex == 1);
        }

        private void btnTabOptionsDefault_Click(object sender, RoutedEventArgs e)
        {            
            cbSortDirection.SelectedIndex = 0;
        }

        /// <summary>
        /// OK writes the Title, Window and Options tabs before closing.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {   TabTitleApply();
            TabWindowApply();            
            btnTabOptionsApply_Click(sender, e);
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written here, but tabs applied earlier remain in the shared settings.
            Close();
        }
    }
}
