using System;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// The LogicObjet is passed when a specific logic is being set...
    /// </summary>
    public class LogicMenuObjectAndResultLogicObject
    {
        private AmazeDataObject designatedMenu = null;
        private Boolean isOverrideMenu = false;
        /// <summary>
        /// Defaults to the main menu when no target screen is given.
        /// </summary>
        private MainFSM.SCREENS backToScreen = MainFSM.SCREENS.MAIN_MENU;
        /// <summary>
        /// Has no constructor argument and stays at the enum default until it is set.
        /// </summary>
        private MainFSM.SCREENS previousScreen;
        private com.renvavo.amaze.dataitems.GeoItem selectedGeoItem;
        /// <summary>
        /// This operation code defines the operation being done now, this is set only as an indication.
        /// </summary>
        private int operationCode = 0; //no operation...
        /// <summary>
        /// This integer field defines an identifier for the current field, this could be a field index in the SourceField or what text field is being edited in a form
        /// </summary>
        private int fieldIndication = 0;

        /// <summary>
        /// The constructor...
        /// </summary>
        /// <param name="designatedMenu"></param>
        /// <param name="isOverrideMenu"></param>
        /// <param name="backToScreen"></param>
        /// <param name="selectedGeoItem"></param>
        public LogicMenuObjectAndResultLogicObject(AmazeDataObject designatedMenu, Boolean isOverrideMenu, MainFSM.SCREENS backToScreen, com.renvavo.amaze.dataitems.GeoItem selectedGeoItem, int operationCode, int fieldIndication)
        {
            this.designatedMenu = designatedMenu;
            this.isOverrideMenu = isOverrideMenu;
            this.backToScreen = backToScreen;
            this.selectedGeoItem = selectedGeoItem;
            this.operationCode = operationCode;
            this.fieldIndication = fieldIndication;
        }

        public AmazeDataObject DesignatedMenu
        {
            get { return designatedMenu; }
            set { designatedMenu = value; }
        }

        public Boolean IsOverrideMenu
        {
            get { return isOverrideMenu; }
            set { isOverrideMenu = value; }
        }

        /// <summary>
        /// Read-only after construction.
        /// </summary>
        public MainFSM.SCREENS BackToScreen
        {
            get { return backToScreen; }
        }

        public MainFSM.SCREENS PreviousScreen
        {
            get { return previousScreen; }
            set { previousScreen = value; }
        }

        public int OperationCode
        {
            get { return operationCode; }
            set { operationCode = value; }
        }

        public int FieldIndication
        {
            get { return fieldIndication; }
            set { fieldIndication = value; }
        }

        public com.renvavo.amaze.dataitems.GeoItem getSelectedGeoItem()
        {
            return selectedGeoItem;
        }

        public void setSelectedGeoItem(com.renvavo.amaze.dataitems.GeoItem tempGeo)
        {
            // Stores a clone, so later changes to tempGeo do not affect this object. tempGeo must
            // not be null.
            selectedGeoItem = tempGeo.clone();
        }
        
    }
}
