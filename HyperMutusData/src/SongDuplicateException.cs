/*
 * Declares an ApplicationException subtype with the usual four constructors, including the
 * serialization one. Each constructor simply forwards to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace HyperMutus.Data
{
	[Obsolete]
	public class SongDuplicateException : ApplicationException
	{
		public SongDuplicateException()
		{
		}

		public SongDuplicateException(string message)
			: base(message)
		{
		}

		public SongDuplicateException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected SongDuplicateException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

}
