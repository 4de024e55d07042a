/*
 * Base XML-backed log entry holding a code attribute and a decimal value attribute. IsJudgement
 * reports whether the code is one of the three judgement codes.
 */
using System;
using System.Xml.Linq;

using System.Linq;

namespace HyperMutus.Data
{
	public class PrimitiveLog : PrimitiveItem
	{
		public const string ELEMENT_NAME = "log";

		private const string CODE_ATTRIBUTE = "code";
		private const string VALUE_ATTRIBUTE = "value";

		static string[] JUDGEMENT_CODES = new string[] { "○", "×", "－" };

		protected PrimitiveLog(XElement logElement)
			: base(logElement)
		{
		}

		public string Code
		{
			get
			{
				// The code attribute must exist; a missing one throws.
				return _element.Attribute(CODE_ATTRIBUTE).Value;
			}
			set
			{
				_element.SetAttributeValue(CODE_ATTRIBUTE, value);
			}
		}

		public decimal Value
		{
			get
			{
				// A missing value attribute makes the nullable's Value throw
				// InvalidOperationException.
				return ((decimal?)_element.Attribute(VALUE_ATTRIBUTE)).Value;
			}
			set
			{
				_element.SetAttributeValue(VALUE_ATTRIBUTE, value);
			}
		}

		public bool IsJudgement
		{
			get
			{
				// Only the three codes in JUDGEMENT_CODES count as judgements.
				return JUDGEMENT_CODES.Contains(Code);
			}
		}
	}
}
