/*
 * Wraps a "normal" question element. Query reads and writes its query child, which must exist.
 * CreateFrom returns null for any other element. ToString appends the answer to the base text.
 */
using System.Xml.Linq;


namespace HyperMutus.Data
{
	public class NormalQuestion : Question
	{
		public const string ELEMENT_NAME = "normal";

		#region NormalQuestionのプロパティ．

		public string Query
		{
			get { return _element.Element("query").Value; }
			set { _element.Element("query").Value = value; }
		}

		#endregion

		// Songのところに似たようなことが書いてあります．
		protected NormalQuestion(XElement questionElement)
			: base(questionElement)
		{
		}

		public static NormalQuestion CreateFrom(object questionElement)
		{
			// Only an XElement named "normal" is wrapped. Any other value yields null instead of
			// an exception.
			if ((questionElement is XElement) && (((XElement)questionElement).Name == ELEMENT_NAME))
			{
				return (new NormalQuestion((XElement)questionElement));
			}
			else
			{
				return null;
			}
		}

		public override string ToString()
		{
			return (base.ToString() + Answer);
		}

	}
}
