/*
 * Holds a resource string, a resource id and major and minor error codes under type code 17.
 * formattedString returns the resource string. There is no binary form: writeObject returns null
 * and readObject ignores its input.
 */
using com.renvavo.amaze.engine;
using com.renvavo.infra;

namespace com.renvavo.amaze.dataitems
{
	public class ResourceItem : DataItem {

		private string resource;
		private int resourceId;
		private int majorError;
		private int minorError;

		/// <summary>
		/// -1 marks an id or error code that was not set.
		/// </summary>
		public ResourceItem() {
			this.resource = null;
			this.resourceId = -1;
			this.majorError = -1;
			this.minorError = -1;
		}

		/// <summary>
		/// The resource stays null, so formattedString returns null for items built this way.
		/// </summary>
		public ResourceItem(int resourceId, int majorError, int minorError) {
			this.resourceId = resourceId;
			this.majorError = majorError;
			this.minorError = minorError;
		}

		public ResourceItem(string resource, int resourceId) {
			this.resource = resource;
			this.resourceId = resourceId;
			this.majorError = -1;
			this.minorError = -1;
		}

		public int getMajorError() { 
			return majorError;
		}

		public int getMinorError() {
			return minorError;
		}

		public override byte getType() {
			return 17;
		}

		public string getResource() {
			return resource;
		}

		public int getResourceId() {
			return resourceId;
		}

		public override string formattedString() {
			return resource;
		}

		public override byte[] writeObject() {
			return null;
		}

		public override void readObject(byte[] o) {
		}

		public override void onFocused() {}
	}
}
