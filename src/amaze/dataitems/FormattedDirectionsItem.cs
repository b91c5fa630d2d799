/*
 * Holds one directions step: a coordinate, its instruction text, a from-coordinate index, a
 * nesting level and a display state. The formatted text is the instruction alone. Both
 * constructors start the display state at IMMUTABLE, and it changes only through setDisplayStatus
 * or toggleDisplayStatus.
 */
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.dataitems
{
	public class FormattedDirectionsItem : DrivingDirection
	{
		/// <summary>
		/// These are the display states, and toggleDisplayStatus tests only against EXPANDED.
		/// </summary>
		public static byte EXPANDED = 2;
		public static byte COLLAPSED = 1;
		public static byte IMMUTABLE = 0;

		private Coord cord;
		private string instruction;
		private int level;
		private byte displayStatus;

		public FormattedDirectionsItem(){
			displayStatus = IMMUTABLE;
		}

		public FormattedDirectionsItem(Coord cord, string instruction, int coorIndex, int level){
			this.cord = cord;
			this.instruction = instruction;
			this.m_iFromCoordIndex = coorIndex;
			this.level = level;

			displayStatus = IMMUTABLE;
		}

		public Coord getCord() {
			return cord;
		}

		public void setCord(Coord cord) {
			this.cord = cord;
		}

		public string getInstruction() {
			return instruction;
		}

		public void setInstruction(string instruction) {
			this.instruction = instruction;
		}

		public override byte getType() {
			return 18;
		}

		public void setLevel(int level) {
			this.level = level;
		}

		public int getLevel() {
			return level;
		}

		public override string formattedString()
		{
			return instruction;
		}

		public byte getDisplayStatus()
		{
			return displayStatus;
		}

		public void setDisplayStatus(byte displayStatus){
			this.displayStatus = displayStatus;
		}

		/// <summary>
		/// Any state other than EXPANDED, IMMUTABLE included, becomes EXPANDED, so toggling twice
		/// from IMMUTABLE gives EXPANDED and then COLLAPSED.
		/// </summary>
		public void toggleDisplayStatus(){
			if(displayStatus == EXPANDED)
				displayStatus = COLLAPSED;
			else
				displayStatus = EXPANDED;
		}

		public override byte[] writeObject() {
			return null;
		}

		public override void readObject(byte[] o)  {

		}

		public override void onFocused()
		{
		}
	}
}
