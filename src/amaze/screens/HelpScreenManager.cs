/*
 * Shows either a help text or a point of interest's "more information" text, and requests the text
 * from the server when the saved screen data has none. UpdateNotify reads the payload, shows the
 * text as a label if there is any, and otherwise sends a resource or more-info request and flags
 * an advertisement. The payload is (text, title, resource id) for help and (POI, text, title) for
 * more information. CommNotify handles the two matching response types, saves a new payload with
 * the text filled in and calls UpdateNotify again, which then adds the label. rebuild sets
 * inRebuild so that rebuilding does not send a new request, and it resets fieldTextIndex so build
 * adds the container again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using com.renvavo.amaze.uiitems;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.screens
{
    class HelpScreenManager : LNScreenManager
    {
        /// <summary>
        /// Response types handled by CommNotify; every response, of any type, still goes to the
        /// base at the end.
        /// </summary>
        private const int RESOURCE_RESPONSE_TYPE = 17;
        private const int MORE_INFO_RESPONSE_TYPE = 25;
        private const int FUNC_UPGRADE_TO_STANDARD = 2010000;
        private const int FUNC_UNDEFINED = -1;
        /// <summary>
        /// Field numbers passed to currpoi.getField in sendMoreInfoRequest.
        /// </summary>
        private const int FIELD_PROVIDER = 22;
        private const int FIELD_LONGNAME = 1;

        private MenuItem menuItemMainMenu;
        /// <summary>
        /// -1 means no text label has been added since construction or the last rebuild; build adds
        /// a container only in that state.
        /// </summary>
        private int fieldTextIndex;
        /// <summary>
        /// Taken from the more-info payload. It is used to build the request and as a fallback text
        /// source.
        /// </summary>
        private PoiItem currpoi;
        private bool showAdvertisement;
        /// <summary>
        /// True only for the duration of rebuild; it stops UpdateNotify from sending requests for
        /// empty text.
        /// </summary>
        private bool inRebuild;

        public HelpScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
        {
            fieldTextIndex = -1;
        }
       
        public  override LNScreen build()
        {   
            // The menu is ensured on every build, even when the container already exists.
            BuildBasicMenu();

            if (fieldTextIndex == -1)
            {
                addContainer();
                screen.build(true);
            }
             
            return  screen;
        }

        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            showAdvertisement = false;
            screenManagerId = screenID;
            Point point = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);

            object[] updateScreenData = (object[])dataManager.getScreenMangerData(screenManagerId);
            // Without saved data the screen is left as it is and nothing is requested.
            if (updateScreenData == null)
                return;

            string text, title;
            // id stays 0 for more information, which has no resource id.
            int id = 0;
            if (screenID == MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION)
            {
                currpoi = (PoiItem) updateScreenData[0];
                text = (string)updateScreenData[1];
                title = (string)updateScreenData[2];
            }
            else
            {
                text = (string)updateScreenData[0];
                title = (string)updateScreenData[1];
                id = (int)updateScreenData[2];
            }



            // An empty title keeps the current title.
            if (!string.IsNullOrEmpty(title))
            {
                screen.UpdateTitle(title);
            }
            if (!string.IsNullOrEmpty(text))
            {
                screen.SuspendLayout();
                // Each non-empty text adds another label at the same point, and the latest label's
                // index is kept.
                fieldTextIndex = screen.addLabel(text, point,
                    LNScreen.ControlSizeType.Maximize_X, containerIndex);
                screen.ResumeLayout(false);
            }
            else if (!inRebuild)
            {
                // Empty text outside a rebuild triggers a fetch; the reply comes back through
                // CommNotify.
                showAdvertisement = true;
                if (screenID == MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION)
                {
                    sendMoreInfoRequest();
                }
                else
                {
                    // Requests exactly one resource: the id from slot [2].
                    dataManager.addNewResourceRequest(new int[] { id });
                }
            }
        }

        private void sendMoreInfoRequest()
        {
            ProviderData provData = dataManager.getLastSearchData();
            // With no last search data, provider data is built from the POI's provider field. If
            // the POI has no long name, its state key is first set from that provider.
            if (provData == null)
            {
                string provId = currpoi.getField(FIELD_PROVIDER);
                string cityName = currpoi.getField(FIELD_LONGNAME);
                if (string.IsNullOrEmpty(cityName))
                {
                    currpoi.setStateKey(dataManager.userSettings.getProviderStateById(provId));
                }
                dataManager.setLastSearchData(new ProviderData(provId));
            }
                // The request is sent whether or not provider data had to be created.
                dataManager.addNewMoreInfoInformationRequest(currpoi);
        }

        public override void  BuildBasicMenu()
        {
            if ( mainMenu1 == null)
            {
                mainMenu1 = new MainMenu();
                                
                menuItemMainMenu = new MenuItem();
                menuItemMainMenu.Text = AmazeDictionary.get(AmazeDictionary.Titles.MMain);                
                menuItemMainMenu.Click += new System.EventHandler(menuItemMainMenuScr_Click);

                menuItemBack = new MenuItem();
                menuItemBack.Text = AmazeDictionary.get(AmazeDictionary.TextType.BBack);
                menuItemBack.Click += new System.EventHandler(menuItemBack_Click);

                screen.SetSoftKeyMenu(mainMenu1, menuItemMainMenu, menuItemBack);
                screen.Menu = mainMenu1;
            }
        }

        public override void menuItemBack_Click(object sender, EventArgs e)
        {
                // Returns straight to the previous screen.
                screen.BackToPrevScreen();
        }


       public override bool finalizeScreen(DataManager dm)
       {
            return base.finalizeScreen(dm);
       }

        public override void rebuild()
        { 
            // fieldTextIndex is reset before base.rebuild, so a build during it adds the container
            // again.
            inRebuild = true;
            fieldTextIndex = -1;
            base.rebuild();
            inRebuild = false;
        }

        public override void CommNotify(ParsedResponse parsedResponse)
        {
            if (parsedResponse.getType() == RESOURCE_RESPONSE_TYPE)
            {
                // The id is switched to plain help before the saved payload is read, because
                // resource responses belong to that screen.
                screenManagerId = MainFSM.SCREENS.SCREEN_HELP;
                object[] data = (object[])dataManager.getScreenMangerData(this.getScreenManagerId());
                ResourceItem item = ((ResourceItem[])parsedResponse.getData())[0];
                int resourceId = item.getResourceId();
                // The response is applied only when its id matches the requested id in slot [2],
                // so a reply for another resource is ignored.
                if (resourceId == (int)data[2])
                {
                    String r = item.getResource();
                    // An empty resource falls back to the value cached for that id; the cached
                    // entry is removed afterwards in either case.
                    if (string.IsNullOrEmpty(r) && dataManager.m_hashResourceIdVal.ContainsKey(resourceId))
                    {
                        r = dataManager.getMhashResourceIdVal(resourceId);
                    }
                    dataManager.removeMhashResourceIdVal(resourceId);
                    // The saved payload keeps the earlier title and id, so UpdateNotify now shows
                    // r as the label.
                    dataManager.saveScreenData(this.getScreenManagerId(), new object[] { r, (string)data[1], (int)data[2] });
                    this.UpdateNotify(this.screenManagerId);
                    if (dataManager.isFunctionalitySupported(FUNC_UPGRADE_TO_STANDARD) == FUNC_UNDEFINED || dataManager.getAdvertisementManager().getExposedAdvertisementsCounter() <= 0)
                        setFocus();
                    notifyToCheckAdvertisementHideCondition();
                }
            }
            else if (parsedResponse.getType() == MORE_INFO_RESPONSE_TYPE)
            {
                this.screenManagerId = MainFSM.SCREENS.SCREEN_HELP_MORE_INFORMATION;
                // Without last search data the response is passed to the base unchanged.
                if (dataManager.getLastSearchData() != null)
                {
                    GeoItem item = dataManager.getLastSearchData().getMoreInformationResult();
                    string extension;
                    if (item != null)
                    {
                        // The text comes from the result's extensions when there is a result.
                        // Otherwise it is the error description, or NoRslt when there is no
                        // description, and the POI's own extensions replace either when it has
                        // any.
                        extension = item.getFormattedExtensions(true);
                    }
                    else
                    {
                        LLPError err = parsedResponse.getError();
                        if (err == null || string.IsNullOrEmpty(extension = err.getDescription()))
                        {
                            extension = AmazeDictionary.get(AmazeDictionary.Titles.NoRslt);
                        }
                        if (currpoi != null && currpoi.getExtensionSize() > 0)
                        {
                            extension = currpoi.getFormattedExtensions(true);
                        }
                    }
                    // Slot [0] is null here, so the UpdateNotify call that follows sets currpoi to
                    // null.
                    dataManager.saveScreenData(this.getScreenManagerId(), new object[] { null, extension, AmazeDictionary.get(AmazeDictionary.Titles.MoreInfo) });
                    this.UpdateNotify(this.screenManagerId);
                    if (dataManager.isFunctionalitySupported(FUNC_UPGRADE_TO_STANDARD) == FUNC_UNDEFINED || dataManager.getAdvertisementManager().getExposedAdvertisementsCounter() <= 0)
                        setFocus();
                    notifyToCheckAdvertisementHideCondition();
                }
            }
            base.CommNotify(parsedResponse);
        }

        public override void ActivateScreen()
        {
            if (showAdvertisement)
            {
                showAdvertisement = false;
                dataManager.getAdvertisementManager().showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN.BOTTOM, false, this.screenManagerId);
            }
            base.ActivateScreen();
        }
    }
}
