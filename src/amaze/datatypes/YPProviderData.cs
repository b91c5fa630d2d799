/*
 * Parses one '^'-delimited provider record into a name, a country list, an ID, a logo URL, a
 * white-pages flag and an array of ProviderSearch objects, and ToString writes those header fields
 * back in the same order. Each search gets Code = providerIndex * 100 + its position, and
 * setProviderIndex recomputes the codes when the provider's index changes. Parsing a white-pages
 * record also sets the white-pages flag in the shared user settings reached through MainFSM.
 */
using System;
using System.Text;
using com.renvavo.amaze.engine;
using com.renvavo.util;
namespace com.renvavo.amaze.datatypes
{
	public class YPProviderData
	{
		/// <summary>
		/// provider name
		/// </summary>
		private String name;
		/// <summary>
		/// provider supported countries
		/// </summary>
		private String[] country;
		/// <summary>
		/// unique provider id
		/// </summary>
		private String providerID;
		/// <summary>
		/// logoURL
		/// </summary>
		private String logoURL;
		/// <summary>
		/// is white pages provider
		/// </summary>
		private bool isWhitePages;
		private bool isSpeedTrap;
		/// <summary>
		/// list of supported searches
		/// </summary>
		private ProviderSearch[] supportedSearches;

		/// <summary>
		/// Method construct a YellowPagesProviders data object
		/// </summary>
		/// <param name="ypDataString">provider data, fields delimited by '^'</param>
		
		public YPProviderData(String ypDataString, int providerIndex, int usVersion, bool isDataFromServer)
		{
			isWhitePages = false;
			// i is one cursor over all tokens, and every read advances it, so the reads must
			// follow the record layout exactly. A short record throws an index exception and a
			// non-numeric count throws a format exception.
			int i = 0;
			String[] strArr = StringUtils.tokenizeStringByDelimeter(ypDataString, '^');
			//set provider name
			name = strArr[i++].Trim();

			//set provider country
			String countesStr = strArr[i++].Trim();
			// Countries are '%'-separated inside their token, e.g. "US%CA" gives ["US","CA"].
			country = StringUtils.tokenizeStringByDelimeter(countesStr, '%');
			
			
			//set provider ID

				providerID = strArr[i++].Trim();
				//set provider logo
				logoURL = strArr[i++].Trim();
				// Only the exact token "W" marks white pages, and any other value, such as the "Y"
				// that ToString writes, leaves it false. The token is consumed in either case.
				if (strArr[i++].Trim().Equals("W")) {
					isWhitePages = true;
					MainFSM.getInstance().m_dataManager.userSettings.setWhitePagesInProvider(true);
				}
			//set supported search types
			int searchTypesSize = int.Parse(strArr[i++].Trim());
			supportedSearches = new ProviderSearch[searchTypesSize];
			for (int j = 0; j < searchTypesSize; j++) {
				supportedSearches[j] = new ProviderSearch(strArr[i++].Trim(),
						int.Parse(strArr[i++].Trim()));
				// Example: providerIndex 2 and j = 2 give Code 202. Codes stay distinct between
				// providers only while a provider has fewer than 100 searches.
				supportedSearches[j].Code = providerIndex * 100 + j;
				//set search data fields types
				for (int k = 0; k < supportedSearches[j].size(); k++) {
					String type = strArr[i++].Trim();
					supportedSearches[j].addField(type, strArr[i++].Trim(), int.Parse(strArr[i++]
							.Trim()), k);
					// The poi mode depends on isWhitePages, so that flag has to be parsed before
					// this loop. TLocation on a non-white-pages provider gives "Circle", while
					// FPoiName or FPhone on a white-pages provider give name or phone mode. A
					// later matching field overwrites an earlier one's mode.
					if (type.Equals("TLocation",
								StringComparison.OrdinalIgnoreCase)
							&& !isWhitePages) {
						supportedSearches[j].setPoiMode("Circle");
					} else if (type.Equals("FPoiName",
									StringComparison.OrdinalIgnoreCase)
									&& isWhitePages) {
						supportedSearches[j]
								.setPoiMode("By name");
					} else if (type.Equals("FPhone",
									StringComparison.OrdinalIgnoreCase)
									&& isWhitePages) {
						supportedSearches[j]
								.setPoiMode("By phone");
					}
				}
			}
			
		}
		
		public ProviderSearch getSearchByIndex(int searchIndex) {
			return supportedSearches[searchIndex];
		}

		/// <summary>
		/// Returns the first search whose type matches exactly (case-sensitive), or null if none
		/// matches.
		/// </summary>
		public ProviderSearch getSearchType(String searchType) {
			for (int j = 0; j < supportedSearches.Length; j++) {
				if (supportedSearches[j].getType().Equals(searchType)) {
					return supportedSearches[j];
				}
			}
			return null;
		}
		public int getAmountOfSupportedSearches() {
			return supportedSearches.Length;
		}

		public String[] getCountry() {
			return country;
		}

		public String getLogoURL() {
			return logoURL;
		}
		
		public void setLogoURL(String logoUrl) {
			logoURL = logoUrl;
		}

		public String getName() {
			return name;
		}

		public String getProviderID() {
			return providerID;
		}
		
		/// <summary>
		/// Searches are appended back to back with no separator of their own, so their layout
		/// depends on ProviderSearch.ToString.
		/// </summary>
		public override String ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append(name).Append('^');
			for (int i = 0; i < country.Length; i++) {
				sb.Append(country[i]);
				if (i < (country.Length - 1)) {
					sb.Append("%");
				}
			}
			sb.Append('^');
			sb.Append(providerID).Append('^');
			sb.Append(logoURL).Append('^');
			sb.Append((isWhitePages ? "W" : "Y")).Append('^');
			sb.Append(supportedSearches.Length).Append('^');
			for (int i = 0; i < supportedSearches.Length; i++) {
				sb.Append(supportedSearches[i].ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Uses the same formula as the constructor and skips null entries.
		/// </summary>
		public void setProviderIndex(int providerIndex) {
			if (supportedSearches != null) {
				for (int i = 0; i < supportedSearches.Length; i++) {
					if (supportedSearches[i] != null) {
						supportedSearches[i].Code = providerIndex * 100 + i;
					}
				}
			}
		}
		
		public bool IsWhitePages()
		{
			return isWhitePages;
		}
		public bool IsSpeedTrap()
		{
			return isSpeedTrap;
		}
		/// <summary>
		/// The speed-trap flag is not read from the record, and is set only here.
		/// </summary>
		public void setIsSpeedTrap(bool isSpeedTrap)
		{
			this.isSpeedTrap = isSpeedTrap;
		}


		public ProviderSearch[] getSupportedSearches()
		{
			return supportedSearches;
		}
	}
}
