/*
 * LLPError holds a protocol error as a major code, a minor code and a description, built either
 * from given values or by reading them from an LLPTokenizer. Both codes are narrowed to bytes on
 * the way in, and ToString prefers the description, falling back to the codes.
 */
using System;

namespace com.renvavo.amaze.engine
{
    public class LLPError
    {
        /// <summary>
        /// Error codes the client acts on. A resource the server does not hold comes back as the
        /// resource major with the invalid-resource minor; a session that is not authenticated
        /// as the authentication major with the bad-session minor.
        /// </summary>
        public const int MAJOR_ERROR_RESOURCES_GENERAL = LLPConstants.ERR_MAJOR_RESOURCE;
        public const int MINOR_ERROR_INVALID_RESOURCE = 1;
        public const int MAJOR_ERROR_AUTHENTICATION = LLPConstants.ERR_MAJOR_AUTHENTICATION;
        public const int MINOR_ERROR_AUTHENTICATION_BAD_SESSION = LLPConstants.ERR_MINOR_SESSION_NOT_AUTHENTICATED;

        private String description;
        private byte major;
        private byte minor;
        public LLPError(int major, int minor, String description)
        {
            // In the default unchecked context the cast keeps only the low eight bits, so a major
            // of 300 is stored as 44.
            this.major = (byte)major;
            this.minor = (byte)minor;
            this.description = description;
        }
        public LLPError(LLPTokenizer llp)
        {
            fromLLP(llp);
        }

        protected void fromLLP(LLPTokenizer llp)
        {
            try
            {
                // Reads run in a fixed order: description, then major, then minor. Fields are set
                // only after all three succeed, and any failure is rethrown as an
                // LLPParseException carrying this object.
                String d = llp.nextString();
                int M = llp.nextInt();
                int m = llp.nextInt();
                this.major = (byte)M;
                this.minor = (byte)m;
                this.description = d;
            }
            catch (Exception) { throw new LLPParseException(this); }
        }
        public String getDescription()
        {
            return description;
        }
        public int getMajor()
        {
            return major;
        }
        public int getMinor()
        {
            return minor;
        }
        override public String ToString()
        {
            // A null description reads as "No Error, 0, 0" when no codes are set, while an empty
            // one yields just "M, m".
            if (description == null)
                return "No Error, " + major.ToString() + ", " + minor.ToString();
            if (description.Length > 0)
                return description;
            return major.ToString() + ", " + minor.ToString();
        }
    }
    class LLPException : Exception
    {
        /// <summary>
        /// The message names the runtime type of the object whose conversion failed.
        /// </summary>
        public LLPException(Object obj) : base("LLP Tokenizer has failed converting token to type " + obj.GetType().FullName) { }
    }

}
