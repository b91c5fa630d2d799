/*
 * Extends the inherited search paging state with a route's total distance and time, held as
 * strings, and a count of formatted instructions. getTime and getDistance return the same fields
 * as getTotalTime and getTotalDistance.
 */
using System;

namespace com.renvavo.amaze.engine
{
	public class RouteProviderData : ProviderData
	{
		private static string ZERO = "0";

		private string totalDistance;
		private string totalTime;
		private int totalFormattedInstructionsCount;

		public RouteProviderData(String providerId, String distance, String time) : base(providerId)
		{
			this.totalDistance = distance;
			this.totalTime = time;
		}

		/// <summary>
		/// Without values, distance and time both start as "0".
		/// </summary>
		public RouteProviderData(String providerId) : base(providerId){
			this.totalDistance = ZERO;
			this.totalTime = ZERO;
		}

		////////////////////////////////
		public String getTotalDistance()
		{
			return this.totalDistance;
		}

		public String getTotalTime()
		{
			return this.totalTime;
		}

        public String getTime()
        {
            return this.totalTime;
        }

        public String getDistance()
        {
            return this.totalDistance;
        }

		/// <summary>
		/// Takes time first and distance second, the reverse of the constructor's order.
		/// </summary>
		public void setTimeAndDistance(String time, String distance)
		{
			this.totalTime = time;
			this.totalDistance = distance;
		}

		public void setTotalFormattedInstructionsCount(int count)
		{
			this.totalFormattedInstructionsCount = count;
		}

		public int getTotalFormattedInstructionsCount()
		{
			return this.totalFormattedInstructionsCount;
		}
	}
}
