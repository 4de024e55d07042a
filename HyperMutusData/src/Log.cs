/*
 * Extends the XML-backed log entry with an optional player. PlayerID is stored as an attribute,
 * and Player resolves it by searching the players list under ParentRoot. CreateElement builds a
 * new log element through CreateFrom and the property setters. GenerateFilter returns a predicate
 * that matches logs by Code.
 */
using System;
using System.Xml.Linq;

using System.Linq;

namespace HyperMutus.Data
{
	//正誤以外のログに関する機能は，こっちに書く．
	//PrimitiveLogは，XMLを直接弄っている．
	public class Log : PrimitiveLog
	{
		const string PLAYER_ID_ATTRIBUTE = "player_id";
		const string CODE_ATTRIBUTE = "code";
		const string VALUE_ATTRIBUTE = "value";

		#region プロパティ．

		public int? PlayerID
		{
			get
			{
				return ((int?)_element.Attribute(PLAYER_ID_ATTRIBUTE));
			}
			set
			{
				// The attribute is written only on a real change, so no notifications fire when
				// the value is the same. Setting null removes the attribute.
				if (PlayerID != value)
				{
					_element.SetAttributeValue(PLAYER_ID_ATTRIBUTE, value);
					NotifyPropertyChanged("PlayerID");
					// Player is derived from PlayerID, so both property names are raised.
					NotifyPropertyChanged("Player");
				}
			}
		}

		public Player Player
		{
			get
			{
				if (!PlayerID.HasValue) return null;

				// Gives the first player element whose ID matches, wrapped as a Player, or null
				// when none matches.
				return
					(from player_elem in ParentRoot.Element("players").Elements("player")
					 where CheckID(player_elem, PlayerID.Value)
					 select Player.CreateFrom(player_elem)).FirstOrDefault();
			}
			set
			{
				PlayerID = value.ID;
			}
		}

		#endregion


		protected Log(XElement logElement)
			: base(logElement)
		{
		}

		#region Createメソッド群

		public Log(string code, decimal value)
			: this(CreateElement(code, value))
		{
		}

		public Log(int? playerID, string code, decimal value)
			: this(CreateElement(playerID, code, value))
		{
		}

		// 「－」（スルー）を表すlogエレメント。
		public static XElement ThroughLogElement = CreateElement("－", 0);

		// PlayerID抜きのLog作成メソッド。なるべく使わない方針で。
		public static XElement CreateElement(string code, decimal value)
		{
			return CreateElement(null, code, value);
		}
		public static XElement CreateElement(int? playerID, string code, decimal value)
		{
			// ELEMENT_NAME is "log", so CreateFrom always accepts this new element and the setters
			// can fill it.
			Log log = CreateFrom(new XElement(ELEMENT_NAME));
			log.PlayerID = playerID;
			log.Code = code;
			log.Value = value;
			return log._element;
		}

		public static Log CreateFrom(object logElement)
		{
			if ((logElement is XElement) && (((XElement)logElement).Name == ELEMENT_NAME))
			{
				return (new Log((XElement)logElement));
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region フィルター生成関連。

		public static Func<Log, bool> GenerateFilter(string code)
		{
			// The returned predicate captures code, so it keeps matching that code.
			return delegate(Log log) { return (log.Code == code); };
		}

		#endregion
	}
}
