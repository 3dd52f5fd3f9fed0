/*
 * Holds the application's persistent settings in one shared instance, read from and written to an
 * XML file with DataContractSerializer. Load must run before Instance is used. If the file is
 * missing or cannot be read, Load falls back to constructor defaults, and Save writes the instance
 * back while ignoring any error. Grid splitter sizes are stored as text of the form "first;second"
 * and are converted to and from GridLength pairs with GridLengthConverter. Settings that live only
 * for one run are parsed from the command line into Volatile.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace EmberPlusView.Settings
{
    /// <summary>
    /// ReadObject accepts only XML that uses this contract namespace, so changing it stops existing
    /// settings files from loading.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/GlowView")]
    public sealed class ApplicationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// This is a relative path, resolved against the process's current directory when loading
        /// and saving.
        /// </summary>
        private static readonly string s_filePath = "GlowView.settings.xml";

        private static ApplicationSettings s_instance;
        /// <summary>
        /// This is null until Load has run.
        /// </summary>
        public static ApplicationSettings Instance => s_instance;
        public static VolatileApplicationSettings Volatile { get; private set; }

        public static void ReadCommandLine(IEnumerable<string> args)
        {
            Volatile = VolatileApplicationSettings.FromCommandLine(args);
        }

        public static void Load()
        {
            var serializer = new DataContractSerializer(typeof(ApplicationSettings));
            try
            {
                using (var stream = File.OpenRead(s_filePath))
                    s_instance = (ApplicationSettings)serializer.ReadObject(stream);
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or malformed XML, leaves the constructor
                // defaults in place, so Instance is never null after Load.
                s_instance = new ApplicationSettings();
            }
        }

        public static void Save()
        {
            var serializer = new DataContractSerializer(typeof(ApplicationSettings));
            try
            {
                using (var stream = File.Create(s_filePath))
                    serializer.WriteObject(stream, s_instance);
            }
            catch (Exception) { }
        }

        [DataMember(Name = "Endpoints")]
        private readonly List<EndpointSettings> _endpoints = new List<EndpointSettings>();
        public List<EndpointSettings> Endpoints => _endpoints;

        [DataMember]
        public double MainWindowLeft { get; set; }
        [DataMember]
        public double MainWindowTop { get; set; }
        [DataMember]
        public double MainWindowWidth { get; set; }
        [DataMember]
        public double MainWindowHeight { get; set; }
        /// <summary>
        /// Kept as invariant text so the serializer stores a plain string. It is converted on every
        /// get and set of the property below.
        /// </summary>
        [DataMember(Name = "MainWindowColumnWidths")]
        private string _mainWindowColumnWidths;
        public Tuple<GridLength, GridLength> MainWindowColumnWidths {
            get { return ConvertStringToGridLengths(_mainWindowColumnWidths); }
            // The setter reads value.Item1 and value.Item2, so it needs a non-null tuple.
            set { _mainWindowColumnWidths = ConvertGridLengthsToString(value.Item1, value.Item2); }
        }
        [DataMember(Name = "MainWindowRowHeights")]
        private string _mainWindowRowHeights;
        public Tuple<GridLength, GridLength> MainWindowRowHeights {
            get { return ConvertStringToGridLengths(_mainWindowRowHeights); }
            set { _mainWindowRowHeights = ConvertGridLengthsToString(value.Item1, value.Item2); }
        }

        [DataMember]
        public int MainWindowState { get; set; }

        [DataMember]
        public bool IsKeepAliveEnabled { get; set; }

        private bool _isDescriptionShownInTree;
        [DataMember]
        public bool IsDescriptionShownInTree {
            get { return _isDescriptionShownInTree; }
            set {
                // Only this property raises PropertyChanged, and only when the value actually
                // differs. Bindings to the other properties are not notified of changes.
                if (value != _isDescriptionShownInTree)
                {
                    _isDescriptionShownInTree = value;
                    OnPropertyChanged("IsDescriptionShownInTree");
                }
            }
        }

        [DataMember]
        public bool IsTreeClearedOnDisconnect { get; set; }

        [DataMember]
        public string SortOrder { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so instances come only from Load, either through deserialization or through the
        /// fallback path.
        /// </summary>
        private ApplicationSettings()
        {
            MainWindowLeft = 100;
            MainWindowTop = 100;
            MainWindowWidth = 700;
            MainWindowHeight = 500;
            _mainWindowColumnWidths = "*;*";
            _mainWindowRowHeights = "4*;*";
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // DataContractSerializer does not run constructors or field initializers, so members
            // missing from the file arrive as 0 or null. These checks restore the constructor
            // defaults. A stored 0, for example a window at the screen's left edge, is also reset,
            // here to 100.
            if (MainWindowLeft == 0)
                MainWindowLeft = 100;
            if (MainWindowTop == 0)
                MainWindowTop = 100;
            if (MainWindowWidth == 0)
                MainWindowWidth = 700;
            if (MainWindowHeight == 0)
                MainWindowHeight = 500;
            if (_mainWindowColumnWidths == null)
                _mainWindowColumnWidths = "*;*";
            if (_mainWindowRowHeights == null)
                _mainWindowRowHeights = "4*;*";
        }

        private static Tuple<GridLength, GridLength> ConvertStringToGridLengths(string str)
        {
            var converter = new GridLengthConverter();
            // The text must contain a ';' or split[1] throws, and any parts after the second are
            // ignored. For example, "4*;*" gives star lengths of 4 and 1.
            var split = str.Split(';');
            var length1 = (GridLength)converter.ConvertFromInvariantString(split[0]);
            var length2 = (GridLength)converter.ConvertFromInvariantString(split[1]);
            return Tuple.Create(length1, length2);
        }

        private static string ConvertGridLengthsToString(GridLength first, GridLength second)
        {
            var converter = new GridLengthConverter();
            // Invariant conversion keeps the stored text the same whatever the user's locale,
            // matching ConvertFromInvariantString in the reverse direction.
            var str1 = converter.ConvertToInvariantString(first);
            var str2 = converter.ConvertToInvariantString(second);
            return str1 + ";" + str2;
        }
    }
}
