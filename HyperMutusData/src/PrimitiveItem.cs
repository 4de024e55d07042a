/*
 * Base for objects that each wrap one XML element and read their data from its attributes, with an
 * integer id attribute common to all of them. Lookups that reach across the document go through
 * ParentRoot, so they need the element to belong to an XDocument. Change notifications go through
 * a delegate field that starts as a no-op, so raising one needs no null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace HyperMutus.Data
{
    public abstract class PrimitiveItem : INotifyPropertyChanged
    {
        /// <summary>
        /// data要素における属性名（idを表す属性の名前）を表します．
        /// </summary>
        public const string ID_ATTRIBUTE = "id";

        protected XElement _element;

        public int ID
        {
            get
            {
                // Throws InvalidOperationException when the id attribute is missing; CheckID and
                // GetID do the same.
                return ((int?)_element.Attribute(ID_ATTRIBUTE)).Value;
            }
        }

        public static bool CheckID(XElement element, int id)
        {
            return ((int?)element.Attribute(ID_ATTRIBUTE)).Value
                == id;
        }

        public void Delete()
        {
            _element.Remove();
        }

        protected PrimitiveItem(XElement element)
        {
            _element = element;
        }

        protected XDocument ParentDocument
        {
            get
            {
                // Null for an element outside any document, in which case ParentRoot throws
                // NullReferenceException.
                return _element.Document;
            }
        }

        protected XElement ParentRoot
        {
            get
            {
                return this.ParentDocument.Root;
            }
        }

        #region INotifyPropertyChanged メンバー

        /// <summary>
        /// Holds a no-op so the field is never null; no caller can remove it because none holds a
        /// reference to it.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged
            = (e, l) => { };

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler expected;
                // Retries until CompareExchange confirms the field still held the delegate the new
                // one was built from, so concurrent subscriptions are not lost.
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated =
                        (PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, updated, expected);
                } while (current != expected);
            }
            remove
            {
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler updated
                        = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _propertyChanged,
                        updated, expected);
                } while (current != expected);
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public static int GetID(XElement element)
        {
            return ((int?)element.Attribute(ID_ATTRIBUTE)).Value;
        }
    }
}
