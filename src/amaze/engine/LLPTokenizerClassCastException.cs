/*
 * Signals that a token failed to convert; the message names the target type.
 */
using System;

namespace com.renvavo.amaze.engine
{
	public class LLPTokenizerClassCastException : Exception
	{
		public LLPTokenizerClassCastException(String type)
			: base("LLP Tokenizer has failed converting token to type " + type)
		{
		}
	}
}
