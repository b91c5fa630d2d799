/*
 * Holds the search-type list that ScreenManagerHelper builds for one provider search type,
 * together with a POIorYPorWPIndex. It also looks up field types through the provider list kept in
 * user settings.
 */
using System;
using System.Collections;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.screens;
namespace com.renvavo.amaze.datatypes
{
	public class YpPoiWpDataStructure
	{

		private ArrayList dataStructureVector = null;
		private POIorYPorWPIndex index = new POIorYPorWPIndex();

		public YpPoiWpDataStructure(int typeOfProviderSearch)
		{
			dataStructureVector = ScreenManagerHelper.buildSearchType(typeOfProviderSearch);
			
		}

		public ArrayList getSupportedSearch()
		{
			return dataStructureVector;
		}
	
		/// <summary>
		/// Returns the field types of the first search with an exactly equal type under a provider
		/// with a matching ID, and keeps scanning later providers if none match. Returns null
		/// otherwise.
		/// </summary>
		public String[] getFieldTypes(String providerId,
				String type) {
			YPProviderData[] providers = MainFSM.getInstance().m_dataManager.userSettings.getYpProviders();
			for (int i = 0, size = providers.Length; i < size; i++) {
				if (providers[i].getProviderID().Equals(providerId)) {
					ProviderSearch[] search = providers[i].getSupportedSearches();
					for (int j = 0; j < search.Length; j++) {
						if (search[j].getType().Equals(type)) {
							return search[j].getFieldTypes();
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Every element is cast to AmazeDataObject, so any other element type throws here.
		/// </summary>
		public AmazeDataObject getProviderListByType(String type) {
			for (int i = 0; i < dataStructureVector.Count; i++) {
				AmazeDataObject adob = (AmazeDataObject) dataStructureVector[i];
				if (adob.getString().Equals(type)) {
					return adob;
				}
			}
			return null;
		}

		public POIorYPorWPIndex getIndex() {
			return index;
		}

		public void setIndex(POIorYPorWPIndex index) {
			this.index = index;
		}
	}
}
