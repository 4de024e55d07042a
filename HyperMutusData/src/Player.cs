/*
 * Player reads and writes its properties straight in a "player" XML element held by its base
 * class. The element holds a key, name, score, mark counts, rest count and active flag, and each
 * property falls back to a default when its node is absent. Each setter raises a change
 * notification only when the value really differs. Static factories build new player elements or
 * wrap existing ones. Two WPF value converters go with it: one turns a Player or a player element
 * into its Active flag, the other turns a "True"/"False" string into a colour name.
 * IEditableObject editing can undo only a rename.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Data;
using System.ComponentModel;

namespace HyperMutus.Data {
    /// <summary>
    /// Accepts either a wrapped Player or a raw XElement, so bindings can point at the XML
    /// directly.
    /// </summary>
    public class PlayerActiveConverter : IValueConverter {
        public object Convert(object value,
            Type type,
            object parameter,
            System.Globalization.CultureInfo cultureInfo) {
            if (value is Player) {
                return ((Player)value).Active;
            }
            else {
                // CreateFrom gives null for anything that is not an XElement named "player", and
                // null too for a null value, so such input falls through to false.
                var player = Player.CreateFrom(value);
                if (player != null) {
                    return player.Active;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type type, object parameter,
            System.Globalization.CultureInfo cultureInfo) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Only _cachedName is held outside the element, so two Player objects over the same element
    /// always see the same data.
    /// </summary>
    public class Player : PrimitiveItem, IEditableObject {
        public const string ELEMENT_NAME = "player";
        private const string KEY_ATTRIBUTE = "key";
        private const string NAME_ELEMENT = "name";
        private const string SCORE_ELEMENT = "score";
        private const string MARU_ATTRIBUTE = "maru";
        private const string BATSU_ATTRIBUTE = "batsu";
        private const string ACTIVE_ATTRIBUTE = "active";
        private const string REST_ATTRIBUTE = "rest";

        /// <summary>
        /// These strings are passed to NotifyPropertyChanged and must match the public property
        /// names, or bound controls will not refresh.
        /// </summary>
        protected const string KEY_PROPERTY = "Key";
        protected const string NAME_PROPERTY = "Name";
        protected const string SCORE_PROPERTY = "Score";
        protected const string MARU_PROPERTY = "Maru";
        protected const string BATSU_PROPERTY = "Batsu";
        protected const string ACTIVE_PROPERTY = "Active";
        protected const string REST_PROPERTY = "Rest";
        
        /// <summary>
        /// Protected, so outside code gets instances only through CreateFrom and gets new XML
        /// through CreateElement.
        /// </summary>
        protected Player(XElement playerElement)
            : base(playerElement) {
        }

        public static XElement CreateElement(string name) {
            return Player.CreateElement(name, 0M, 0, 0, true);
        }

        public static XElement CreateElement(string name, decimal score, int maru, int batsu, bool active) {
            // A throwaway Player runs the setters and only its element is returned. Setters skip
            // values equal to the defaults, so CreateElement("A") yields just a name child: score
            // 0, maru 0, batsu 0 and active true write nothing.
            return new Player(new XElement(ELEMENT_NAME)) {
                Name = name,
                Score = score,
                Maru = maru,
                Batsu = batsu,
                Active = active,
            }._element;
        }

        public static Player CreateFrom(object playerElement) {
            if (playerElement is XElement) {
                // The string converts to an XName with no namespace, so a "player" element in a
                // namespace is not recognised.
                if (((XElement)playerElement).Name == ELEMENT_NAME) {
                    return new Player((XElement)playerElement);
                }
            }
            return null;
        }

        public char? Key {
            get {
                var keyAttr = _element.Attribute(KEY_ATTRIBUTE);
                // Only the first character of the attribute value is read back as the key.
                return keyAttr == null ? null : new Char?(keyAttr.Value.First());
            }
            set {
                if (Key != value) {
                    // Assigning null removes the key attribute, and the getter then returns null
                    // again.
                    _element.SetAttributeValue(KEY_ATTRIBUTE, value);
                    NotifyPropertyChanged(KEY_PROPERTY);
                }
            }
        }

        public string Name {
            get {
                // The explicit string cast of a missing element gives null, so Name is null until
                // a name is set.
                return (string)_element.Element(NAME_ELEMENT);
            }
            set {
                if (this.Name != value) {
                    _element.SetElementValue(NAME_ELEMENT, value);
                    NotifyPropertyChanged(NAME_PROPERTY);
                }
            }
        }

        public decimal Score {
            get {
                return (Decimal?)_element.Element(SCORE_ELEMENT) ?? 0M;
            }
            set {
                if (this.Score != value) {
                    _element.SetElementValue(SCORE_ELEMENT, value);
                    NotifyPropertyChanged(SCORE_PROPERTY);
                }
            }
        }

        public int Maru {
            get {
                return (int?)_element.Attribute(MARU_ATTRIBUTE) ?? 0;
            }
            set {
                if (this.Maru != value) {
                    _element.SetAttributeValue(MARU_ATTRIBUTE, value);
                    NotifyPropertyChanged(MARU_PROPERTY);
                }
            }
        }

        public int Batsu {
            get {
                return (int?)_element.Attribute(BATSU_ATTRIBUTE) ?? 0;
            }
            set {
                if (this.Batsu != value) {
                    _element.SetAttributeValue(BATSU_ATTRIBUTE, value);
                    NotifyPropertyChanged(BATSU_PROPERTY);
                }
            }
        }

        public bool Active {
            get {
                // A missing attribute counts as active, so player elements without the flag are
                // treated as taking part.
                return (bool?)_element.Attribute(ACTIVE_ATTRIBUTE) ?? true;
            }
            set {
                if (this.Active != value) {
                    _element.SetAttributeValue(ACTIVE_ATTRIBUTE, value);
                    NotifyPropertyChanged(ACTIVE_PROPERTY);
                }
            }
        }

        public int Rest {
            get {
                return (int?)_element.Attribute(REST_ATTRIBUTE) ?? 0;
            }
            set {
                if (this.Rest != value) {
                    _element.SetAttributeValue(REST_ATTRIBUTE, value);
                    NotifyPropertyChanged(REST_PROPERTY);
                }
            }
        }


        [Obsolete]
        public Player IncreaseMaru() {
            return IncreaseMaru(1);
        }

        [Obsolete]
        public Player IncreaseMaru(int n) {
            this.Maru += n;
            return this;
        }

        [Obsolete]
        public Player IncreaseBatsu() {
            return IncreaseBatsu(1);
        }

        [Obsolete]
        public Player IncreaseBatsu(int n) {
            this.Batsu += n;
            return this;
        }

        /// <summary>
        /// Holds the name between BeginEdit and EndEdit. It is null outside an edit, so cancelling
        /// then sets Name to null and removes the name element.
        /// </summary>
        private string _cachedName = null;
        
        public void BeginEdit() {
            _cachedName = this.Name;
        }

        public void CancelEdit() {
            this.Name = _cachedName;
        }

        public void EndEdit() {
            _cachedName = null;
        }

        /// <summary>
        /// Subclasses are never equal, because the exact type must be Player. ID and Name together
        /// decide equality; the hash is of ID alone, so a renamed player held in a hashed
        /// collection is still found.
        /// </summary>
        public override bool Equals(object obj) {
            return obj != null && obj.GetType() == typeof(Player) && ((Player)obj).ID == this.ID && ((Player)obj).Name == this.Name;
        }

        public override int GetHashCode() {
            // Name is left out: it changes on renaming, and is null when there is no name element.
            return this.ID.GetHashCode();
        }
    }

    /// <summary>
    /// Expects the value as a string parsed by bool.Parse, so casing and surrounding whitespace are
    /// ignored. A bool or any other non-string value fails at the cast, and text that is not a
    /// boolean fails in the parse.
    /// </summary>
    public class BoolColorConverter : IValueConverter {
        public object Convert(object value,
            Type type,
            object parameter,
            System.Globalization.CultureInfo cultureInfo) {
            var active = bool.Parse((string)value);
            // False gives the colour name "Gray" and true gives "White".
            return active == false ? "Gray" : "White";
        }

        public object ConvertBack(object value, Type type, object parameter,
            System.Globalization.CultureInfo cultureInfo) {
            throw new NotImplementedException();
        }
    }
}
