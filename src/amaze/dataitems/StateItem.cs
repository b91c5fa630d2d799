/*
 * Holds a state or region entry: country, display name, key, a zip flag and a pattern byte. It is
 * built from values or from LLP tokens. toLLP writes the same five values in the order fromLLP
 * reads them.
 */
using System;
using System.Text;
using com.renvavo.amaze.engine;
using com.renvavo.infra;

namespace com.renvavo.amaze.dataitems {
	class StateItem : DataItem {

		private string country;
		private string displayState;
		private string stateKey;
		private bool hasZip;
		private byte pattern;

		public StateItem(string country, string state, string stateKey, bool hasZip, byte pattern) {
			this.country = country;
			this.displayState = state;
			this.stateKey = stateKey;
			this.hasZip = hasZip;
			this.pattern = pattern;
		}

		public StateItem(LLPTokenizer llp) { 
			fromLLP(llp);
		}

		/// <summary>
		/// Always reads three tokens. The zip flag and pattern are read only when the settings do
		/// not report a changed format; otherwise they are set to false and 0.
		/// </summary>
		private void fromLLP(LLPTokenizer llp) {
			country = llp.nextString();
			displayState = llp.nextString();
			stateKey = llp.nextString();
			if (!MainFSM.getInstance().m_dataManager.userSettings.isApplicationUpgradedAndFormatChanged()) {
				// Only the exact text "1" means true.
				hasZip = (llp.nextString()).Equals("1") ? true : false;
				try {
					// A pattern that is not a number or is above 255 becomes 0.
					pattern = byte.Parse(llp.nextString());
				} catch (Exception) {
					pattern = 0;
				}
			} else {
				pattern = 0;
				hasZip = false;
			}
		}

		public override byte getType() {
			return 9;
		}

		public override string formattedString() { return ""; }
		
		public string State {
			get { return displayState; }
			set { this.displayState = value; } 
		}

		public string StateKey	{
			get { return stateKey; }
			set { this.stateKey = value; }
		}

		public string Country {
			get { return country; }
			set { this.country = value; } 
		}

		public bool HasZip {
			get { return hasZip; }
			set { this.hasZip = value; }
		}

		public byte Pattern {
			get { return pattern; }
			set { this.pattern = value; }
		}

		/// <summary>
		/// Gives five values separated by the delimiter, with none at the end. The zip flag and
		/// pattern are always written, even though the reader can skip them.
		/// </summary>
		public string toLLP() {
			StringBuilder buffer = new StringBuilder();
			buffer.Append(country).Append(LLP_DATA_DELIMITER_C_STR);
			buffer.Append(displayState).Append(LLP_DATA_DELIMITER_C_STR);
			buffer.Append(stateKey).Append(LLP_DATA_DELIMITER_C_STR);
			buffer.Append(hasZip ? '1' : '0').Append(LLP_DATA_DELIMITER_C_STR);
			buffer.Append(pattern);
			return buffer.ToString();
		}

		public override byte[] writeObject() { return null; }
	
		public override void readObject(byte[] o) {}

		public override void onFocused() {}
	}
}
