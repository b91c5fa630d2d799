using System;
using System.Text;
using com.renvavo.amaze;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// This is a simple streaming tokenizer for the LLP.
	/// 
	/// It is very limited and simple and it does not make any checks on LLP validity
	/// i.e. checking that # signs are correctly located.
	/// 
	/// 
	/// The tokenizer supports skipping tokens, breaking the flow, converting next token in the stream to primitives and more. 
	/// </summary>
	public class LLPTokenizer 
	{
		private const char DELIMETER = '#';

		//$$RS--$$
		
		private const char SINGLE_REQUEST_SEPERATOR = '$';

		private byte[] buffer;

		/// <summary>
		/// Index of the last consumed position; restart sets it to 0, so the first token read may
		/// begin at position 0 with no leading '#'.
		/// </summary>
		private int currentDelimeterIndex = -1;
        
		public LLPTokenizer(byte[] buffer)
		{
			this.buffer = buffer;
			this.restart();
		}

		/// <summary>
		/// Returns buffer.Length when no tokens remain, which callers treat as the end of the
		/// stream.
		/// </summary>
		private int findNextDlimeter()
		{
			if (!this.hasMoreTokens())
			{
				return buffer.Length;
			}
			int tempCurrentDelimeterIndex = currentDelimeterIndex + 1;
			while (tempCurrentDelimeterIndex < buffer.Length && buffer[tempCurrentDelimeterIndex] != (byte)'#')
			{
				tempCurrentDelimeterIndex++;
			}
			return tempCurrentDelimeterIndex;
		}

		public byte[] getBuffer()
		{
			return buffer;
		}

		public int getIndex()
		{
			return currentDelimeterIndex;
		}

		public bool hasMoreTokens()
		{
			int numOfTokens = 0;
			// The loop counts '#' bytes from the current index onward; if every remaining byte is
			// '#', only empty tokens are left and the cursor jumps to the end.
			for (int i = currentDelimeterIndex; i < buffer.Length; i++)
			{
				if (buffer[i] == (byte)'#')
				{
					numOfTokens++;
				}
			}
			// Side effect: this check can move currentDelimeterIndex to buffer.Length, so calling
			// hasMoreTokens changes the tokenizer state.
			if (buffer.Length - currentDelimeterIndex == numOfTokens)
			{
				currentDelimeterIndex = buffer.Length;
			}

			return !(currentDelimeterIndex == buffer.Length);
		}

		public byte[] nextBytes(int size)
		{
			return nextBytes(size, true);
		}

		/// <summary>
		/// Copies raw bytes starting just after the current delimiter. With withDelim set, the
		/// cursor also steps over the '#' that follows the bytes. Any copy failure, such as running
		/// past the buffer end, is reported as EOF.
		/// </summary>
		public byte[] nextBytes(int size, bool withDelim)
		{
			byte[] dest = new byte[size];
			try {
				Buffer.BlockCopy(buffer, currentDelimeterIndex+1, dest, 0, size);
				currentDelimeterIndex += size;
				if (withDelim)
					currentDelimeterIndex++;
				return dest;
			}
			catch (Exception) {
				throw new LLPTokenizerEOFException();
			}
			
		}

		public double nextDouble()
		{
			// An empty or missing token yields double.Epsilon rather than 0, so callers can tell
			// it apart from a real zero.
			double retval = double.Epsilon;
			String nextString = this.nextString();
			if (nextString != null && nextString.Length > 0)
			{
				try
				{
					// Parsing uses the shared Consts number format, which fixes the decimal
					// separator however the device culture is set.
					retval = Double.Parse(nextString, Consts.RenvavoNumberFormat);
				}
				catch (Exception)
				{
					throw new LLPTokenizerClassCastException("double");
				}
			}

			return retval;
		}

		public int nextInt()
		{
			// An empty or missing token yields 0, which cannot be told apart from a real "0".
			int retval = 0;
			String nextString = this.nextString();
			if (nextString != null && nextString.Length > 0)
			{
				try
				{
					// Unlike nextDouble, parsing here uses the current culture.
					retval = Int32.Parse(nextString);
				}
				catch (Exception)
				{
					throw new LLPTokenizerClassCastException("int");
				}
			}

			return retval;
		}

		/**
		 * Used for bulk update protocol.
		 * Since the protocol is a composition of several LLP requests, 
		 * the delimeter info has to be replaced with another for proper tokenization 
		 * and this method returns the new delimeter
		 * @return
		 */
		public String nextRequestSeperator()
		{
			// The returned separator has the form "RS" plus the two bytes that follow "$$RS" in
			// the buffer, e.g. "$$RS01" gives "RS01".
			char[] retval = new char[] { 'R', 'S', '-', '-'};
			bool seperatorFound = false;
			while (!seperatorFound)
			{
				// Scans forward with no bounds check, so a buffer that lacks a "$$RS" marker ends
				// in IndexOutOfRangeException.
				while (buffer[currentDelimeterIndex] != SINGLE_REQUEST_SEPERATOR)
				{
					currentDelimeterIndex++;
				}
				if (buffer[currentDelimeterIndex + 1] == SINGLE_REQUEST_SEPERATOR && 
					buffer[currentDelimeterIndex + 2] == 'R' && buffer[currentDelimeterIndex + 3] == 'S')
				{
					retval[2] = (char)buffer[currentDelimeterIndex + 4];
					retval[3] = (char)buffer[currentDelimeterIndex + 5];
					seperatorFound = true;
				}
				else
				{
					currentDelimeterIndex++;
				}
			}
			// Moves the cursor to the '#' after the marker so the next read starts at the first
			// field of that request.
			currentDelimeterIndex = findNextDlimeter();
			return new string(retval);
		}

		public String nextString()
		{
			int nextDelimIndex = findNextDlimeter();
			String retval = null;
			// At the very start (index 0) there is no leading '#', so the token begins at the
			// current index. Otherwise the '#' itself is skipped.
			int startIndex = currentDelimeterIndex;
			if (nextDelimIndex > currentDelimeterIndex)
			{
				if (buffer[currentDelimeterIndex] == '#')
				{
					startIndex = currentDelimeterIndex + 1;
				}
				int valuesize = nextDelimIndex - startIndex;
				// Tokens are decoded as UTF-8, while peek decodes them as ASCII.
				Encoding ec = Encoding.UTF8;
				retval = ec.GetString(buffer, startIndex, valuesize);
				currentDelimeterIndex = nextDelimIndex;
			}
			else
			{
				retval = null;
			}
			return retval;
		}

		/// <summary>
		/// Returns the next token without moving the cursor. Like nextString, it skips the byte at
		/// the current index only when that byte is a '#'.
		/// </summary>
		public String peek()
		{
			int nextDelimIndex = findNextDlimeter();
			String retval = null;
			if (nextDelimIndex > this.currentDelimeterIndex)
			{
				int startIndex = currentDelimeterIndex;
				if (buffer[currentDelimeterIndex] == '#')
				{
					startIndex = currentDelimeterIndex + 1;
				}
				int valuesize = nextDelimIndex - startIndex;
				Encoding ec = Encoding.ASCII;
				retval = ec.GetString(buffer, startIndex, valuesize);
			}
			else
			{
				retval = null;
			}
			return retval;
		}

		public void restart()
		{
			currentDelimeterIndex = 0;
		}

		/// <summary>
		/// Returns how many tokens were actually skipped, which is less than num when the stream
		/// ends first.
		/// </summary>
		public int skip(int num)
		{
			int retval = 0;
			for (; retval < num && this.hasMoreTokens(); retval++)
				currentDelimeterIndex = findNextDlimeter();

			return retval;
		}
	}
}
