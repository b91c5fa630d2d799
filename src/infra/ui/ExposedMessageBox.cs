/*
 * Shows a bottom-anchored pop-up box of exposed images and texts (advertisement-style items) and
 * keeps it up until every hide condition holds. The constructor sorts the items, copies each one's
 * minimum duration and image or text into parallel arrays, and creates the box. buildForm then
 * lays the entries out top to bottom, sizes and places the form, and starts a single timer from
 * the first duration. Three flags must all clear before removeObjects really closes the box:
 * results arrived, timer over, and context menu closed. The timer, the results notifier, mouse-up,
 * Enter and the soft keys each set one flag and re-check the others. Context-menu actions store an
 * action object built from the first item and then close the box.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.infra.lntimer;

namespace com.renvavo.infra.ui
{
  public class ExposedMessageBox : LNMessageBox
  {
    /// <summary>
    /// False until results arrive when the caller asked to wait for them; while false, the box
    /// stays open.
    /// </summary>
    bool isResultsArrived;
    /// <summary>
    /// Milliseconds between the exposure start tick and the moment a close was last attempted.
    /// </summary>
    int msecsFromExposeStart;
    /// <summary>
    /// Environment.TickCount when buildForm started the exposure; stays 0 if no timer was started.
    /// </summary>
    long startTimerInMSecs;
    /// <summary>
    /// Layout margins are shared by all instances and set from the first box's client height. For
    /// example, a height of 320 gives 3 px.
    /// </summary>
    static int SPACE_Y_AROUND_MESSAGE;
    static int SPACE_X_AROUND_TEXT_MESSAGE;
    static int BOTTOM_SPACE_Y_FROM_LISTENER_TO_MESSAGE;
    /// <summary>
    /// Parallel to exposedObjects after sorting. It starts with an Image or string per entry, and
    /// buildForm replaces each string with the Label it creates.
    /// </summary>
    object[] imageOrTextObject;
    System.Drawing.Point[] imageOrTextObjectLocation;
    int[] durationInSec;
    /// <summary>
    /// The Exposed items being shown, sorted in the constructor. Index i here matches index i in
    /// the arrays above.
    /// </summary>
    public System.Collections.ArrayList exposedObjects;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Context menu whose items act on the first exposed object.
    /// </summary>
    private ContextMenu resultListContextMenu;
    private MenuItem contextMenuItemBrowseURL;
    private MenuItem contextMenuItemDescription;
    private MenuItem contextMenuItemAudio;
    private MenuItem contextMenuItemVideo;
    private MenuItem contextMenuItemMap;
    private MenuItem contextMenuItemRouteMenu;
    private MenuItem contextMenuItemCall;
    private MenuItem contextMenuItemNavigation;

    /// <summary>
    /// Releases the resources used by the Form.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // Only the components container is released here. Child labels and menus are left to the
      // base form.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    public ExposedMessageBox(ArrayList exposedObjects, int messageStyle, bool isWaitForResultsArriveToFinishExposure)
    {
      // If the caller does not wait for results, this flag starts true, so only the timer and the
      // menu can hold the box.
      isResultsArrived = !isWaitForResultsArriveToFinishExposure;
      isContextMenuOpened = false;

      // FormLookAndFeel default - 
      if (ExposedMessageBox.SPACE_Y_AROUND_MESSAGE == 0)
      {
        // The margins are computed once, while they are still 0. If 1% of the height rounds down
        // to 0, they stay 0 and each new box computes them again.
        ExposedMessageBox.SPACE_Y_AROUND_MESSAGE = (int)(this.ClientSize.Height * 0.01);
        ExposedMessageBox.SPACE_X_AROUND_TEXT_MESSAGE = (int)(this.ClientSize.Height * 0.01);
        ExposedMessageBox.BOTTOM_SPACE_Y_FROM_LISTENER_TO_MESSAGE = (int)(this.ClientSize.Height * 0.01);
      }
      // 30/07/08 update to new style interface:
      // -----------------------------------
      this.messageStyle = messageStyle;
      this.exposedObjects = exposedObjects;

      // Both arrays are sized from the list before sorting, and the loop fills them in sorted
      // order.
      int size = this.exposedObjects.Count;
      this.durationInSec = new int[size];
      this.imageOrTextObject = new object[size];
      // Sorts with the items' own comparison, so the first entry afterwards decides the timer and
      // the context-menu target.
      this.exposedObjects.Sort();
      for (var ii = 0; ii < size; ii++)
      {
        Exposed item = (Exposed)this.exposedObjects[ii];
        this.durationInSec[ii] = item.getMinDurationTimeInSec();
        this.imageOrTextObject[ii] = item.getExposedImageOrText();
      }
      // The style passed here is always EXPOSED_MESSAGEBOX, whatever the constructor's
      // messageStyle argument was. The field must be filled first because buildForm sizes its
      // arrays from this.imageOrTextObject.
      createFloatingMessageBox(null, this.imageOrTextObject, this.durationInSec, (int)LNMessageBox.ExposedMessageBoxStyle.EXPOSED_MESSAGEBOX, true);
      // The context menu is built before the soft-key menu; both are attached to this form.
      this.initContextMenuItems();
      this.buildMenu();
    }

    /// <summary>
    /// Lays out the entries one below the other and shrinks the form to fit. The form is anchored
    /// above the bottom of the original client area. An exposure timer is started only when the
    /// first duration is positive.
    /// </summary>
    protected override void buildForm(object[] textOrImageObject, int[] timeToAppearInSec, int messageStyle, bool isModal)
    {
      this.messageStyle = messageStyle;

      this.Name = com.renvavo.amaze.engine.Version.getProjectName();
      this.Text = this.Name;
      int objLen = this.imageOrTextObject.Length;
      int[] elementHeight = new int[objLen];
      this.imageOrTextObjectLocation = new System.Drawing.Point[objLen];

      int leftPos; // x-coordinate of upper-left corner.
      // Captured before the height is set to 0 below, so the box can be placed above the original
      // bottom edge.
      int boundaryTopPosition = this.ClientSize.Height;
      int topPositionOfCurrentElement;
      int heightTextFieldOne;
      int numberOfRows;

      // Width is kept and height reset; images are centred within this width.
      this.Size = new System.Drawing.Size(this.ClientSize.Width, 0);

      topPositionOfCurrentElement = ExposedMessageBox.SPACE_Y_AROUND_MESSAGE;

      for (int idx = 0; idx < textOrImageObject.Length; idx++)
      {
        // Null entries take no space, and no margin is added for them.
        if (textOrImageObject[idx] == null)
        {
          continue;
        }

        // Each entry after index 0 gets two extra margins as its upper gap. OnPaint draws a
        // separator strip in that gap.
        if (idx > 0) // There was already an element in the mssage box - thus need an additional upper margin:
        {
          topPositionOfCurrentElement += ExposedMessageBox.SPACE_Y_AROUND_MESSAGE + ExposedMessageBox.SPACE_Y_AROUND_MESSAGE;
        }

        // Positioning the exposed object(s):
        if (textOrImageObject[idx] is Image)
        {
          this.imageOrTextObject[idx] = textOrImageObject[idx];
          elementHeight[idx] = ((Image)this.imageOrTextObject[idx]).Height;
          // Centres the image horizontally. A 200 px image in a 240 px form gives leftPos 20.
          leftPos = (this.Size.Width - ((Image)this.imageOrTextObject[idx]).Width) / 2; // considering the indenting of the image - to be at the center
          this.imageOrTextObjectLocation[idx] = new System.Drawing.Point(leftPos, topPositionOfCurrentElement);
        }
        else if (textOrImageObject[idx] is String)
        {
          Label lblText = new Label();
          lblText.Text = (String)textOrImageObject[idx];
          // Fixed 12 pt sans-serif font. Measuring with it gives one unwrapped line's width and
          // height.
          Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular);
          lblText.Font = font;

          var g = this.CreateGraphics();
          var size = g.MeasureString(lblText.Text, lblText.Font);
          // The font is not disposed: the label keeps painting with it.
          g.Dispose();

          heightTextFieldOne = size.ToSize().Height;
          // The measured single-line width divided by the usable width estimates how many wrapped
          // rows are needed.
          float rowsRatio = (float)size.ToSize().Width / (this.Size.Width - 2 * ExposedMessageBox.SPACE_X_AROUND_TEXT_MESSAGE);
          // Any ratio below 1 gives one row; otherwise 0.49 is added before rounding up. For
          // example, 300 px of text in 200 px usable width gives 1.5, then 1.99, so 2 rows. An
          // exact 1.0 gives round(1.49) = 1.
          numberOfRows = rowsRatio < 1f ? 1 : (Int32)Math.Round(rowsRatio + 0.49);
          lblText.Size = new System.Drawing.Size(this.Size.Width, numberOfRows * heightTextFieldOne);
          lblText.TextAlign = ContentAlignment.TopCenter;
          lblText.Location = new System.Drawing.Point(ExposedMessageBox.SPACE_X_AROUND_TEXT_MESSAGE, topPositionOfCurrentElement);
          lblText.Anchor = AnchorStyles.Top | AnchorStyles.Left;

          // Colours are applied after geometry; setParamByStyle also sets the form's frame colour
          // and border thickness.
          setParamByStyle(messageStyle, ref lblText);

          this.Controls.Add(lblText);
          // From here on the slot holds the Label, not the string. OnPaint and getExposedStatus
          // rely on each entry being an Image, a Label or null.
          this.imageOrTextObject[idx] = lblText;
          elementHeight[idx] = lblText.Size.Height;
          this.imageOrTextObjectLocation[idx] = lblText.Location;

        }

        // With 3 px margins, a first 50 px image at top 3 gives 56 here. A second 40 px label then
        // starts at 62 and ends the loop at 105.
        topPositionOfCurrentElement += elementHeight[idx]; // calc the top position of the next element in the message box
        topPositionOfCurrentElement += ExposedMessageBox.SPACE_Y_AROUND_MESSAGE; // for the bottom margin.        
      }
      this.Size = new System.Drawing.Size(this.Size.Width, topPositionOfCurrentElement);
      // Places the box at the left edge so that its bottom sits
      // BOTTOM_SPACE_Y_FROM_LISTENER_TO_MESSAGE above the original client bottom.
      this.Location = new System.Drawing.Point(0, boundaryTopPosition - topPositionOfCurrentElement - ExposedMessageBox.BOTTOM_SPACE_Y_FROM_LISTENER_TO_MESSAGE);

      // Run timer for hiding the object timer valid only for the first object
      if ((int)timeToAppearInSec.GetValue(0) > 0)
      {
        // Only the first duration is used; all items are told to start exposing at the same tick.
        this.startTimerInMSecs = Environment.TickCount;
        StringBuilder stringBuilder = new StringBuilder();
        for (int idx = 0; idx < objLen; idx++)
        {
          ((Exposed)(this.exposedObjects[idx])).startExposing(this.startTimerInMSecs);
        }
        // Schedules this box with the shared LNTimer for the first duration in milliseconds, for
        // example 5 s becomes 5000.
        LNTimer.getInstance().addTaskAndVerify((LNMessageBox)this,(int)(timeToAppearInSec.GetValue(0)) * 1000, 1);
      }                  
      // If no timer was started, this stays false and the hide checks below keep failing until
      // isInCloseProcess is set.
      this.isTimerOver = false;
      this.BackColor = Theme.MESSAGE_BOX_EXPOSED_BACKGROUND_COLOR;
    }

    // Loads a device|form-dependent color for the message box as a function of mbStyle that describe the kind of message-box.
    protected override void setParamByStyle(int mbStyle, ref System.Windows.Forms.Label label)
    {
      // mbStyle is not consulted; every label gets the same advertisement colours.
      label.ForeColor = Theme.LNMB_ADVERISEMENT_FONT_COLOR;
      label.BackColor = Theme.LNMB_ADVERISEMENT_BACKGROUND_COLOR;
      this.colorFrame = Theme.LNMB_INFO_FRAME_COLOR;
      this.borderThickness = 1;
    }

    /// <summary>
    /// Fills the rectangle, then optionally outlines it. Every caller in this class passes
    /// withBorder false.
    /// </summary>
    private void paintRectangle(System.Drawing.Graphics g, bool withBorder, Color backgroundColor, int x, int y, Size size, Color colorFrame, float borderThickness)
    {
      SolidBrush myBrush;
      // 30/07/08 Borders are wider then show for the content of the message box. Found a fix. - So better not to show borders:
      myBrush = new System.Drawing.SolidBrush(backgroundColor);
      // 30/07/08 Frame should be black gray (255,100,100,100) to fully match with the image on palette of the designer:
      g.FillRectangle(myBrush, x, y, size.Width, size.Height);
      if (withBorder)
      {
        Pen myPen = new System.Drawing.Pen(colorFrame, borderThickness);
        // The width and height are reduced by 1 because DrawRectangle covers one more pixel than
        // its size, and this keeps the outline inside the fill.
        g.DrawRectangle(myPen, x, y, size.Width - 1, size.Height - 1); // Draw the parthernon.
        myPen.Dispose();
      }

      myBrush.Dispose();
    }

    /// <summary>
    /// Repaints the background, separators and images in the same vertical order buildForm used.
    /// Labels are child controls that paint themselves, so for them only the position advances.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      int topPositionOfNextElement = ExposedMessageBox.SPACE_Y_AROUND_MESSAGE; // The positiondoff the next element is after louwer margin so need to add uper margin

      paintRectangle(g, false, Theme.LNMB_ADVERISEMENT_BACKGROUND_COLOR, 0, 0, this.Size,
                          Theme.MESSAGE_BOX_EXPOSED_FRAME_COLOR, 0f);
      int exposeCounter = 0;
      int leftPosition;
      // Walks the same array as buildForm, skipping null slots, so positions match the layout
      // computed there.
      for (int idx = 0; idx < this.imageOrTextObject.Length; idx++)
      {
        if (this.imageOrTextObject[idx] == null)
        {
          continue;
        }
        // Separators depend on how many entries have been drawn, not on the index. No strip
        // appears above the first visible entry.
        if (exposeCounter > 0) // There was already an element in the mssage box - thus need a a separator of a horizontal line
        {
          // The strip is one margin high and placed right after the previous entry's bottom
          // margin. The two-margin advance then matches buildForm's upper gap.
          paintRectangle(g, false, Theme.LNMB_ADVERISEMENT_SEPARATOR_COLOR, 0, topPositionOfNextElement, new Size(this.Size.Width, ExposedMessageBox.SPACE_Y_AROUND_MESSAGE),
                          Theme.MESSAGE_BOX_EXPOSED_SEPERATOR_COLOR, 0f);
          topPositionOfNextElement += ExposedMessageBox.SPACE_Y_AROUND_MESSAGE + ExposedMessageBox.SPACE_Y_AROUND_MESSAGE;
        }

        if (this.imageOrTextObject[idx] is Image)
        {
          Image img = (Image)this.imageOrTextObject[idx];
          leftPosition = (this.Size.Width - img.Width) / 2; // centered horizontally
          g.DrawImage(img, leftPosition, topPositionOfNextElement);
          topPositionOfNextElement += img.Height + ExposedMessageBox.SPACE_Y_AROUND_MESSAGE; // calc the top position of the next element in the message box
        }
        else // (this.imageOrTextObject[idx] is Label)
        {
          // Any non-Image entry is treated as a Label, which is what buildForm leaves behind.
          topPositionOfNextElement += ((Label)this.imageOrTextObject[idx]).Size.Height + ExposedMessageBox.SPACE_Y_AROUND_MESSAGE;
        }
        exposeCounter++;
      }
      // Calls the base painting after the custom drawing, so anything the base draws lands on top.
      base.OnPaint(e);
    }

    /// <summary>
    /// Returns false and leaves the box open only for an exposed-style box not already closing,
    /// while any hide condition is unmet. Otherwise it ends every item's exposure and closes the
    /// message.
    /// </summary>
    public bool removeObjects()
    {
      if (this.messageStyle == (int)LNMessageBox.ExposedMessageBoxStyle.EXPOSED_MESSAGEBOX && this.isInCloseProcess == false)
      {
        // Three conditions hold the box open: results still awaited, context menu open, or the
        // exposure time not yet over.
        if (this.isResultsArrived == false ||
            this.isContextMenuOpened == true ||
            this.isTimerOver == false)
        {
          return false;

        }
      }

      // Hide exposed object's image:
      this.finishExposing();
      // Clear the message box:
      base.closeMessage();
      return true;
    }

    /// <summary>
    /// Counts non-null entries for the exposed style: 0 gives 0, exactly 1 gives 100, and 2 or more
    /// gives the count itself. Other styles give CALLED_FROM_OTHER_OPTION.
    /// </summary>
    private int getExposedStatus()
    {
      int exposedObjNumber = 0;
      if (this.messageStyle == (int)LNMessageBox.ExposedMessageBoxStyle.EXPOSED_MESSAGEBOX)
      {
        if (this.imageOrTextObject != null)
        {
          for (int index = 0; index < imageOrTextObject.Length; index++)
          {
            if (this.imageOrTextObject[index] != null)
            {
              exposedObjNumber++;
            }
          }
        }
        if (exposedObjNumber == 0)
        {
          return 0;

        }
        if (exposedObjNumber == 1)
        {
          return 100;
        }
        return exposedObjNumber;
      }
      else
      {
        return (int)LNMessageBox.CalledFromCaseStatement.CALLED_FROM_OTHER_OPTION;
      }
    }

    /// <summary>
    /// Runs the same three checks as removeObjects and returns early on any of them. Only when all
    /// pass does it record the elapsed time and close.
    /// </summary>
    private void notifyToCheckExposedObjectsHideCondition()
    {
      if (this.isTimerOver == false)
      {
        return;
      }
      if (this.isContextMenuOpened == true)
      {
        return;
      }
      if (this.isResultsArrived == false)
      {
        return;
      }
      // TickCount minus the start tick, cast to int. For example, starting at 10000 and reaching
      // 15500 gives 5500 ms.
      this.msecsFromExposeStart = (int)(Environment.TickCount - this.startTimerInMSecs);
      this.removeObjects();
    }

    public void notifyToCheckExposedObjectsHideConditionAfterResultsArrived()
    {
      // The flag is set first so the check below can see it; called when the awaited results
      // arrive.
      this.isResultsArrived = true;
      this.notifyToCheckExposedObjectsHideCondition();
    }

    public void notifyToCheckExposedObjectsHideConditionAfterContextMenuClosed()
    {
      // Shared by mouse-up, Enter and soft-key clicks. Any of these counts as the menu being
      // closed.
      this.isContextMenuOpened = false;
      this.notifyToCheckExposedObjectsHideCondition();
    }

    /// <summary>
    /// Disposes the entries that are still Images. Labels that replaced strings are not handled
    /// here.
    /// </summary>
    protected override void disposeImages()
    {
      if (this.imageOrTextObject != null)
      {
        for (int index = 0; index < imageOrTextObject.Length; index++)
        {
          if (imageOrTextObject[index] != null && imageOrTextObject[index] is Image)
          {
            ((Image)this.imageOrTextObject[index]).Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Marks the exposure time as over and tries to close. If results or the menu still hold the
    /// box, it swaps in the Menu/Back soft keys and re-enables the current screen.
    /// </summary>
    protected override void timerTask()
    {
      this.isTimerOver = true;
      this.msecsFromExposeStart = (int)(Environment.TickCount - this.startTimerInMSecs);
      bool closed = this.removeObjects();
      if (closed == false)
      {
        this.buildMenuOnTimeout();
        MainFSM.getInstance().CurrentScreenManager.screen.Enabled = true;
      }
    }

    /// <summary>
    /// Both soft keys start blank. Clicking either one only clears the menu flag and re-checks the
    /// hide conditions.
    /// </summary>
    private void buildMenu()
    {
      this.menuPrimarySoftKey = new System.Windows.Forms.MenuItem();
      this.menuPrimarySoftKey.Text = "";
      this.menuPrimarySoftKey.Click += new System.EventHandler(menuItemCloseContextMenu_Click);

      this.menuSecondarySoftKey = new System.Windows.Forms.MenuItem();
      this.menuSecondarySoftKey.Text = "";
      this.menuSecondarySoftKey.Click += new System.EventHandler(menuItemCloseContextMenu_Click);

      MainMenu mainMenu = new MainMenu();
      mainMenu.MenuItems.Add(this.menuPrimarySoftKey);
      mainMenu.MenuItems.Add(this.menuSecondarySoftKey);
      this.Menu = mainMenu;
    }

    /// <summary>
    /// Rebuilds the soft-key bar for a box that outlived its timer. The primary key gets a Back
    /// sub-item, and the secondary key becomes Back directly.
    /// </summary>
    private void buildMenuOnTimeout()
    {
      this.Menu.MenuItems.Clear();
      this.menuPrimarySoftKey.Text = AmazeDictionary.get("BMenu");
      // The primary key now has a sub-item, so it opens a popup rather than raising Click. The
      // close-menu check is therefore hooked to Popup.
      this.menuPrimarySoftKey.Popup += new System.EventHandler(menuItemCloseContextMenu_Click);
      MenuItem menuItemBack = new System.Windows.Forms.MenuItem();
      menuItemBack.Text = AmazeDictionary.get("BBack");
      menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
      this.menuPrimarySoftKey.MenuItems.Add(menuItemBack);

      this.menuSecondarySoftKey.Text = AmazeDictionary.get("BBack");
      // The blank-state Click handler stays attached, so clicking this key first re-checks the
      // hide conditions and then goes back.
      this.menuSecondarySoftKey.Click += new System.EventHandler(menuItemBack_Click);

      // For right-to-left languages the keys are added in reverse order, which puts the primary
      // key on the other side.
      if (LNMessageBox.isLangLtr == true)
      {
        this.Menu.MenuItems.Add(this.menuPrimarySoftKey);
        this.Menu.MenuItems.Add(this.menuSecondarySoftKey);
      }
      else
      {
        this.Menu.MenuItems.Add(this.menuSecondarySoftKey);
        this.Menu.MenuItems.Add(this.menuPrimarySoftKey);
      }

    }

    /// <summary>
    /// Tells every exposed item, not just the visible ones, that its exposure has ended.
    /// </summary>
    private void finishExposing()
    {
      for (int idx = 0; idx < exposedObjects.Count; idx++)
      {
        ((Exposed)exposedObjects[idx]).finishExposing();
      }
    }

    /// <summary>
    /// Builds the action menu from dictionary keys and sets it as the form's context menu. Enter on
    /// the form toggles it.
    /// </summary>
    private void initContextMenuItems()
    {
      this.resultListContextMenu = new System.Windows.Forms.ContextMenu();

      this.contextMenuItemBrowseURL = new System.Windows.Forms.MenuItem();
      this.contextMenuItemBrowseURL.Text = AmazeDictionary.get("MAdvURL");
      this.contextMenuItemBrowseURL.Click += new System.EventHandler(this.contextMenuItemBrowseURL_Click);

      this.contextMenuItemDescription = new System.Windows.Forms.MenuItem();
      this.contextMenuItemDescription.Text = AmazeDictionary.get("MAdvDsc");
      this.contextMenuItemDescription.Click += new System.EventHandler(this.contextMenuItemViewDescription_Click);

      this.contextMenuItemAudio = new System.Windows.Forms.MenuItem();
      this.contextMenuItemAudio.Text = AmazeDictionary.get("MAdvAu");
      this.contextMenuItemAudio.Click += new System.EventHandler(this.contextMenuItemPlaySound_Click);

      this.contextMenuItemVideo = new System.Windows.Forms.MenuItem();
      this.contextMenuItemVideo.Text = AmazeDictionary.get("MAdvVi");
      this.contextMenuItemVideo.Click += new System.EventHandler(this.contextMenuItemPlayVideo_Click);

      this.contextMenuItemCall = new System.Windows.Forms.MenuItem();
      this.contextMenuItemCall.Text = AmazeDictionary.get("Call");
      this.contextMenuItemCall.Click += new System.EventHandler(this.contextMenuItemCall_Click);

      this.contextMenuItemNavigation = new System.Windows.Forms.MenuItem();
      this.contextMenuItemNavigation.Text = AmazeDictionary.get("Nav");
      this.contextMenuItemNavigation.Click += new System.EventHandler(this.contextMenuItemRealNav_Click);

      this.contextMenuItemMap = new System.Windows.Forms.MenuItem();
      this.contextMenuItemMap.Text = AmazeDictionary.get("TMap");
      this.contextMenuItemMap.Click += new System.EventHandler(this.contextMenuItemLastMap_Click);

      this.contextMenuItemRouteMenu = new System.Windows.Forms.MenuItem();
      this.contextMenuItemRouteMenu.Text = AmazeDictionary.get("TRout");
      // The route submenu offers two entries, built from "SelectAs" plus "Src" and "SelectAs" plus
      // "Dst", which set the route source and destination.
      MenuItem subRouteItem1 = new MenuItem();
      subRouteItem1.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Src");
      subRouteItem1.Click += new EventHandler(this.contextMenuItemSrcPoint_Click);
      MenuItem subRouteItem2 = new MenuItem();
      subRouteItem2.Text = AmazeDictionary.get("SelectAs") + AmazeDictionary.get("Dst");
      subRouteItem2.Click += new EventHandler(this.contextMenuItemDstPoint_Click);
      this.contextMenuItemRouteMenu.MenuItems.Add(subRouteItem1);
      this.contextMenuItemRouteMenu.MenuItems.Add(subRouteItem2);


      resultListContextMenu.MenuItems.Add(contextMenuItemBrowseURL);
      resultListContextMenu.MenuItems.Add(contextMenuItemDescription);
      resultListContextMenu.MenuItems.Add(contextMenuItemAudio);
      resultListContextMenu.MenuItems.Add(contextMenuItemVideo);
      resultListContextMenu.MenuItems.Add(contextMenuItemCall);
      resultListContextMenu.MenuItems.Add(contextMenuItemNavigation);
      resultListContextMenu.MenuItems.Add(contextMenuItemMap);
      resultListContextMenu.MenuItems.Add(contextMenuItemRouteMenu);

      this.resultListContextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
      this.ContextMenu = resultListContextMenu;
      // Form's Key press:
      this.KeyPress += new KeyPressEventHandler(this.contextMenu_KeyPress);

    }

    private void contextMenu_Popup(System.Object sender, System.EventArgs e)
    {
      // Ignores popups raised for any menu other than the form's own context menu.
      if (!sender.Equals(this.ContextMenu))
      {
        return;
      }
      // Setting the flag here holds the box open while the user is in the menu, even after the
      // timer fires.
      this.isContextMenuOpened = true;

      Advertisement exposedObject = (Advertisement)exposedObjects[0];
      if (exposedObject == null)
      {
        return;

      }
      // Flags from the first advertisement: [0] call, [1] the location-based items (navigation,
      // map, route), [2] video, [3] audio, [4] URL, [5] description.
      bool[] enableMenu = AdvertisementManager.getEnabled(exposedObject);

      this.contextMenuItemNavigation.Enabled = enableMenu[1];
      this.contextMenuItemMap.Enabled = enableMenu[1];
      this.contextMenuItemRouteMenu.Enabled = enableMenu[1];
      this.contextMenuItemVideo.Enabled = enableMenu[2];
      this.contextMenuItemAudio.Enabled = enableMenu[3];
      this.contextMenuItemBrowseURL.Enabled = enableMenu[4];
      this.contextMenuItemDescription.Enabled = enableMenu[5];
      this.contextMenuItemCall.Enabled = enableMenu[0];
    }

    /// <summary>
    /// Any mouse release on the form is taken as the context menu having closed, and the hide
    /// conditions are re-checked.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      this.notifyToCheckExposedObjectsHideConditionAfterContextMenuClosed();
      base.OnMouseUp(e);
    }

    private void contextMenu_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      char ch = e.KeyChar;
      // Only Enter is handled; it closes the menu state if open and otherwise opens the menu.
      if (ch != '\r')
      {
        // Ignore all other keys:
        return;
      }
      if (this.isContextMenuOpened == true)
      {
        this.notifyToCheckExposedObjectsHideConditionAfterContextMenuClosed();
      }
      else
      {
        this.isContextMenuOpened = true;
        // Opens the menu at the form's top-left corner. The flag is set first so a timer firing
        // meanwhile cannot close the box.
        this.resultListContextMenu.Show(this, new System.Drawing.Point(0, 0));
      }
    }

    /// <summary>
    /// Closes the box and returns the current screen to its previous screen.
    /// </summary>
    protected void menuItemBack_Click(System.Object sender, System.EventArgs e)
    {
      this.closeMessage();
      MainFSM.getInstance().CurrentScreenManager.screen.BackToPrevScreen();
    }

    protected void menuItemCloseContextMenu_Click(System.Object sender, System.EventArgs e)
    {
      this.notifyToCheckExposedObjectsHideConditionAfterContextMenuClosed();
    }

    /// <summary>
    /// Each action item stores an AmazeDataObject with the numeric event type as a string and the
    /// first exposed object as an Advertisement, then closes the box.
    /// </summary>
    private void contextMenuItemCall_Click(Object sender, EventArgs e)
    {
      // Wneh returned mext time it will send to main mapmb wiith call option:
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.CALL_EVENT_TYPE).ToString(),
                                                                    (Advertisement)exposedObjects[0]);
      this.closeMessage();
    }
    private void contextMenuItemPlayVideo_Click(Object sender, EventArgs e)
    {
      // Wneh returned mext time it will send to main mapmb wiith play video option:
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.PLAYVIDEO_EVENT_TYPE).ToString(),
                                                                    (Advertisement)exposedObjects[0]);
      this.closeMessage();
    }
    private void contextMenuItemPlaySound_Click(Object sender, EventArgs e)
    {
      // Wneh returned mext time it will send to main mapmb wiith play audio option:
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.PLAYAUDIO_EVENT_TYPE).ToString(),
                                                                    (Advertisement)exposedObjects[0]);
      this.closeMessage();
    }
    private void contextMenuItemBrowseURL_Click(Object sender, EventArgs e)
    {

      // Wneh returned mext time it will send to main mapmb wiith browse URL option:
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.BROWSEURL_EVENT_TYPE).ToString(),
                                                                    (Advertisement)exposedObjects[0]);

      this.closeMessage();
    }
    private void contextMenuItemViewDescription_Click(Object sender, EventArgs e)
    {

      // Wneh returned mext time it will send to main mapmb wiith view description option:
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.VIEWDETAILS_EVENT_TYPE).ToString(),
                                                                    (Advertisement)exposedObjects[0]);

      this.closeMessage();
    }

    private void contextMenuItemLastMap_Click(Object sender, EventArgs e)
    {
      // Reports the map action for the advertisement, then passes its coordinate as a GeoItem with
      // no description set.
      Advertisement exposedObject = (Advertisement)exposedObjects[0];
      AdvertisementManager.mapReportAction(exposedObject);
      GeoItem geoItemCoordinate = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.GPSORSEARCHTEMP_EVENT_TYPE).ToString(),
                                                                    (GeoItem)geoItemCoordinate);
      this.closeMessage();

    }

    private void contextMenuItemSrcPoint_Click(Object sender, EventArgs e)
    {
      // The chosen source is stored in the shared DataManager as well as in the action object.
      DataManager dataManager = MainFSM.getInstance().m_dataManager;
      dataManager.sourceGeoItem = this.getSelectedGeoItem(Consts.whatSelectedItem.SOURCE);
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.SELECT_SOURCE_FOR_ROUTE_EVENT_TYPE).ToString(),
                                                                    (GeoItem)dataManager.sourceGeoItem);
      this.closeMessage();
    }

    private void contextMenuItemDstPoint_Click(Object sender, EventArgs e)
    {
      Advertisement exposedObject = (Advertisement)exposedObjects[0];
      DataManager dataManager = MainFSM.getInstance().m_dataManager;
      ReportManager reportManager = (ReportManager)dataManager.reportManager;
      // Records a browse report for the advertisement in search-ad view mode before setting the
      // route destination.
      reportManager.memorizeBrowseReportItem(new string[] { exposedObject.getField(24), System.Convert.ToString((int)Consts.modeItemView.SEARCH_AD), System.Convert.ToString((int)Consts.reportItemType.AD_BROWSE) });

      // The destination is stored in the shared DataManager and in the action object.
      dataManager.destGeoItem = this.getSelectedGeoItem(Consts.whatSelectedItem.DESTINATION);
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.SELECT_FOR_ROUTE_EVENT_TYPE).ToString(),
                                                                    (GeoItem)dataManager.destGeoItem);
      this.closeMessage();
    }

    private void contextMenuItemRealNav_Click(Object sender, EventArgs e)
    {
      Advertisement exposedObject = (Advertisement)exposedObjects[0];
      DataManager dataManager = MainFSM.getInstance().m_dataManager;

      ReportManager reportManager = (ReportManager)dataManager.reportManager;
      reportManager.memorizeBrowseReportItem(new string[] { exposedObject.getField(24), System.Convert.ToString((int)Consts.modeItemView.SEARCH_AD), System.Convert.ToString((int)Consts.reportItemType.AD_BROWSE) });

      // Navigation uses the same report as the destination item, but the GeoItem has no
      // description key.
      dataManager.destGeoItem = this.getSelectedGeoItem(Consts.whatSelectedItem.NO_MATTER);
      this.actionDataObject = new AmazeDataObject(
                                                                    ((int)AmazeEventType.NAVIGATETO_EVENT_TYPE).ToString(),
                                                                    (GeoItem)dataManager.destGeoItem);
      this.closeMessage();
    }
    /// <summary>
    /// Builds a GeoItem at the first advertisement's coordinate, with a description key chosen by
    /// purpose. NO_MATTER and unlisted values leave the description unset. A null first entry
    /// returns an empty GeoItem.
    /// </summary>
    private GeoItem getSelectedGeoItem(Consts.whatSelectedItem whatSelectedItem)
    {
      GeoItem geoItem = new GeoItem();
      Advertisement exposedObject = (Advertisement)exposedObjects[0];
      if (exposedObject != null)
      {
        geoItem.setCoordinate(exposedObject.getCoordinate());

        switch (whatSelectedItem)
        {
          case Consts.whatSelectedItem.DESTINATION:
            geoItem.setSystemObjectDescription("TRouteDstFromAdvertise");
            break;
          case Consts.whatSelectedItem.SOURCE:
            geoItem.setSystemObjectDescription("TRouteSrcFromAdvertise");
            break;
          case Consts.whatSelectedItem.WEATHER:
            geoItem.setSystemObjectDescription("TWeatherFromAdvertise");
            break;
        }
      }
      return geoItem;
    }
  }
}
