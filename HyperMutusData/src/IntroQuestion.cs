/*
 * Wraps an intro XML element as a question that refers to one song through song_id and carries
 * play and stop positions stored as decimal attributes. CreateFrom wraps only elements named intro
 * and returns null for anything else. The song itself is found by scanning the songs element under
 * the document root for a song with a matching id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;

namespace HyperMutus.Data
{
    public class IntroQuestion : Question
    {
        public const string ELEMENT_NAME = "intro";
        public const string PLAYPOS_ATTRIBUTE = "play_pos";
        public const string STOPPOS_ATTRIBUTE = "stop_pos";
        public const string PLAYPOS_PROPERTY = "PlayPos";
        public const string STOPPOS_PROPERTY = "StopPos";
        protected IntroQuestion(XElement questionElement)
            :base(questionElement)
        {
        }

        public static IntroQuestion CreateFrom(object questionElement)
        {
            if (questionElement is XElement && ((XElement)questionElement).Name == ELEMENT_NAME)
            {
                return new IntroQuestion((XElement)questionElement);
            }
            else
            {
                return null;
            }
        }

        public int SongID
        {
            get
            {
                // Throws InvalidOperationException when song_id is missing, since the nullable
                // cast then gives null.
                return ((int?)_element.Attribute("song_id")).Value;
            }
        }

        public Song Song
        {
            get
            {
                // Null when no song matches, which ToString shows as ????.
                return ParentRoot.Element("songs").Elements("song").Where(song_elem =>
                    PrimitiveItem.CheckID(song_elem, this.SongID)).Select(song_elem =>
                        Song.CreateFrom(song_elem)).FirstOrDefault();

            }
        }
        public override IEnumerable<int> SongsID
        {
            get
            {
                // Exposes the single song id as a one-element sequence, where the base class
                // returns an empty one.
                return new int[] { SongID };
            }
        }

        public decimal PlayPos
        {
            get
            {
                var pos = _element.Attribute(PLAYPOS_ATTRIBUTE);
                if (pos != null)
                    return (decimal)pos;
                else
                    return 0.0m;
            }
            set
            {
                // Compares with the getter first so notifications fire only on a real change;
                // because a missing attribute reads as 0, setting 0 then writes nothing.
                if(PlayPos != value)
                {
                    _element.SetAttributeValue(PLAYPOS_ATTRIBUTE, value);
                    NotifyPropertyChanged(PLAYPOS_PROPERTY);
                }
            }
        }
        public decimal StopPos
        {
            get
            {
                var pos = _element.Attribute(STOPPOS_ATTRIBUTE);
                if (pos != null)
                    return (decimal)pos;
                else
                    return 0.0m;
            }
            set
            {
                // Same rule as PlayPos: an unchanged value, including 0 over a missing attribute,
                // writes nothing and raises no notification.
                if (StopPos != value)
                {
                    _element.SetAttributeValue(STOPPOS_ATTRIBUTE, value);
                    NotifyPropertyChanged(STOPPOS_PROPERTY);
                }
            }
        }








        public override string ToString()
        {
            // Prefixes the base text, e.g. [intro], with the song's text, or ???? when no song
            // matches; the song lookup runs once per use of Song here.
            return string.Format("{0}{1}", base.ToString(),
                this.Song == null ? "????" : this.Song.ToString());
        }

    }
}
