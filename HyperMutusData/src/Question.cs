/*
 * Wraps a question element whose element name serves as the question type, and exposes its number,
 * category and answer text. A question's logs come from the first order under the root's logs
 * element whose question_id equals this question's id. Subclasses such as IntroQuestion override
 * SongsID, where the base returns an empty sequence. Equality and hashing rest on the id, and
 * equality also requires the same wrapper type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HyperMutus.Data
{
    public class Question : PrimitiveItem, IEquatable<Question>
    {
        public const string ELEMENT_NAME = "question";
        public const string NO_ATTRIBUTE = "no";
        public const string NO_PROPERTY = "No";
        public const string CATEGORY_ATTRIBUTE = "category";
        public const string CATEGORY_PROPERTY = "Category";

        public Question(XElement questionElement)
            : base(questionElement)
        {

        }

        public static Question CreateFrom(XElement questionElement)
        {
            // Unlike the subclass factories, wraps any element without checking its name.
            return new Question(questionElement);
        }

        public void ChangeElementName(string localName)
        {
            // Renaming changes QuestionType and ToString, but not the wrapper's class or Equals.
            this._element.Name = localName;
        }

        public int? No
        {
            get
            {
                return (int?)_element.Attribute(NO_ATTRIBUTE);
            }
            set
            {
                if(No != value)
                {
                    _element.SetAttributeValue(NO_ATTRIBUTE, value);
                    NotifyPropertyChanged(NO_PROPERTY);
                }
            }
        }

        public string Category
        {
            get
            {
                return (string)_element.Attribute(CATEGORY_ATTRIBUTE);
            }
            set
            {
                // An empty string is stored as null, which makes SetAttributeValue remove the
                // category attribute.
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }
                if (Category != value)
                {
                    // A changed category clears No first, which raises its own notification when
                    // No had a value.
                    No = null;
                    _element.SetAttributeValue(CATEGORY_ATTRIBUTE, value);
                    
                    NotifyPropertyChanged(CATEGORY_PROPERTY);
                }
            }
        }

        public string QuestionType
        {
            get { return _element.Name.LocalName;}
        }


        public string Answer
        {
            get
            {
                // Throws NullReferenceException when the element has no answer child.
                return _element.Element("answer").Value;
            }
            set
            {
                if (Answer != value)
                {
                    _element.Element("answer").Value = value;
                    NotifyPropertyChanged("Answer");
                }
            }
        }

        public Log MainLog
        {
            // First throws InvalidOperationException when no log is a judgement.
            get { return this.Logs.First(log => log.IsJudgement); }
            set
            {
                var mainLog = MainLog;
            }
        }


        public IEnumerable<Log> Logs
        {
            get {
                // With no matching order an empty list is returned; FirstOrder is looked up twice.
                if (FirstOrder != null)
                    return FirstOrder.Logs;
                else
                    return new List<Log>();
            }
        }

        public Order FirstOrder
        {
            get
            {
                // When several orders share the question id, document order decides which comes
                // first.
                return ParentRoot.Element("logs").Elements("order").Where(order_elem =>
                    Order.CheckQuestionID(order_elem, this.ID)).Select(order_elem =>
                        Order.CreateFrom(order_elem)).FirstOrDefault();
            }
        }

        private static IEnumerable<int> USE_NO_SONGS = new int[] { };

        public virtual IEnumerable<int> SongsID
        {
            get { return USE_NO_SONGS; }
        }

        #region IEquatable<Question> メンバー

        public bool Equals(Question other)
        {
            // Same id is not enough: an IntroQuestion and a Question with one id are unequal.
            return this.ID == other.ID && this.GetType() == other.GetType();
        }

        #endregion

        public override int GetHashCode()
        {
            // Uses only the id, so equal questions always share a hash.
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[{0}]", _element.Name.LocalName);
        }

        /// <summary>
        /// Static readers for elements not yet wrapped; a missing attribute gives null.
        /// </summary>
        public static string GetCategory(XElement questionElement)
        {
            return (string)questionElement.Attribute(CATEGORY_ATTRIBUTE);
        }

        public static int? GetNo(XElement questionElement)
        {
            return (int?)questionElement.Attribute(NO_ATTRIBUTE);
        }
    }

    


    public class QuestionNotAcceptableException : Exception
    {
        public QuestionNotAcceptableException()
            : base()
        {

            
        }

        public QuestionNotAcceptableException(string message)
            :base(message)
        {

        }

        public QuestionNotAcceptableException(string message, Exception inner)
            :base(message, inner)
        {
        }

        protected QuestionNotAcceptableException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
