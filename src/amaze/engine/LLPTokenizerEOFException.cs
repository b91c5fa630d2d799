using System;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// Tokenizer exception when trying to reach the end of tokenizer
	/// </summary>
	class LLPTokenizerEOFException : Exception
	{
		public LLPTokenizerEOFException() : base( "LLP Tokenizer has reached end of buffer" )
		{
		}
	}
}
