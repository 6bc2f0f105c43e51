// Stands in for the outside dct library: the export options and formats, the save-file dialog,
// number conversion and the picture export.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using dmslib;

namespace dct
{
    /// <summary>
    /// How exported data is written: the separator between values, the decimal separator, the time
    /// format and the number of decimals.
    /// </summary>
    public struct DataExportOptionsType
    {
        /// <summary>
        /// Default: ';', '.' and the SQL time format. Excel: tab, and the decimal separator and time
        /// format of this machine's culture, as Excel reads them.
        /// </summary>
        public enum SettingsType { Default, Excel }

        public string DataSeparator;
        public string DecimalSeparator;
        public string DateTimeFormat;
        public int DigitsPrograms;

        public DataExportOptionsType(MainData mainData, SettingsType settingsType)
        {
            DigitsPrograms = 3;
            if (settingsType == SettingsType.Excel)
            {
                var culture = CultureInfo.CurrentCulture;
                DataSeparator = "\t";
                DecimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
                DateTimeFormat = culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern;
            }
            else
            {
                DataSeparator = ";";
                DecimalSeparator = ".";
                DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            }
        }
    }

    public class ExportData
    {
        readonly DataExportOptionsType options;
        readonly DataExportOptionsType defaultOptions;

        public ExportData(MainData mainData) : this(mainData, DataExportOptionsType.SettingsType.Default)
        {
        }

        public ExportData(MainData mainData, DataExportOptionsType.SettingsType settingsType) : this(mainData, new DataExportOptionsType(mainData, settingsType))
        {
        }

        public ExportData(MainData mainData, DataExportOptionsType options)
        {
            this.options = options;
            defaultOptions = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Default);
        }

        /// <summary>
        /// The header line: the names, each followed by the separator.
        /// </summary>
        public string GetChannelNamesString(List<string> names)
        {
            string result = "";
            foreach (var name in names) result += name + DataSeparator();
            return result;
        }

        public string DataSeparator()
        {
            return options.DataSeparator;
        }

        public string DecimalSeparator()
        {
            return options.DecimalSeparator;
        }

        public string DateTimeFormatDefault()
        {
            return defaultOptions.DateTimeFormat;
        }

        public string ConvertDateTimeFormat(DateTime dateTime)
        {
            return dateTime.ToString(options.DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public string ConvertDateTimeFormatDefault(DateTime dateTime)
        {
            return dateTime.ToString(defaultOptions.DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The save-file dialog of the export: the chosen file type sets the options, Excel for .txt and
    /// Default for .csv.
    /// </summary>
    public class DMSSafeFileDialog
    {
        readonly LngDictionary dictionary;
        readonly MainData mainData;

        public DMSSafeFileDialog(LngDictionary dictionary, MainData mainData)
        {
            this.dictionary = dictionary;
            this.mainData = mainData;
        }

        public bool ShowWindow(string fileName, ref string filepath, ref DataExportOptionsType exportOptions)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = fileName,
                Filter = dictionary.Translate("Excel") + " (*.txt)|*.txt|CSV (*.csv)|*.csv"
            };
            if (dialog.ShowDialog() != true) return false;
            filepath = dialog.FileName;
            exportOptions = new DataExportOptionsType(mainData, dialog.FilterIndex == 1 ? DataExportOptionsType.SettingsType.Excel : DataExportOptionsType.SettingsType.Default);
            return true;
        }
    }

    public static class ConvertDouble
    {
        public static double ToDouble(float value, int digits)
        {
            return Math.Round((double)value, digits);
        }

        /// <summary>
        /// Reads a number written with either '.' or ',' as the decimal separator; false, leaving value
        /// as it is, when the text is no number.
        /// </summary>
        public static bool TryConvertToDouble(string text, ref double value)
        {
            if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double result)) return false;
            value = result;
            return true;
        }
    }

    public static class ExportDialog
    {
        /// <summary>
        /// Writes the picture to path as PNG.
        /// </summary>
        public static void ExportBitmapToFile(BitmapSource bitmap, string path)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path)) encoder.Save(stream);
        }
    }
}
