/*
 * Holds a type string and an integer code taken from an AmazeDataObject. The object's string
 * becomes the type, and its first child's object, unboxed as an int, becomes the code. The
 * unboxing throws if that object is not a boxed int.
 */
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.datatypes
{
	public class POIorYPorWPIndex
	{
		private string type;
		private int code;
        
		public string getType()
		{
			return type;
		}
		public int Code
		{
			get
			{
				return code;
			}
		}
		public void setPoiOrYpOrWpIndex(AmazeDataObject tempDataObject)
		{
			string tempType = tempDataObject.getString();
			int tempCode = (int) tempDataObject.get(0).getObject();
			type = tempType;
			code = tempCode;
		}
	}
}
