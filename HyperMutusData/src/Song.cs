/*
 * Song wraps a "song" XML element that holds title, artist and file name as child elements and a
 * sabi position as an attribute. A Changed handler on the element turns XML edits into property
 * notifications, so bindings follow the XML as well as the setters. Initialize sets the file name
 * and, for MP3-type extensions, fills title, artist and sabi position from the file's tag through
 * AldenteMP3TagAccessor. SaveInformation writes those values back, retrying on IOException.
 * Helpers move a file path to a new root, copy the file, reach the file_name element on raw XML,
 * and render a song as display text.
 */
using SPP.Aldente;
using System;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;

namespace HyperMutus.Data {
    public class Song : PrimitiveItem, ISong {
        public const string ELEMENT_NAME = "song";
        /// <summary>
        /// Compared with the lower-cased Path.GetExtension, so ".MP3" matches too.
        /// </summary>
        private static string[] mp3Extensions = new[] { ".mp3", ".rmp" };

        /// <summary>
        /// Static and shared by every Song, so changing it alters ToString() for all of them.
        /// </summary>
        public static string DisplaySeparator = "/";

        public decimal SabiPos {
            get {
                var sabiPosAttribute = _element.Attribute(SABIPOS_ATTRIBUTE);
                if (sabiPosAttribute != null) {
                    return (Decimal)sabiPosAttribute;
                }
                else {
                    return 0.0M;
                }
            }
            // Writes without an equality check or a direct notification; the attribute branch of
            // element_Changed raises SabiPos instead.
            set {
                _element.SetAttributeValue(SABIPOS_ATTRIBUTE, value);
            }
        }

        protected const string TITLE_PROPERTY = "Title";
        protected const string ARTIST_PROPERTY = "Artist";
        protected const string FILE_NAME_PROPERTY = "FileName";
        protected const string SABIPOS_PROPERTY = "SabiPos";

        public const string TITLE_ELEMENT = "title";
        public const string ARTIST_ELEMENT = "artist";
        public const string FILENAME_ELEMENT = "file_name";
        public const string SABIPOS_ATTRIBUTE = "sabi_pos";

        public string Title {
            get {
                var titleElm = _element.Element(TITLE_ELEMENT);
                // A missing element reads as an empty string, never null, which lets Match and the
                // converter test text without null checks.
                return titleElm != null ? titleElm.Value : string.Empty;
            }
            set {
                if (this.Title != value) {
                    // When this adds a new title element, element_Changed also reports Title, so
                    // listeners can get the notification twice.
                    _element.SetElementValue(TITLE_ELEMENT, value);
                    NotifyPropertyChanged(TITLE_PROPERTY);
                }
            }
        }
        public string Artist {
            get {
                var artistElm = _element.Element(ARTIST_ELEMENT);
                return artistElm != null ? artistElm.Value : string.Empty;
            }
            set {
                if (this.Artist != value) {
                    _element.SetElementValue(ARTIST_ELEMENT, value);
                    NotifyPropertyChanged(ARTIST_PROPERTY);
                }
            }
        }
        public string FileName {
            get {
                var fileNameElm = _element.Element(FILENAME_ELEMENT);
                return fileNameElm != null ? fileNameElm.Value : string.Empty;
            }
            set {
                if (this.FileName != value) {
                    _element.SetElementValue(FILENAME_ELEMENT, value);
                    NotifyPropertyChanged(FILE_NAME_PROPERTY);
                }
            }
        }

        internal XElement MyElement {
            get { return _element; }
        }

        /// <summary>
        /// Creates a detached, empty "song" element that has no children and no attributes yet.
        /// </summary>
        public Song() : this(new XElement(ELEMENT_NAME)) {}

        protected Song(XElement songElement)
            : base(songElement) {
                // LINQ to XML raises Changed on an object and on its ancestors, so edits to child
                // elements and attributes also reach this handler.
                _element.Changed += new EventHandler<XObjectChangeEventArgs>(element_Changed);
        }

        private void element_Changed(object sender, XObjectChangeEventArgs e) {
            // For elements and text nodes only additions are mapped; value changes and removals of
            // child content raise nothing here.
            if (e.ObjectChange == XObjectChange.Add) {
                XElement parentElm = null;
                if (sender is XElement) {
                    parentElm = (XElement)sender;
                }
                else if (sender is XText) {
                    // When a text node is added, its parent element decides the property: text
                    // added inside title raises Title.
                    parentElm = (sender as XText).Parent;
                }

                if (parentElm != null) {
                    switch (parentElm.Name.LocalName) {
                        case TITLE_ELEMENT:
                            NotifyPropertyChanged(TITLE_PROPERTY);
                            break;
                        case ARTIST_ELEMENT:
                            NotifyPropertyChanged(ARTIST_PROPERTY);
                            break;
                        case FILENAME_ELEMENT:
                            NotifyPropertyChanged(FILE_NAME_PROPERTY);
                            break;
                    }
                }

            }

            // Not limited to additions, so adding, removing or changing sabi_pos all raise
            // SabiPos.
            if (sender is XAttribute) {
                var changedAttribute = (XAttribute)sender;
                switch (changedAttribute.Name.LocalName) {
                    case SABIPOS_ATTRIBUTE:
                        NotifyPropertyChanged(SABIPOS_PROPERTY);
                        break;
                }
            }
        }

