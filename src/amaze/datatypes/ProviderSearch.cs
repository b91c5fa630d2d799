/*
 * Describes a provider's search form as three parallel arrays of field type, name and required
 * flag, sized when it is built. addField fills one slot. The getters return null or -1 for indices
 * past the end. ToString gives a '^'-separated text form, and getPoiMode turns the mode name into
 * a number.
 */
using System.Text;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.datatypes
{
	public class ProviderSearch
	{
		private string type;
		private int code;
		private string poiMode = "Address";
		private string[] fieldTypes;
		private string[] fieldNames;
		private int []isRequired;

		public ProviderSearch(string type, int numOfField)
		{
			this.type = type;
			this.fieldTypes = new string[numOfField];
			this.fieldNames = new string[numOfField];
			this.isRequired = new int[numOfField];
		}

		/// <summary>
		/// fieldIndex must be from 0 to numOfField - 1. Slots never filled keep null names and
		/// types and a required flag of 0.
		/// </summary>
		public void addField(string fieldType,string fieldName ,
			int isRequired ,int fieldIndex)
		{
			this.fieldTypes[fieldIndex] = fieldType;
			this.fieldNames[fieldIndex] = fieldName;
			this.isRequired[fieldIndex] = isRequired;
		}

		public string getFieldType(int fieldIndex)
		{
			if (fieldIndex >= this.fieldTypes.Length)
				return null;
			else
				return fieldTypes[fieldIndex];
		}

		public string getFieldName(int fieldIndex)
		{
			if (fieldIndex>=this.fieldNames.Length)
				return null;
			else
				return fieldNames[fieldIndex];
		}

		/// <summary>
		/// Checks bounds against fieldTypes, which has the same length as isRequired.
		/// </summary>
		public int getIsFieldRequired(int fieldIndex)
		{
			if (fieldIndex>=this.fieldTypes.Length)
				return -1;
			else
				return isRequired[fieldIndex];
		}

		public int size()
		{
			return this.fieldTypes.Length;
		}

		public string getType()
		{
			return type;
		}
		/// <summary>
		/// Gives the type, the field count, then type, name and required flag for each field, each
		/// followed by '^'. One field ("text", "Name", 1) of type "T" gives "T^1^text^Name^1^".
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(type) .Append('^');
			buffer.Append(fieldTypes.Length).Append('^');
			for(int i=0 ; i<fieldTypes.Length ; i++)
			{
				buffer.Append(fieldTypes[i]).Append('^');
				buffer.Append(fieldNames[i]).Append('^');
				buffer.Append(isRequired[i]).Append('^');
			}
			return buffer.ToString();
		}

		public int Code
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
			}
		}

		public void setPoiMode(string poiMode) {
			this.poiMode = poiMode;
		}

		/// <summary>
		/// Unknown or null mode names give 0. The default "Address" gives 3.
		/// </summary>
		public int getPoiMode() {
			int ret = 0;
			switch(poiMode) {
				case "By phone": 
					ret = 11;
					break;
				case "By name": 
					ret = 10;
					break;
				case "Circle": 
					ret = 2;
					break;
				case "Address": 
					ret = 3;
					break;
			}
			return ret;
		}

		public string[] getFieldTypes()
		{
			return fieldTypes;
		}

	}
}
