/*
 * Hands out sequential integer ids to XML elements under one parent element and records each
 * element by its id. The constructor hooks the parent's Changed event, which also fires for
 * changes deep in its subtree. With no child name only direct child elements are handled;
 * otherwise any descendant with that local name is. An added element without an id gets the next
 * free one, and one whose id is already a key is renumbered with the old-to-new pair kept. Revive
 * re-adds a recorded element while a flag suppresses that renumbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HyperMutus.Data
{
    /// <summary>
    /// 次のIDを連番で生成するクラスです．
    /// </summary>
    /// <remarks>
    /// 仕様： 親要素において，<b>引数Child名に指定した子要素に割り当てられている</b><c>id</c>属性の値
    /// を取得し，さらにそれをもとに次に生成すべき値として返します．
    /// 一時的に値を変更するため，スレッドセーフではありません．
    /// 初期化は親要素に直接要素を追加するなどして，IDの番号を登録しなおして行ってください．
    /// 子要素が削除された場合もそのままのため， 初期化してIDをつくりなおしてください．
    /// </remarks>
    public class IDManager : Dictionary<int, XElement>
    {
        private readonly XElement parent;
        private readonly XName childName;

        public IDManager(XElement parent, XName childName)
        {
            this.parent = parent;
            this.childName = childName;
            if (childName == null)
            {
                parent.Changed += Parent_Changed;
            }
            else
            {
                parent.Changed += Ancestor_Changed;
            }
        }

        public IDManager(XElement parent) : this(parent, null) { }

        /// <summary>
        /// True only while Revive is adding an element, so both handlers leave its existing id
        /// alone; the finally block resets it even if Add throws.
        /// </summary>
        private bool _reviving = false;

        private void Parent_Changed(object sender, XObjectChangeEventArgs e)
        {
            var se = (XObject)sender;
            switch(e.ObjectChange)
            {
                case XObjectChange.Add:
                    // The Parent check limits handling to direct children. The XAttribute that
                    // SetID adds also raises Add, and the XElement test filters it out, so
                    // assigning an id does not recurse.
                    if (se.Parent == parent && se is XElement)
                    {
                        var idatt = ((XElement)se).Attribute("id");
                        if(idatt == null)
                        {
                            SetID((XElement)se);
                        }
                        else
                        {
                            if (!_reviving)
                            {
                                var current_id = ((int?)idatt).Value;
                                // An incoming id that is already a key in this dictionary is a
                                // duplicate: the element gets a fresh id and the old-to-new pair
                                // is stored in convertion, the latest pair for a repeated id.
                                if (Keys.Any(key => key == current_id))
                                {
                                    convertion[current_id] = SetID((XElement)se);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private void Ancestor_Changed(object sender, XObjectChangeEventArgs e)
        {
            var se = (XObject)sender;
            switch (e.ObjectChange)
            {
                case XObjectChange.Add:
                    if (se is XElement && ((XElement)se).Name.LocalName == childName)
                    {
                        var idatt = ((XElement)se).Attribute("id");
                        if (idatt == null)
                        {
                            SetID((XElement)se);
                        }
                        else
                        {
                            // As in Parent_Changed, a revived element keeps its own id.
                            var current_id = ((int?)idatt).Value;
                            if (!_reviving && Keys.Any(key => key == current_id))
                            {
                                convertion[current_id] = SetID((XElement)se);
                            }
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Lowest candidate for the next id; it only grows until Initialize resets it to 1.
        /// </summary>
        int _nextID = 1;

        /// <summary>
        /// Skips every value already used as an id among the scanned elements, returns the first
        /// free one and moves past it. Example: ids 1, 2 and 4 with _nextID at 1 gives 3 and leaves
        /// 4; the next call skips 4 and gives 5.
        /// </summary>
        private int GetNextID()
        {
            if(childName == null)
            {
                while(parent.Elements().Any(child => (int?)child.Attribute("id") == _nextID))
                {
                    ++_nextID;
                }
            }
            else
            {
                while (parent.Descendants(childName).Any(child => (int?)child.Attribute("id") == _nextID))
                {
                    ++_nextID;
                }
            }
            return _nextID++;
        }

        /// <summary>
        /// <c>childElement</c>に対して，次のIDを設定します．
        /// </summary>
        /// <param name="childElement"></param>
        public int SetID(XElement childElement)
        {
            int nextID;
            lock (lockThis)
            {
                nextID = GetNextID();
            }
            if (childElement.Attribute("id") == null)
                childElement.Add(new XAttribute("id", nextID));
            else
                childElement.Attribute("id").Value = nextID.ToString();
            // Add throws ArgumentException if nextID is already a key, since GetNextID looks only
            // at ids present in the XML, not at the keys.
            this.Add(nextID, childElement);
            return nextID;
        }

        /// <summary>
        /// Forgets the recorded elements and restarts numbering at 1; ids still in the XML are
        /// skipped by GetNextID, and the event subscription stays.
        /// </summary>
        public void Initialize()
        {
            this.Clear();
            _nextID = 1;
        }

        /// <summary>
        /// Maps the id an added element arrived with to the id it was renumbered to.
        /// </summary>
        private Dictionary<int, int> convertion = new Dictionary<int, int>();

        private object lockThis = new object();

        /// <summary>
        /// Always re-adds as a direct child of the parent, even when descendants are tracked by
        /// name; the indexer throws KeyNotFoundException for an unknown id.
        /// </summary>
        public void Revive(int id)
        {

            this._reviving = true;
            try
            {
                parent.Add(this[id]);
            }
            finally
            {
                this._reviving = false;
            }
        }
    }
}