        public static XElement CreateElement() {
            return new XElement(ELEMENT_NAME);
        }

        public static Song CreateFrom(System.Xml.Linq.XElement songElement) {
            // Compares only the local name, so a "song" element in a namespace is accepted.
            if (songElement.Name.LocalName == Song.ELEMENT_NAME) {
                return new Song(songElement);
            }
            else {
                throw new ArgumentException(string.Format("Song.CreateFromメソッドに，要素名がSongではない要素({0})が渡されました！"
                                                          , songElement.Name.LocalName)
                                           , "songElement");
            }
        }

        public void Initialize(string fileName) {
            FileName = fileName;
            // The extension is lower-cased before matching: "a.MP3" gives ".mp3" and loads the
            // tag, while "a.wav" or a name with no extension only sets FileName.
            if (mp3Extensions.Contains(Path.GetExtension(fileName).ToLower())) LoadInformation();
        }

        public void LoadInformation() {
            IID3Tag tag = AldenteMP3TagAccessor.ReadFile(FileName);
            // A null tag resets title and artist to empty strings and the sabi position to 0.
            this.Title = tag == null ? string.Empty : tag.Title;
            this.Artist = tag == null ? string.Empty : tag.Artist;
            this.SabiPos = tag == null ? 0.0M : tag.SabiPos;
        }

        public override string ToString() {
            return ToString(DisplaySeparator);
        }

        public string ToString(string separator) {
            // The title comes before the artist: title "T", artist "A" and the default separator
            // give "T/A".
            return string.Format("{0}{2}{1}", this.Title, this.Artist, separator);
        }

        public bool Match(string filter) {
            // string.Contains is case-sensitive, an empty filter matches every song, and a null
            // filter throws ArgumentNullException.
            return this.Title.Contains(filter) || this.Artist.Contains(filter);
        }

        
        public void ChangeRoot(string oldSongsRoot, string newSongsRoot) {
            // Only files inside the old root move, so "C:\ab\x.mp3" stays with old root "C:\a".
            // Example: old "C:\a", new "D:\b", file "C:\a\x.mp3" gives "D:\b\x.mp3".
            if (FileName.StartsWith(oldSongsRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal)) {
                // Substring cuts at the untrimmed root length, and TrimStart drops any separator
                // left over. With old root "C:\a\" the path "C:\a\x.mp3" leaves "x.mp3"; with
                // "C:\a" it leaves "\x.mp3", which is trimmed to "x.mp3".
                FileName = Path.Combine(newSongsRoot, FileName.Substring(oldSongsRoot.Length).TrimStart(Path.DirectorySeparatorChar));
            }
        }


        public IID3Tag SongTag {
            get {
                // A new tag is built on every read from the current properties, so changing the
                // returned tag does not change the song.
                return new ID3v23Tag()
                           {
                               Title = this.Title, Artist = this.Artist, SabiPos = this.SabiPos, 
                           };
            }
        }

        public int SaveInformation() {
            int retryCount = 0;
            // Retries at once with no delay. Each IOException raises retryCount, so the 101st
            // failed attempt rethrows; other exceptions propagate on the first failure.
            while(true) {
                try {
                    AldenteMP3TagAccessor.UpdateInfo(FileName, SongTag);
                    break;
                }
                catch(IOException ex) {
                    if(++retryCount > 100) {
                        throw ex;
                    }
                }
            }
            // Returns the number of failed attempts before success, which is 0 when the first
            // write works.
            return retryCount;
        }

        [Obsolete("Helperメソッドの使用を検討して下さい。")]
        public string CopyFileTo(string destination) {
            return CopyFileTo(destination, true);
        }

        [Obsolete("Helperメソッドの使用を検討して下さい。")]
        public string CopyFileTo(string destination, bool overwrite) {
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(destination)) {
                Directory.CreateDirectory(destination);
            }

            // The copy keeps the source file name, and its full path is returned.
            var copyTo = Path.Combine(destination, Path.GetFileName(FileName));
            File.Copy(FileName, copyTo, overwrite);
            return copyTo;
        }

        public static string GetFileNameElementValue(XElement songElement) {
            // Unlike the FileName property, this throws NullReferenceException when the element
            // has no file_name child.
            return songElement.Element(FILENAME_ELEMENT).Value;
        }

        public static XElement SetFileNameElement(XElement songElement, string fileName) {
            if (songElement.Name.LocalName == ELEMENT_NAME) {
                // Requires an existing file_name child. It replaces that element's content.
                songElement.Element(FILENAME_ELEMENT).Value = fileName;
                return songElement;
            }
            else {
                throw new ArgumentException("'song'要素ではありません！", "songElement");
            }
        }
    }

    public class SongStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var song = value as Song;
            if (song != null) {
                // A string parameter is used as the format, with {0} the title and {1} the artist;
                // otherwise "{0} / {1}" is used.
                var format = parameter is string ? (string)parameter : "{0} / {1}";
                return string.Format(format
                                     , (song.Title == string.Empty ? "(曲名未設定)" : song.Title)
                                     , (song.Artist == string.Empty ? "(アーティスト名未設定)" : song.Artist));
            }
            // Anything that is not a Song, null included, renders as an empty string.
            return string.Empty;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
