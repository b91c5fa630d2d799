/*
 * Holds a speed trap: a coordinate, an azimuth, the time of its alert and an alert status, under
 * type code 24. Two items are equal when Coord.compare matches their coordinates and their
 * azimuths are the same. The hash uses only the azimuth, which equal items share.
 */
using System;
using com.renvavo.amaze.engine;
using com.renvavo.infra;

namespace com.renvavo.amaze.dataitems
{
	public class SpeedTrapItem : DataItem 
	{
		public enum alertTypes {NOT_ALERTED,ALERTED_IN_ADVANCE,ALERTED} ;
		
		private Coord coord;
		private int azimuth;
		private long timeOfAlert;
		private alertTypes alertStatus;

		public SpeedTrapItem(Coord coord, int azimuth) {
			this.coord = coord;
			this.azimuth = azimuth;
			// -1 means no alert time has been recorded. alertStatus starts as NOT_ALERTED, the
			// enum's first value.
			timeOfAlert = -1;
		}
		
		public Coord Coordinate
		{
			get { return coord; }
			set { this.coord = value; }
		}

		public int Azimuth
		{
			get { return azimuth; }
			set { this.azimuth = value; }
		}
		
		public long TimeOfAlert
		{
			get { return timeOfAlert; }
			set { this.timeOfAlert = value; }
		}
		
		public override string formattedString() {
			return "";
		}

		public override byte getType() { 
			return 24;
		}
		public alertTypes AlertStatus
		{
			get { return alertStatus; }
			set { this.alertStatus = value; }
		}

		public override void readObject(byte[] o) {}
	
		public override byte[] writeObject() { return null; }

		public override void onFocused() {}
		
		public override int GetHashCode()
		{
			return azimuth;
		}

		/// <summary>
		/// A non-SpeedTrapItem argument fails the cast, and a null argument or null coordinate
		/// throws on access. Either exception returns false.
		/// </summary>
		public override bool Equals(Object o)
		{
			try	{
				SpeedTrapItem other = (SpeedTrapItem)o;
				if (!coord.compare(other.coord) || azimuth != other.azimuth)
					return false;
			} catch (Exception )
			{
				return false;
			}
			return true;
		}
	}
}
