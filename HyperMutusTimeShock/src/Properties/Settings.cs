/*
 * Typed user settings kept by ApplicationSettingsBase: each property reads and writes its entry by
 * name through the base indexer, which yields the value from its DefaultSettingValue attribute
 * until another value is assigned. The indexer returns object, so every getter casts back to the
 * property's type, and a stored value of another type would throw InvalidCastException. Changes
 * stay in memory until Save writes them for the current user.
 */
namespace HyperMutus.TimeShock.Properties {
    /// <summary>
    ///   プログラムのユーザー設定です。
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so its members can be used from several threads, and
        /// Default hands this one wrapper to every caller, so all parts of the program see the same
        /// values.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The attribute text is converted to the property's type when no saved value exists, so
        /// "False" becomes false; UserScopedSetting makes the value per user and writable by Save.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DevelopMode {
            get {
                return ((bool)(this["DevelopMode"]));
            }
            set {
                this["DevelopMode"] = value;
            }
        }
        
        /// <summary>
        /// WriterSettingsIndent, WriterSettingsIndentChars and WriterSettingsNewLineHandling have
        /// the names and types of the Indent, IndentChars and NewLineHandling options of
        /// System.Xml's XmlWriterSettings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WriterSettingsIndent {
            get {
                return ((bool)(this["WriterSettingsIndent"]));
            }
            set {
                this["WriterSettingsIndent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CQ==")]
        public string WriterSettingsIndentChars {
            get {
                return ((string)(this["WriterSettingsIndentChars"]));
            }
            set {
                this["WriterSettingsIndentChars"] = value;
            }
        }
        
        /// <summary>
        /// "Replace" is parsed as the NewLineHandling member of that name; the enum also has
        /// Entitize and None.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Replace")]
        public global::System.Xml.NewLineHandling WriterSettingsNewLineHandling {
            get {
                return ((global::System.Xml.NewLineHandling)(this["WriterSettingsNewLineHandling"]));
            }
            set {
                this["WriterSettingsNewLineHandling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowMaximized {
            get {
                return ((bool)(this["WindowMaximized"]));
            }
            set {
                this["WindowMaximized"] = value;
            }
        }
        
        /// <summary>
        /// "Empty" parses to Rect.Empty, whose IsEmpty is true, so it can be told apart from any
        /// rectangle with a real size.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Empty")]
        public global::System.Windows.Rect WindowRect {
            get {
                return ((global::System.Windows.Rect)(this["WindowRect"]));
            }
            set {
                this["WindowRect"] = value;
            }
        }
        
        /// <summary>
        /// With no default attribute this reads as null until a collection is assigned, so callers
        /// must handle null before adding to it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection FileHistory {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["FileHistory"]));
            }
            set {
                this["FileHistory"] = value;
            }
        }
        
        /// <summary>
        /// FileHistoryCount and FileHistoryDisplayCount are bytes, so they range from 0 to 255 and
        /// an int must be cast to assign them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public byte FileHistoryCount {
            get {
                return ((byte)(this["FileHistoryCount"]));
            }
            set {
                this["FileHistoryCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public byte FileHistoryDisplayCount {
            get {
                return ((byte)(this["FileHistoryDisplayCount"]));
            }
            set {
                this["FileHistoryDisplayCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double FontSize {
            get {
                return ((double)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UnderstoodSaveAs {
            get {
                return ((bool)(this["UnderstoodSaveAs"]));
            }
            set {
                this["UnderstoodSaveAs"] = value;
            }
        }
        
        /// <summary>
        /// 0.5 is also the value MediaPlayer.Volume starts with, on that property's scale of 0 to
        /// 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double Volume {
            get {
                return ((double)(this["Volume"]));
            }
            set {
                this["Volume"] = value;
            }
        }
        
        /// <summary>
        /// An int, unlike the byte history counts, so it is not limited to 255.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MaxIntroPlayers {
            get {
                return ((int)(this["MaxIntroPlayers"]));
            }
            set {
                this["MaxIntroPlayers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlayingDialogMaximized {
            get {
                return ((bool)(this["PlayingDialogMaximized"]));
            }
            set {
                this["PlayingDialogMaximized"] = value;
            }
        }
        
        /// <summary>
        /// The text is X, Y, Width, Height: a rectangle whose top-left corner is at (100, 100), 640
        /// wide and 480 high.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100,100,640,480")]
        public global::System.Windows.Rect PlayingDialogRect {
            get {
                return ((global::System.Windows.Rect)(this["PlayingDialogRect"]));
            }
            set {
                this["PlayingDialogRect"] = value;
            }
        }
        
        /// <summary>
        /// An int, the same type as ResumeDialog.Seed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastSeed {
            get {
                return ((int)(this["LastSeed"]));
            }
            set {
                this["LastSeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double DefaultInterval {
            get {
                return ((double)(this["DefaultInterval"]));
            }
            set {
                this["DefaultInterval"] = value;
            }
        }
        
        /// <summary>
        /// DefaultDuration is a decimal while DefaultInterval is a double, so code that combines
        /// them must convert one of them; a decimal keeps a value such as 0.1 without binary
        /// rounding.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.5")]
        public decimal DefaultDuration {
            get {
                return ((decimal)(this["DefaultDuration"]));
            }
            set {
                this["DefaultDuration"] = value;
            }
        }
    }
}
