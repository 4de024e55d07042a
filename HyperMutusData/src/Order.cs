/*
 * Wraps two XML element kinds found in game logs: an order element tied to a question by
 * question_id that holds log and memo children, and a memo with a code, a value and an optional
 * player. Order listens to its element's Changed event so that adding or removing log children
 * raises notifications for Logs and MainLog. The main log is the first log coded ○ or ×, and
 * MainLogCode either edits that log or appends a new one. Each class builds new elements through
 * CreateElement and wraps existing ones through CreateFrom, which returns null for other element
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HyperMutus.Data
{
    public class Order : PrimitiveItem
    {
        public const string ELEMENT_NAME = "order";
        private const string QUESTION_ID_ATTRIBUTE = "question_id";

        protected Order(XElement orderElement)
            : base(orderElement)
        {
            orderElement.Changed += new EventHandler<XObjectChangeEventArgs>(Element_Changed);
        }

        private void Element_Changed(object sender, XObjectChangeEventArgs e)
        {
            // For a log added or removed the sender is that log element; attribute edits inside a
            // log have the attribute as sender and are ignored here.
            if (sender is XElement)
            {
                var elem = (XElement)sender;
                switch (elem.Name.LocalName)
                {
                    case "log":
                        this.NotifyPropertyChanged("Logs");
                        this.NotifyPropertyChanged("MainLog");
                        break;
                }
            }
        }

        public int QuestionID
        {
            get
            {
                return ((int?)_element.Attribute(QUESTION_ID_ATTRIBUTE)).Value;
            }
        }

        public IEnumerable<Log> Logs
        {
            get
            {
                return _element.Elements("log").Select(l => Log.CreateFrom(l));
            }
        }


        public IEnumerable<Memo> Memos
        {
            get
            {
                return _element.Elements("memo").Select(m => Memo.CreateFrom(m));
            }
        }

        public Log MainLog
        {
            get
            {
                // Null when no log is coded ○ or ×; a log coded － is never chosen.
                return Logs.Where(l => l.Code == "○" || l.Code == "×").
                    FirstOrDefault();
            }
        }

        public string MainLogCode
        {
            get
            {
                if (MainLog == null)
                    return string.Empty;
                else
                    return MainLog.Code;
            }
            set
            {
                if(MainLogCode != value)
                {
                    // The score is used only when a new log is appended; an existing main log only
                    // has its Code replaced. Setting － on an existing main log makes MainLog move
                    // to the next ○ or × log, or to null.
                    int score;
                    switch (value)
                    {
                        case "×":
                            score = -1;break;
                        case "○":
                            score = 1;break;
                        case "－":
                            score = 0;break;
                        default:
                            // Any other value, null included, throws before anything is written.
                            throw new ArgumentException("'○'，'×', '－'のいずれかしか受け付けないんだ．", "value");
                    }
                    if (MainLog == null)
                    {
                        this.AddLog(value, score); 
                    }
                    else
                    {
                        this.MainLog.Code = value;
                    }

                    // Raised here directly; an appended log also reaches Element_Changed, which
                    // raises Logs and MainLog.
                    this.NotifyPropertyChanged("MainLogCode");
                }
            }
        }

        public static bool CheckQuestionID(XElement element, int id)
        {
            // Throws InvalidOperationException when the element has no question_id attribute.
            return ((int?)element.Attribute(QUESTION_ID_ATTRIBUTE)).Value
                == id;
        }

        
        public void AddLog(string code, decimal value)
        {
            this.AddLog(null, code, value);
        }

        public void AddLog(int? playerID, string code, decimal value)
        {
            _element.Add(Log.CreateElement(playerID, code, value));
        }

        public void AddMemo(string code, string value, int? playerID = null)
        {
            _element.Add(Memo.CreateElement(code, value, playerID));
        }



        /// <summary>
        /// Builds a bare order element with only its id and question id; logs and memos are added
        /// to it later.
        /// </summary>
        public static XElement CreateElement(int id, int questionID)
        {
            return new XElement(ELEMENT_NAME,
                new XAttribute(ID_ATTRIBUTE, id),
                new XAttribute(QUESTION_ID_ATTRIBUTE, questionID));
        }

        public static Order CreateFrom(object orderElement)
        {
            if (orderElement is XElement && ((XElement) orderElement).Name == ELEMENT_NAME)
            {
                return new Order((XElement)orderElement);
            }
            else
            {
                return null;
            }
        }
    }

    public class Memo : PrimitiveItem
    {
        public const string ELEMENT_NAME = "memo";
        private const string PLAYER_ID_ATTRIBUTE = "player_id";
        private const string CODE_ATTRIBUTE = "code";
        private const string VALUE_ATTRIBUTE = "value";

        public int? PlayerID
        {
            get
            {
                return (int?)_element.Attribute(PLAYER_ID_ATTRIBUTE);
            }
            set
            {
                // A null written through SetAttributeValue removes the attribute; both PlayerID
                // and the derived Player are announced.
                if(PlayerID != value)
                {
                    _element.SetAttributeValue(PLAYER_ID_ATTRIBUTE, value);
                    this.NotifyPropertyChanged("PlayerID");
                    this.NotifyPropertyChanged("Player");
                }
            }
        }

        public Player Player
        {
            get
            {
                if (!this.PlayerID.HasValue)
                    return null;
                else
                {
                    // Looks the player up among the players under the document root; null when no
                    // player has that id.
                    return ParentRoot.Element("players").Elements("player")
                        .Where(player_elem => PrimitiveItem.CheckID(player_elem, this.PlayerID.Value))
                            .Select(player_elem => Player.CreateFrom(player_elem)).FirstOrDefault();
                }
            }
            set
            {
                // Only the id is stored, so a null value throws NullReferenceException.
                this.PlayerID = value.ID;
            }
        }

        public string Code
        {
            get
            {
                // Throws NullReferenceException when the attribute is absent; Value below behaves
                // the same way.
                return _element.Attribute(CODE_ATTRIBUTE).Value;
            }
            set
            {
                _element.SetAttributeValue(CODE_ATTRIBUTE, value);
            }
        }

        public string Value
        {
            get
            {
                return _element.Attribute(VALUE_ATTRIBUTE).Value;
            }
            set
            {
                _element.SetAttributeValue(VALUE_ATTRIBUTE, value);
            }
        }

        protected Memo(XElement memoElement)
            :base(memoElement)
        {

        }

        public static XElement CreateElement(string code, string value, int? playerID = null)
        {
            // Fills the element through a temporary wrapper so the property setters apply; a null
            // player id or code leaves that attribute out.
            var memo = Memo.CreateFrom(new XElement(ELEMENT_NAME));
            memo.PlayerID = playerID;
            memo.Code = code;
            memo.Value = value;
            return memo._element;
        }

        public static Memo CreateFrom(object memoElement)
        {
            if (memoElement is XElement && ((XElement)memoElement).Name == ELEMENT_NAME)
            {
                return new Memo((XElement)memoElement);

            }
            else
            {
                return null;
            }
        }
    }
}
