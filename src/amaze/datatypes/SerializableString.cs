/*
 * Wraps a string as a Serializable by converting it to and from UTF-8 bytes with StringUtils. If a
 * conversion throws, readObject keeps the previous string and writeObject returns null. ToString
 * returns the wrapped string, which can be null.
 */
using System;
using com.renvavo.amaze.engine;
using com.renvavo.util;

namespace com.renvavo.amaze.datatypes
{
	class SerializableString : Serializable {
		private string m_theString;

		public SerializableString() {
			m_theString = null;
		}

		public SerializableString(string theString) {
			m_theString = theString;
		}

		public override void readObject(byte[] o) {
			try {
				m_theString = StringUtils.convertBuffToUTF8Str(o);
			} catch (Exception ) { 
			} 
		}
		public override byte[] writeObject() {
			try {
				return StringUtils.convertStrToUTF8Buff(m_theString); 
			} catch (Exception ) { 
			}
			return null;
		}

		public override string ToString() { 
			return m_theString;
		}
	}
}
