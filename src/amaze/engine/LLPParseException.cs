using System;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// Exception to throw when faile to parse LLP buffer and build an object.
	/// </summary>
	public class LLPParseException : Exception
	{
		/// <summary>
		/// The message carries only the runtime type name of obj, never its value, and obj must not
		/// be null because GetType is called on it.
		/// </summary>
		public LLPParseException(object obj) : base("Error parsing LLP buffer while creating object of type " + 
			obj.GetType().FullName)
		{
        }
    }
}
