/*
 * Gives Windows Forms screens a shared set of helpers that create, find and update controls by
 * their index. A control sits either directly on the form or inside an LnContainer child, and that
 * container is itself found by its index in the form's Controls. Builder overloads pack control
 * settings into an ArrayList laid out by ControlProperties. addControlToScreen turns that list
 * into a positioned control plus an optional caption label, mirroring placement for right-to-left
 * languages. The static layout sizes come from ClientSize in recalculateSizeDependantVariables,
 * which init reaches through InitializeComponent, so init must run before any add call. Most
 * setters re-run themselves on the UI thread through Invoke, messages go into one static queue,
 * and key handling moves focus between form controls and container items.
 */
namespace com.renvavo.amaze.screens
{
  using System;
  using System.Collections;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Windows.Forms;
  using com.renvavo.amaze.dataitems;
  using com.renvavo.amaze.engine;
  using com.renvavo.amaze.multimedia.image;
  using com.renvavo.amaze.tbt;
  using com.renvavo.amaze.uiitems;
  using com.renvavo.infra.location.api;

  using com.renvavo.infra.ui;
  using com.renvavo.util;

  /*
   * This is the empty screen, parent of all other screens.
   */
  public class LNScreen : Form
  {
    /// <summary>
    /// Shared by every screen because it is static; init creates it on the first call and later
    /// calls keep the same list. addToMessageQueue appends to the end and insertToMessageQueue puts
    /// an item at the front, so the front-inserted item is ahead of all earlier ones.
    /// </summary>
    public static ArrayList messageQueue = null;

    /// <summary>
    /// Created by the first getMeasureGraph call and reused by later calls as the measuring
    /// surface.
    /// </summary>
    public Graphics measureGraphics;
    /// <summary>
    /// Backing surface for measureGraphics; the Dispose override releases the two together when the
    /// form is disposed.
    /// </summary>
    private Bitmap measureBitmap;
    /// <summary>
    /// Multiplier on an icon's height that gives the minimum height of a menu item in
    /// addMenuItemWithIconToContainer; for example, a 30 pixel icon makes the item at least
    /// (int)(1.2 * 30) = 36 pixels high.
    /// </summary>
    public const float MENU_ITEM_PADDING_PERCENT = 1.2f;
    
    /// <summary>
    /// removeFloatingMessage compares its Id with the requested id to decide whether the open
    /// floating box can be closed at once or the id must be queued for deletion.
    /// </summary>
    public static MessageItem messageCurrentDisplayed = null; //for advertisement messages

    /// <summary>
    /// The Standard layout values below are static, so all screens share them; each call to
    /// recalculateSizeDependantVariables overwrites them from the calling screen's ClientSize, and
    /// the most recent caller's values stay in effect.
    /// </summary>
    public static int StandardLabelToFieldYOffset = 0;
    public static int StandardLabelWidth = 0;
    /// <summary>
    /// Gap between stacked controls; getControlHeight adds it when asked for spacing, and it is
    /// part of both StandardYOffset and StandardButtonYOffset.
    /// </summary>
    public static int StandardControlVerticalSpacing = 10;
    public static int StandardCheckBoxToLabelHorizSpacing = 5;
    public static int StandardControlHeight = 0;
    public static int StandardYOffset = 0;
    public static int StandardXOffset = 0;
    public static int StandardXRowStart = 0;
    public static int StandardXListStart = 0;
    public static int StandardControlWidth = 0;
    
    public static int StandardControlXStart = 0;
    public static int StandardControlYStart = 0;
    public static int StandardButtonYOffset = 0;

    /// <summary>
    /// Returns the title's top edge, which setStartPoint resets to 0; addTitle uses it as the Y of
    /// the title label.
    /// </summary>
    public int getStartPointY()
    {
      return StartPointY;
    }

    public static int DEFAULT_MESSAGE_FLOATING_TIME_IN_MILLISECONDS = 2000;
    public static int DEFAULT_MESSAGE_FLOATING_TIME_IN_SECONDS = 2;
    public static int FOREVER_MESSAGE_DURATION = -1;
    public static long lastAdvertisementDistanceCheckInMilliSeconds = 0;

    /// <summary>
    /// Slot positions in the ArrayList built by the add methods, in this order: control type,
    /// caption text, location as "x,y", size type as int, size as "w,h" or empty, anchor, tab
    /// index, style and name. The anchor slot is filled with 5, which is AnchorStyles.Top (1) plus
    /// AnchorStyles.Left (4).
    /// </summary>
    public enum ControlProperties
    {
      Type = 0,
      Label = 1,
      Location = 2,
      SizeType = 3,
      Size = 4,
      AnchorStyles = 5,
      TabIndex = 6,
      SpecificControlStyle = 7,
      Name = 8
    }

    /// <summary>
    /// ConvertTypeToSize maps each value to a concrete size; NonStandard and User_Defined yield 0x0
    /// there. addControlToScreen handles only Standard specially and reads every other value's size
    /// from the "w,h" string slot.
    /// </summary>
    public enum ControlSizeType
    {
      NonStandard = -1,
      Standard = 0,
      Maximize = 1,
      Medium = 2,
      Maximize_X = 3,
      Maximize_Y = 4,
      Medium_X = 5,
      Medium_Y = 6,
      Centre_X = 7,
      User_Defined = 8
    }

    /// <summary>
    /// The chosen value is stored in the control's Tag. The combo helpers cast Tag to this enum and
    /// go on only for ComboBox; a null or foreign Tag throws, and their catch blocks turn that into
    /// a silent no-op.
    /// </summary>
    public enum ControlTypes
    {
      Label = 1,
      TextBox = 2,
      ComboBox = 3,
      ListBox = 4,
      Button = 5,
      ListView = 6,
      TreeView = 7,
      LNLabel = 8,
      CheckBox = 9
    }

    /// <summary>
    /// Message box style of a setMessage call.
    /// </summary>
    public enum MSG_TYPE
    {
      ERROR = Consts.LNMB_STYLE_ERROR
    }

    /// <summary>
    /// Action ids a message button hands to LNScreenManager.handleResponseFromMessage.
    /// </summary>
    public enum MSG_ACTION
    {
      EXIT_APP = LNScreenManager.MESSAGE_RESP_HANDLE_TYPE_COMM_PROB_FORM_TERM
    }

    /// <summary>
    /// Starts at -1 and is pre-incremented by each input-control builder, so the first control gets
    /// tab index 0; labels are given -1 and do not consume a number.
    /// </summary>
    protected int nTabIndex = -1;
    public string Title
    {
      get { return title; }
      set { title = value; }
    }

    /// <summary>
    /// Number of one-pixel Label strips that addTitle stacks under the title; strip i takes
    /// Theme.TITLE_SEPARATOR_COLOR[i], so that array needs at least this many entries.
    /// </summary>
    public const int TITLE_SEPARATOR_WIDTH = 3;
    private String title;
    /// <summary>
    /// Top of the title, read through getStartPointY. The field below it holds the title height,
    /// 13% of the client height but never less than fontHeight + 2, and the progress bar is placed
    /// 3 pixels below that height.
    /// </summary>
    public int StartPointY;
    public int StartPointYTitleByClient;
    /// <summary>
    /// Set to 5% of the client width and subtracted from the maximized, medium and in-container
    /// widths. On a 240 pixel wide client it is 12.
    /// </summary>
    private static int xDistToScrollBar = 0;
    public static int menuHeight;
    public LNProgressBar progressBar;
    /// <summary>
    /// Slots of the two-element array that the control builders return: slot 1 holds the caption
    /// label's index and slot 0 the control's index. A slot stays -1 when that part was not
    /// created.
    /// </summary>
    public const int LABEL_INDEX_LOCATION = 1;
    public const int CONTROL_INDEX_LOCATION = 0;
    protected int Align;
    public LNImagePanel GpsStateIcon = null;
    public bool bProgressBarStarted;
    /// <summary>
    /// The four GPS images are static, so every screen shares them. addGpsImages loads them once
    /// and resetGPSImages disposes them so they can be reloaded.
    /// </summary>
    private static Image GpsImageGray = null;
    private static Image GpsImageGreen = null;
    private static Image GpsImageRed = null;
    private static Image GpsImageDemo = null;

    /// <summary>
    /// Disposes each loaded GPS image and nulls all four, so the next addGpsImages or
    /// getGpsImageWidth call loads them again and scales them for the current screen height.
    /// checkIfRebuildAndMemorizeSize calls this when the orientation flips.
    /// </summary>
    public static void resetGPSImages()
    {
      if (GpsImageGreen != null)
      {
        GpsImageGreen.Dispose();
      }
      GpsImageGreen = null;
      if (GpsImageGray != null)
      {
        GpsImageGray.Dispose();
      }
      GpsImageGray = null;
      if (GpsImageRed != null)
      {
        GpsImageRed.Dispose();
      }
      GpsImageRed = null;
      if (GpsImageDemo != null)
      {
        GpsImageDemo.Dispose();
      }
      GpsImageDemo = null;
    }

    /// <summary>
    /// LNScreen_Activated sets this to true; nothing in this class sets it back to false.
    /// </summary>
    public bool IsJustActivated
    {
      get { return isJustActivated; }
    }
    public LNScreenManager parentScreenManager;

    public LNLocationProvider.GpsStatuses LastGpsStatus
    {
      get { return lastGpsStatus; }
      set { lastGpsStatus = value; }
    }
    /// <summary>
    /// Chooses the image returned by getGPSCurrentImage; buildGpsPictureBox reloads it from the
    /// data manager, and UpdateGpsImage relies on whatever value callers have stored here.
    /// </summary>
    public LNLocationProvider.GpsStatuses lastGpsStatus = LNLocationProvider.GpsStatuses.GPS_UNDEFINED;
    public DataManager dataManager;
    public bool isJustActivated = true;
    public bool isFirstTimeEnteringScreen = true;
    /// <summary>
    /// A stored size of 0 here or in previousClientWidth means no size has been recorded yet, and
    /// the next resize check only records the current size.
    /// </summary>
    private int previousClientHeight = 0;
    public bool toRebuild = false;

    /// <summary>
    /// Taken from the height of the normal button image when static properties are first checked,
    /// and stays 0 if that image cannot be loaded. addButton forces every button to this height,
    /// and StandardButtonYOffset is built from it.
    /// </summary>
    public static int buttonHeight;
    /// <summary>
    /// Used as a 10 pixel vertical gap in getYLocationForButtonBottom, and also as a percentage
    /// when recalculateSizeDependantVariables derives StandardControlXStart, which is 10% of the
    /// width.
    /// </summary>
    public const int StandardFieldToButtonYOffset = 10 ;
    public const int LogoYOffset = 5;
    public const int StandardButtonWidth = 96;
    public const int StandardListBoxHeight = 60;
    public const int StartPointX = 4;
    public const int titlePrecent = 13;
    public const int LabelStartIndex = 5500;
    public const int X_LOCATION_OFFSET_FOR_CONTAINER = 0;
    /// <summary>
    /// Makes initStaticProperties run only once per process: the first screen to run
    /// InitializeComponent probes the platform, and later screens reuse the static results.
    /// </summary>
    private static bool isStaticPropertiesChecked = false;
    /// <summary>
    /// These flags keep the results of initStaticProperties' probes. isDropDownSupported decides
    /// whether combos can be editable and whether the dictionary entry fetched with key Othr is
    /// added to combo lists. isVirtualKeyboardSupported is read from InputDevice when the class is
    /// first used.
    /// </summary>
    public static bool isContextMenuSupported = true;
    public static bool isDropDownSupported = true;
    public static bool isVirtualKeyboardSupported = InputDevice.getInstance().VirtualKeyboardSupport;

    /// <summary>
    /// previousButtonIndex and nextButtonIndex are form-level control indexes that Up and Down move
    /// focus to when it leaves the first or last item of a container; -1 means there is no such
    /// button.
    /// </summary>
    public int previousButtonIndex = -1;
    public int nextButtonIndex = -1;
    /// <summary>
    /// Index of the title label among the form's Controls, -1 until addTitle runs. UpdateTitle only
    /// changes the text when it is set, and otherwise creates a new title.
    /// </summary>
    public int titleIndex = -1;
    public int staticsticsFieldIndex = -1;
    public const string NON_EMPTY_LABEL = "_";
    public static long prevMemoryStaticsicsUpdateInMilli = 0;
    /// <summary>
    /// The GPS icon is placed at x = gpsBoxStartLocationX and y = twice gpsBoxStartLocationY, and
    /// gpsBoxStartLocationY is 1% of the client height.
    /// </summary>
    public static int gpsBoxStartLocationY = 0;   
    public static int gpsBoxStartLocationX = 10;   
    private int previousClientWidth = 0;
    private bool isPrevOrientationPortrait = false;
    /// <summary>
    /// keyDown accepts a key only when more than theSameKeyPeriodInMsecs (500) have passed since
    /// the last accepted key. After a key accepted at tick 1000, a press at 1400 is dropped and a
    /// press at 1600 is handled.
    /// </summary>
    private int lastKeyTimeInMsecs;
    private int theSameKeyPeriodInMsecs = 500;

    public LNScreen()
    {
    }

    /// <summary>
    /// Must run before any control is added: it stores the data and screen managers, shows the form
    /// at the main form's bounds, then runs InitializeComponent. Bounds is set first because
    /// InitializeComponent reads ClientSize to compute the static layout sizes and the progress
    /// bar's position.
    /// </summary>
    public void init(MainFSM f, LNScreenManager screenManager)
    {
      // The returned instance is not kept; only the getInstance call itself takes effect here.
      InputDevice stam = InputDevice.getInstance();
      toRebuild = false;
      dataManager = f.m_dataManager;
      parentScreenManager = screenManager;
      // A failure to set Owner is only logged, and init carries on with the bounds and components.
      try
      {
        Owner = f;
      }
      catch (Exception ex)
      {
        f.println("setOwner done ex" + ex.Message);
      }
      // The phone shows every screen full size over the main form.
      StartPosition = FormStartPosition.Manual;
      Bounds = f.Bounds;

      InitializeComponent();

      // The queue is shared by all screens, so only the first init creates it.
      if (messageQueue == null)
      {
        messageQueue = new ArrayList();
      }
    }

    public delegate void runDisposeCallback();
    /// <summary>
    /// base.Dispose() goes through the Dispose(bool) override below, which releases the measuring
    /// bitmap and graphics. When called from another thread, the call is re-run on the form's
    /// thread first.
    /// </summary>
    public void runDispose()
    {
      if (this.InvokeRequired)
      {
        runDisposeCallback d = new runDisposeCallback(runDispose);
        Invoke(d);
        return;
      }
      base.Dispose();

    }

    public delegate void addMessageToScreenCallback(MessageItem messageItem);
    public delegate void MethodInvoker();
    public delegate void SetCommNotifyCallback(ParsedResponse response);
    public delegate void SetEnabledCallback();
    public delegate void SetUpdateNotifyCallback(MainFSM.SCREENS screenId);

    public delegate void SetRebuildScreenCallback();
    /// <summary>
    /// Repaints only while the form is visible. Any exception, such as one from Invoke on a
    /// disposed form, is swallowed, so a call on a closed screen has no effect.
    /// </summary>
    public virtual void UpdateNotify()
    {
      try
      {
        if (this.InvokeRequired)
        {
          SetRebuildScreenCallback d = new SetRebuildScreenCallback(UpdateNotify);
          this.Invoke(d);
        }
        else
        {
          if (this.Visible)
          {
            Refresh();
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Parses "x,y" as produced by the builders; "12,40" gives (12, 40) and an empty string gives
    /// the origin. A string without a comma throws, because the second split element is missing.
    /// </summary>
    private Point ConvertFromStringToPoint(String strPoint)
    {
      if (strPoint.Length == 0)
      {
        return new Point(0, 0);
      }
      string[] split = strPoint.Split(',');
      return new Point(int.Parse(split[0]), int.Parse(split[1]));
    }

    /// <summary>
    /// Parses "w,h" the same way. GetControlSize returns an empty string for Standard, which gives
    /// 0x0 here, but the add paths check for Standard before they ever read this slot.
    /// </summary>
    private Size ConvertFromStringToSize(String strSize)
    {
      if (strSize.Length == 0)
      {
        return new Size(0, 0);
      }
      string[] split = strSize.Split(',');
      return new Size(int.Parse(split[0]), int.Parse(split[1]));
    }

    public delegate void SetVisibleCallback();
    /// <summary>
    /// Besides showing the form, it is brought to the front and OnActivated is raised by hand, so
    /// LNScreen_Activated and the screen manager's postActivateScreen run. Exceptions are
    /// swallowed.
    /// </summary>
    public void commVisible()
    {
      try
      {
        if (this.InvokeRequired)
        {
          SetVisibleCallback d = new SetVisibleCallback(commVisible);
          this.Invoke(d);
        }
        else
        {
          Visible = true;
          // Shown again over the other screens, as a phone shows a form.
          BringToFront();
          // A phone activates the form it shows; Mono without a window manager does not.
          OnActivated(EventArgs.Empty);
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Looks up the control by index; an index with no control gives null, and the overload below
    /// then does nothing.
    /// </summary>
    public void SetVisibleControl(int indexControl, bool bVisible, int containerIndex)
    {
      Control control = getControl(indexControl, containerIndex);
      SetVisibleControl(control, bVisible);
    }

    private delegate bool GetVisibilityControlCallback(Control control);
    /// <summary>
    /// A null control counts as not visible. When the control belongs to another thread, the check
    /// is re-run through the form's Invoke and the boxed result is unboxed.
    /// </summary>
    public bool isVisible(Control control) {
      if (control == null) {
        return false;
      }
      if (control.InvokeRequired) {
        GetVisibilityControlCallback d = new GetVisibilityControlCallback(isVisible);
        return (bool)Invoke(d, new object[] { control });
      }
      return control.Visible;
    }

    private delegate void SetVisibleControlCallback(Control control, bool bEnable);
    /// <summary>
    /// A null control is ignored; otherwise Visible is set on the control's UI thread.
    /// </summary>
    public void SetVisibleControl(Control control, bool bVisible)
    {
      if (control == null)
      {
        return;
      }
      if (control.InvokeRequired)
      {
        SetVisibleControlCallback d = new SetVisibleControlCallback(SetVisibleControl);
        Invoke(d, new object[] { control, bVisible });
      }
      else
      {
        control.Visible = bVisible;
      }
    }

    private delegate void SetEnableControlCallback(Control control, bool bEnable, int containerIndex);
    /// <summary>
    /// containerIndex is not used to find the control; it is only passed along when the call is
    /// moved to the UI thread.
    /// </summary>
    public void SetEnabledControl(Control control, bool bEnable, int containerIndex)
    {
      if (control == null)
      {
        return;
      }
      if (control.InvokeRequired)
      {
        SetEnableControlCallback d = new SetEnableControlCallback(SetEnabledControl);
        Invoke(d, new object[] { control, bEnable, containerIndex });
      }
      else
      {
        control.Enabled = bEnable;
      }
    }
    /// <summary>
    /// Resolves the index first, so an index with no control is a silent no-op.
    /// </summary>
    public void SetEnabledControl(int indexControl, bool bEnable, int containerIndex)
    {
      Control control = getControl(indexControl, containerIndex);
      SetEnabledControl(control, bEnable, containerIndex);
    }

    public void SetFocusControl(int indexControl, int containerIndex)
    {
      Control control = getControl(indexControl, containerIndex);
      SetFocusControl(control);
    }

    private delegate void SetFocusControlCallback(Control control);
    /// <summary>
    /// A null control is ignored; Focus is always called on the UI thread.
    /// </summary>
    public void SetFocusControl(Control control)
    {
      if (control == null)
      {
        return;
      }
      if (control.InvokeRequired)
      {
        SetFocusControlCallback d = new SetFocusControlCallback(SetFocusControl);
        Invoke(d, new object[] {  control });
      }
      else
      {
        control.Focus();
      }
    }

    private delegate void StartProgressBarCallback();
    /// <summary>
    /// Starts the bar only when it is hidden, so repeated calls do not restart it. The flag is set
    /// to true after Invoke returns, as well as inside the re-run call. If progressBar is null, the
    /// exception is swallowed and the flag keeps its old value.
    /// </summary>
    public void StartProgressBar() 
    {
      try
      {
        if (InvokeRequired)
        {
          StartProgressBarCallback d = new StartProgressBarCallback(StartProgressBar);
          Invoke(d);
        }
        else
        {
          if (!progressBar.Visible)
          {
            progressBar.Start();
          }
        }
        bProgressBarStarted = true;
      }
      catch (Exception)
      {
      }
    }

    private delegate void StopProgressBarCallback();
    /// <summary>
    /// The mirror of StartProgressBar: the bar is stopped only while it is visible, then the flag
    /// is cleared. A null bar leaves the flag unchanged.
    /// </summary>
    public void StopProgressBar()
    {
      try
      {
        if (InvokeRequired)
        {
          StopProgressBarCallback d = new StopProgressBarCallback(StopProgressBar);
          Invoke(d);
        }
        else
        {
          if (progressBar.Visible)
          {
            progressBar.Stop();
          }
        }
        bProgressBarStarted = false;
      }
      catch (Exception)
      {
      }
    }

    private delegate void UpdateGpsImageCallBack();
    /// <summary>
    /// Puts the image for lastGpsStatus on the icon, repaints it and sets Animate. GpsImageNotify
    /// clears Animate again after one more refresh. A screen without a GPS icon ignores the call.
    /// </summary>
    public void UpdateGpsImage()
    {
      try
      {
        if (GpsStateIcon == null)
        {
          return;
        }
        if (GpsStateIcon.InvokeRequired)
        {
          UpdateGpsImageCallBack d = new UpdateGpsImageCallBack(UpdateGpsImage);
          Invoke(d);
        }
        else
        {
          GpsStateIcon.OnTopImage = getGPSCurrentImage();
          GpsStateIcon.Refresh();
          GpsStateIcon.Animate = true;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Chooses the image by status, in this order: red for no satellites, green for OK, demo for
    /// demo. Any other status, or a matching image that is not loaded, falls back to gray. For
    /// example, GPS_OK with the green image not loaded gives gray. Null is returned only when gray
    /// is not loaded either.
    /// </summary>
    private Image getGPSCurrentImage()
    {
      if (lastGpsStatus == LNLocationProvider.GpsStatuses.GPS_NO_SATTELITES && GpsImageRed != null)
      {
        return GpsImageRed;
      }
      else if (lastGpsStatus == LNLocationProvider.GpsStatuses.GPS_OK && GpsImageGreen != null)
      {
        return GpsImageGreen;
      }
      else if (lastGpsStatus == LNLocationProvider.GpsStatuses.GPS_DEMO_OK && GpsImageDemo != null)
      {
        return GpsImageDemo;
      }
      else if (GpsImageGray != null)
      {
        return GpsImageGray;
      }
      return null;
    }

    private delegate void GpsImageNotifyCallBack();
    /// <summary>
    /// Acts only after UpdateGpsImage has set Animate: it repaints once and clears the flag, so
    /// later notifications do nothing until the next image update.
    /// </summary>
    public void GpsImageNotify()
    {
      try
      {
        if (GpsStateIcon == null)
        {
          return;
        }
        if (GpsStateIcon.InvokeRequired)
        {
          GpsImageNotifyCallBack d = new GpsImageNotifyCallBack(GpsImageNotify);
          Invoke(d);
        }
        else
        {
          if (GpsStateIcon.Animate)
          {
            GpsStateIcon.Refresh();
            GpsStateIcon.Animate = false;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Fills the combo without forcing the first item, so the selection comes from the item whose
    /// object matches data's own object.
    /// </summary>
    public void SetComboItemContent(int controlIndex, string strLabel, AmazeDataObject data, int containerIndex)
    {
      SetComboItemContent(controlIndex, strLabel, data, false, containerIndex);
    }

    public void SetComboItemContent(int controlIndex, AmazeDataObject data, bool selectFirst, int containerIndex)
    {
      SetComboItemContent(controlIndex, null, data, selectFirst, containerIndex);
    }

    private delegate void SetComboDefaultObjectCallback(int indexControl, int containerIndex, string data, bool selectFirstIfNoMatch);
    /// <summary>
    /// Selects the first item whose display string equals dataDisplay. With no match,
    /// selectFirstIfNoMatch picks item 0; on an empty combo that throws and is swallowed. Without
    /// that flag the selection is cleared to -1. Only controls tagged as ComboBox are touched.
    /// </summary>
    public void SetComboDefaultDataObject(int controlIndex, int containerIndex, string dataDisplay, bool selectFirstIfNoMatch)
    {
      Control control = getControl(controlIndex, containerIndex);
      if (control == null)
      {
        return;
      }
      LNComboBox combo = null;

      try
      {
        if ((ControlTypes)control.Tag == ControlTypes.ComboBox)
        {
          combo = (LNComboBox)control;
          if (combo == null)
          {
            return;
          }
        }
        else
        {
          return;
        }

        // The call is re-run on the form's thread with the same four arguments, and then this call
        // returns.
        if (combo.InvokeRequired)
        {
          SetComboDefaultObjectCallback d = new SetComboDefaultObjectCallback(SetComboDefaultDataObject);
          this.Invoke(d, new object[] { controlIndex, containerIndex, dataDisplay, selectFirstIfNoMatch });
          return;
        }
        else
        {
          int dataObjectIndex = -1;
          // BeginUpdate and EndUpdate hold back repainting while the items are scanned and the
          // selection changes.
          combo.BeginUpdate();
          int itemsCount = combo.Items.Count;
          for (int i = 0; i < itemsCount; i++)
          {
            if (((AmazeDataObject)combo.Items[i]).getString().Equals(dataDisplay))
            {
              dataObjectIndex = i;
              break;
            }
          }

          if (dataObjectIndex == -1 &&
              selectFirstIfNoMatch == true)
          {
            combo.SelectedIndex = 0;
          }
          else
          {
            combo.SelectedIndex = dataObjectIndex;
          }

          combo.EndUpdate();
          return;
        }

      }
      catch (Exception)
      {
      }
    }

    //only adding the data content, without affect the other items.
    public void SetComboInsertItemToContent(Control control, AmazeDataObject data)
    {
      if (control == null)
      {
        return;
      }

      LNComboBox combo = null;

      try
      {
        if ((ControlTypes)control.Tag == ControlTypes.ComboBox)
        {
          combo = (LNComboBox)control;
          if (combo == null)
          {
            return;
          }
        }
        else
        {
          return;
        }

        {
          combo.BeginUpdate();
          if (data != null)
          {
            if (combo.Items.Count == 1)
            {
              combo.Items.Add(data);
            }
            else
            {
              if (!(((AmazeDataObject)combo.Items[1]).getObject() is GeoItem))
              {
                combo.Items.RemoveAt(1);
              }
              combo.Items.Insert(1, data);
            }

            combo.SelectedIndex = 1;
          }
          else
          {
            // With null data, the combo goes back to its previous selection, or to no selection
            // when it holds only one item.
            if (combo.Items.Count == 1)
            {
              combo.SelectedIndex = -1;
            }
            else
            {
              combo.SelectedIndex = combo.PreviousSelectedIndex;
            }
          }
          combo.EndUpdate();

          return;
        }
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Matches by reference on getObject and removes only the first match. A removal also clears
    /// SelectedIndex and PreviousSelectedIndex. When nothing matches, items and selection stay as
    /// they were.
    /// </summary>
    public void RemoveComboItemByObject(Control control, object objectToRemove)
    {
      if (control == null)
      {
        return;
      }

      LNComboBox combo = null;

      try
      {
        if ((ControlTypes)control.Tag == ControlTypes.ComboBox)
        {
          combo = (LNComboBox)control;
          if (combo == null)
          {
            return;
          }
        }
        else
        {
          return;
        }

        combo.BeginUpdate();
        int itemsCount = 0;
        if (combo.Items != null)
        {
          itemsCount = combo.Items.Count;
        }

        int itemIndexToRemove = -1;
        for (int i = 0; i < itemsCount; i++)
        {
          AmazeDataObject itemI = ((AmazeDataObject)combo.Items[i]);
          if (itemI != null && itemI.getObject() == objectToRemove)
          {
            itemIndexToRemove = i;
            break;
          }
        }
        if (itemIndexToRemove != -1)
        {
          combo.Items.RemoveAt(itemIndexToRemove);
          combo.SelectedIndex = -1;
          combo.PreviousSelectedIndex = -1;
        }
        combo.EndUpdate();
      }
      catch (Exception)
      {
      }
    }

    private delegate void SetComboDataCallback(int controlIndex, string strLabel, AmazeDataObject data, int containerIndex);

    /// <summary>
    /// Rebuilds the items from data: clears the list and adds the entry fetched with key Othr first
    /// when the combo accepts free text but drop-downs are unsupported. It then adds data's items
    /// and selects the one whose object equals data's own object. With selectFirst, item 0 is
    /// selected instead, provided data has items; null data with selectFirst throws after the
    /// clear, and the exception is swallowed.
    /// </summary>
    private void SetComboItemContent(int controlIndex, String strLabel, AmazeDataObject data, bool selectFirst, int containerIndex)
    {
      Control control = getControl(controlIndex, containerIndex);
      if (control == null)
      {
        return;
      }

      LNComboBox combo = null;
      int selectedIndex = -1;
      int itemAddedIndex = -1;

      try
      {
        if ((ControlTypes)control.Tag == ControlTypes.ComboBox)
        {
          combo = (LNComboBox)control;
          if (combo == null)
          {
            return;
          }
        }
        else
        {
          return;
        }

        // From another thread the call is handed to the public four-argument overload, which
        // passes selectFirst as false.
        if (combo.InvokeRequired)
        {
          SetComboDataCallback d = new SetComboDataCallback(SetComboItemContent);
          this.Invoke(d, new object[] { controlIndex, strLabel, data, containerIndex });
          return;
        }
        else
        {
          {
            combo.Items.Clear();
            if (data != null)
            {
              bool addOtherString = false;
              if (!isDropDownSupported && combo.SupportFreeText)
              {
                // While this entry sits at index 0, data items whose string equals the same Othr
                // text are skipped, so that text is not listed twice.
                combo.Items.Add(new AmazeDataObject(AmazeDictionary.get("Othr", AmazeDictionary.get("Othr"))));
                addOtherString = true;
              }
              if (data.Length() > 0)
              {
                for (int i = 0; i < data.Length(); i++)
                {
                  //if the data already has "Other" show it by the original name given by the user.
                  if (!addOtherString || (addOtherString && (!data.get(i).getString().Equals(AmazeDictionary.get("Othr")))))
                  {
                    itemAddedIndex = combo.Items.Add(data.get(i));
                  }
                  // Compares each item's object with the object held by data itself, so data acts
                  // both as the list and as the current value.
                  if (data.get(i).getObject().Equals(data.getObject()))
                  {
                    selectedIndex = itemAddedIndex;
                  }
                }
              }
            }
            else if (!isDropDownSupported && combo.SupportFreeText)
            {
              combo.Items.Add(new AmazeDataObject(AmazeDictionary.get("Othr"), AmazeDictionary.get("Othr")));
            }

            // selectFirst takes precedence over the match search; when data is empty,
            // SelectedIndex keeps whatever the cleared list gives it.
            if (selectFirst)
            {
              if (data.Length() > 0)
              {
                combo.SelectedIndex = 0;
              }
            }
            else
            {
              combo.SelectedIndex = selectedIndex;

            }

            //when the data does not match the items (for an editable combo) the text is set manually.
            if (selectedIndex == -1 &&
                combo.DropDownStyle == ComboBoxStyle.DropDown &&
                data != null && StringUtils.isEmpty(data.getString()))
            {
              combo.Text = "";
            }
            else if (selectedIndex == -1 &&
                     data != null && data.getString() != null &&
                     !data.getString().Equals(AmazeDictionary.get("Othr")))
            {
              combo.Text = data.getString();
            }
          }
          return;
        }

      }
      catch (Exception)
      {
      }
    }

    private delegate void SetStrComboSelectItemCallback(int controlIndex, string value, int containerIndex);
    /// <summary>
    /// Selects by ToString equality and clears the selection when nothing matches. A control that
    /// is not an LNComboBox makes the cast throw, and the exception is swallowed.
    /// </summary>
    public void SetStrComboSelectItem(int controlIndex, string selectedString, int containerIndex)
    {
      try
      {
        Control control = getControl(controlIndex, containerIndex);
        if (control == null)
        {
          return;
        }

        if (this.InvokeRequired)
        {
          SetStrComboSelectItemCallback d = new SetStrComboSelectItemCallback(SetStrComboSelectItem);
          Invoke(d, new object[] { controlIndex, selectedString, containerIndex });
        }
        else
        {
          LNComboBox combo = (LNComboBox)control;
          if (combo == null)
          {
            return;
          }
          int indexToSelect = -1;
          for (int i = 0; i < combo.Items.Count; i++)
          {
            if (combo.Items[i].ToString().Equals(selectedString))
            {
              indexToSelect = i;
              break;
            }
          }
          combo.SelectedIndex = indexToSelect;
        }

      }
      catch (Exception)
      {
      }
    }

    private delegate void UpdateStrComboDataCallback(int controlIndex, string[] str, int containerIndex);
    /// <summary>
    /// Replaces the items with plain strings and clears the text; a null array leaves the combo
    /// empty. Because these items are strings, getItemContent wraps the selected one in a new
    /// AmazeDataObject.
    /// </summary>
    public void UpdateStrComboData(int controlIndex, string[] ports, int containerIndex)
    {
      try
      {
        Control control = getControl(controlIndex , containerIndex);
        if (control == null)
        {
          return;
        }
        LNComboBox combo = (LNComboBox)control;
        if (combo == null)
        {
          return;
        }
        if (combo.InvokeRequired)
        {
          UpdateStrComboDataCallback d = new UpdateStrComboDataCallback(UpdateStrComboData);
          Invoke(d, new object[] { controlIndex, ports, containerIndex });
        }
        else
        {
          combo.BeginUpdate();
          combo.Items.Clear();
          combo.Text = "";
          if (ports != null)
          {
            for (int i = 0; i < ports.Length; i++)
            {
              combo.Items.Add(ports[i]);
            }
          }
          combo.EndUpdate();
        }
      }
      catch (Exception)
      {
      }
    }

    private delegate void SetComboUnSelectCallback(int controlIndex, int containerIndex);
    /// <summary>
    /// Clears both the selection and PreviousSelectedIndex, and empties the text of an editable
    /// (DropDown) combo, since its text would otherwise stay after the selection is cleared.
    /// </summary>
    public void SetComboUnSelect(int controlIndex, int containerIndex)
    {
      try
      {
        Control control = getControl(controlIndex, containerIndex);
        if (control == null)
        {
          return;
        }
        LNComboBox combo = (LNComboBox)control;
        if (combo == null)
        {
          return;
        }
        if (combo.InvokeRequired)
        {
          SetComboUnSelectCallback d = new SetComboUnSelectCallback(SetComboUnSelect);
          Invoke(d, new object[] { controlIndex, containerIndex });
        }
        else
        {
          combo.SelectedIndex = -1;
          combo.PreviousSelectedIndex = -1;
          if (combo.DropDownStyle == ComboBoxStyle.DropDown)
          {
            combo.Text = "";
          }
        }
      }
      catch (Exception)
      {
      }
    }

    private delegate void UpdateMenuItemTextCallback(MenuItem item, string text);
    /// <summary>
    /// Sets the text on the form's thread; a null item throws there.
    /// </summary>
    public void updateMenuItemText(MenuItem item, string text)
    {
      if (this.InvokeRequired)
      {
        UpdateMenuItemTextCallback d = new UpdateMenuItemTextCallback(updateMenuItemText);
        Invoke(d, new object[] { item, text });
        return;
      }
      else
      {
        item.Text = text;
      }

    }

    /// <summary>
    /// Passing Consts.NO_CONTAINER_INDEX makes getControl search the form's own Controls.
    /// </summary>
    public void SetTextData(int indexControl, string text)
    {
      SetTextData(null, indexControl, text, Consts.NO_CONTAINER_INDEX);
    }
    public void SetTextData(int indexControl, string text, int containerIndex)
    {
      SetTextData(null, indexControl, text, containerIndex);
    }

    private delegate void SetTextDataInContainterCallback(string labelText, int indexControl, string text, int containerIndex);
    /// <summary>
    /// Sets the text, and for an LnSelectedLabel that is not fixed-size it also recomputes the
    /// height for the label's current width. Three wrapped lines with an 18 pixel line height give
    /// a 54 pixel high label. labelText is only passed along when the call is moved to the UI
    /// thread.
    /// </summary>
    public void SetTextData(string labelText, int indexControl, string text, int containerIndex)
    {
      if (this.InvokeRequired)
      {
        SetTextDataInContainterCallback d = new SetTextDataInContainterCallback(SetTextData);
        this.Invoke(d, new object[] { labelText, indexControl, text, containerIndex });
      }
      else
      {
        {
          Control control = getControl(indexControl, containerIndex);
          if (control == null)
          {
            return;
          }
          control.Text = text;
          if (control is LnSelectedLabel)
          {
            LnSelectedLabel conAsSelectedLabel = (LnSelectedLabel)control;
            if (!conAsSelectedLabel.IsFixedSize)
            {
              int verticalHight = getTextHeight(conAsSelectedLabel.Font, text, conAsSelectedLabel.Size.Width);
              conAsSelectedLabel.Size = new Size(conAsSelectedLabel.Size.Width, verticalHight);
            }
          }
          control.Refresh();
        }
      }
    }

    private delegate void SetTextDataCallback(int indexControl, string text);
    /// <summary>
    /// Works only on the form's direct children. From another thread, the call is handed to the
    /// two-argument SetTextData overload, which looks the control up through getControl.
    /// </summary>
    public void SetTextData(string labelText, int indexControl, string text)
    {
      if (this.InvokeRequired)
      {
        SetTextDataCallback d = new SetTextDataCallback(SetTextData);
        this.Invoke(d, new object[] { indexControl, text });
      }
      else
      {
        if (indexControl < 0 || indexControl > this.Controls.Count)
        {
          return;
        }
        if (this.Controls[indexControl] == null)
        {
          return;
        }
        this.Controls[indexControl].Text = text;
        this.Controls[indexControl].Refresh();
      }
    }

    /// <summary>
    /// Searches the form's own Controls.
    /// </summary>
    public Control getControl(int indexControl)
    {
      return getControl(indexControl, Consts.NO_CONTAINER_INDEX);
    }

    private delegate Control getControlCallback(int indexControl, int containerIndex);
    /// <summary>
    /// Resolves an index to a control and returns null for an index out of range. With a container
    /// index, the form child at that index is cast to LnContainer, so a child of another type
    /// throws InvalidCastException. The lookup always runs on the UI thread, and the result comes
    /// back through Invoke.
    /// </summary>
    public Control getControl(int indexControl, int containerIndex)
    {
      if (this.InvokeRequired)
      {
        getControlCallback d = new getControlCallback(getControl);
        return (Control)this.Invoke(d, new object[] { indexControl, containerIndex });
      }
      else
      {
        if (containerIndex == Consts.NO_CONTAINER_INDEX)
        {
          if (indexControl < 0 || indexControl >= this.Controls.Count)
          {
            return null;
          }
          return this.Controls[indexControl];
        }
        else
        {
          if (containerIndex < 0 || containerIndex >=
              this.Controls.Count)
          {
            return null;
          }
          LnContainer container = (LnContainer)this.Controls[containerIndex];
          if (indexControl < 0 || indexControl >= container.Controls.Count)
          {
            return null;
          }
          return container.Controls[indexControl];
        }
      }
    }

    private delegate Control getControlInContainerCallback(int indexControl, LnContainer container);
    /// <summary>
    /// Same lookup as above but with the container given as an object; a null container means the
    /// form itself.
    /// </summary>
    public Control getControl(int indexControl, LnContainer container)
    {
      if (this.InvokeRequired)
      {
        getControlInContainerCallback d = new getControlInContainerCallback(getControl);
        return (Control)this.Invoke(d, new object[] { indexControl, container });
      }
      else
      {
        if (container == null)
        {
          if (indexControl < 0 || indexControl >= this.Controls.Count)
          {
            return null;
          }
          return this.Controls[indexControl];
        }
        else
        {
          if (indexControl < 0 || indexControl >= container.Controls.Count)
          {
            return null;
          }
          return container.Controls[indexControl];
        }
      }
    }

    /// <summary>
    /// Both indexes must be zero or more; otherwise the result is 0 and no lookup is made.
    /// </summary>
    public int getControlHeight(int controlIndex, int containerIndex, bool withSpace)
    {
      int controlHight = 0;
      Control control = null;
      if (controlIndex >= 0 && containerIndex >= 0)
      {
        control = getControl(controlIndex, containerIndex);
        controlHight = getControlHeight(control, withSpace);
      }
      return controlHight;
    }

    /// <summary>
    /// The control's height, plus StandardControlVerticalSpacing when withSpace is true: a 23 pixel
    /// control gives 33. A null control gives 0.
    /// </summary>
    public int getControlHeight(Control control, bool withSpace)
    {
      if (control != null)
      {
        return control.Size.Height + (withSpace == true ? StandardControlVerticalSpacing : 0);
      }
      return 0;
    }

    /// <summary>
    /// Looks the control up on the form only. From another thread, the call is handed to the
    /// two-argument SetTextData overload.
    /// </summary>
    public void SetDrawTextData(int indexControl, string text)
    {
      Control control = getControl(indexControl);
      if (control == null)
      {
        return;
      }
      if (control.InvokeRequired)
      {
        SetTextDataCallback d = new SetTextDataCallback(SetTextData);
        Invoke(d, new object[] { indexControl, text });
      }
      else
      {
        control.Text = text;
        control.Refresh();
      }
    }

    //--------------------------------
    //      Add Input Controls       |
    //--------------------------------
    public int[] addComboBox(string Label, Point StartPoint, bool supportOtherText, int containerIndex)
    {
      return addComboBox(Label, StartPoint, ControlSizeType.Standard, supportOtherText, containerIndex);
    }


    /// <summary>
    /// Joins the caption and name as "Label#Name" so the overload below can split them. With an
    /// empty Name there is no '#', so no caption label and no control name result.
    /// </summary>
    public int[] addComboBox(string Name, string Label, Point StartPoint, ControlSizeType sizeType, bool supportOtherText, int containerIndex)
    {
      string strName = Label;
      if (!StringUtils.isEmpty(Name))
      {
        strName = strName + "#" + Name;
      }
      return addComboBox(strName, StartPoint, sizeType, supportOtherText, containerIndex);
    }

    /// <summary>
    /// Splits Label at the first '#': "City#cityCombo" gives the caption "City" and the control
    /// name "cityCombo". A label without '#' leaves both empty, so only the combo is created, with
    /// no caption label.
    /// </summary>
    public int[] addComboBox(string Label, Point StartPoint, ControlSizeType sizeType,
                                 bool supportOtherText, int containerIndex)
    {

      ArrayList arProperties = new ArrayList();
      string strProperty = "";
      string strNameParam = "";
      string strCaptionParam = "";
      string strName = "";

      if (!StringUtils.isEmpty(Label) && Label.IndexOf("#") >= 0)
      {
        strCaptionParam = Label.Substring(0, Label.IndexOf("#"));
        strName = Label.Substring(Label.IndexOf("#") + 1);
      }
      arProperties.Add(ControlTypes.ComboBox);
      arProperties.Add(strCaptionParam);
      strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);
      arProperties.Add((int)sizeType);

      // Non-Standard types get an explicit "w,h" size here; Standard gets an empty string and the
      // standard size later.
      strNameParam = GetControlSize(StartPoint, sizeType);
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(++nTabIndex);
      arProperties.Add("");
      arProperties.Add(strName);

      int[] addedControlsIndex = addComboBox(arProperties, supportOtherText, containerIndex);
      arProperties = null;
      return addedControlsIndex;
    }

    /// <summary>
    /// Creates the combo through the caption-less path, then fills it from dataObject, optionally
    /// selecting the first item.
    /// </summary>
    public int[] addComboBox(string Label, Point StartPoint, AmazeDataObject dataObject, bool selectFirst, bool supportOtherText, int containerIndex)
    {
      int[] addedControlIndexes = addComboBox(Label, StartPoint, supportOtherText, containerIndex);
      SetComboItemContent(addedControlIndexes[CONTROL_INDEX_LOCATION], dataObject, selectFirst, containerIndex);
      LNComboBox combo = (LNComboBox)getControl(addedControlIndexes[CONTROL_INDEX_LOCATION], containerIndex);

      return addedControlIndexes;
    }

    public int addButton(string Name, Point StartPoint, int containerIndex)
    {
      return addButton(Name, StartPoint, ControlSizeType.Centre_X, null, containerIndex);
    }

    /// <summary>
    /// The handler is attached after the button is added, by looking it up at the returned index in
    /// the same collection that the button went into.
    /// </summary>
    public int addButton(string Name, Point StartPoint, ControlSizeType sizeType, EventHandler handler, int containerIndex)
    {
      ArrayList arProperties = new ArrayList();
      string strProperty = "";
      string strNameParam = "";

      strNameParam = GetControlSize(StartPoint, sizeType);

      arProperties.Add(ControlTypes.Button);
      arProperties.Add(Name);
      strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);
      arProperties.Add((int)sizeType);
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(++nTabIndex);

      int controlAddedIndex = addButton(arProperties, containerIndex);

      if (handler != null)
      {
        if (containerIndex != Consts.NO_CONTAINER_INDEX)
        {
          this.Controls[containerIndex].Controls[controlAddedIndex].Click += handler;
        }
        else
        {
          this.Controls[controlAddedIndex].Click += handler;
        }
      }
      arProperties = null;
      return controlAddedIndex;
    }

    public int addButton(string Name, Point StartPoint, ControlSizeType sizeType, EventHandler handler)
    {
      return addButton(Name, StartPoint, sizeType, handler, Consts.NO_CONTAINER_INDEX);
    }

    public int[] addTextBox(string Name, Point StartPoint)
    {
      return addTextBox(Name, StartPoint, Consts.NO_CONTAINER_INDEX);
    }

    public int[] addTextBox(string Name, Point StartPoint, int containerIndex)
    {
      return addTextBox(Name, StartPoint, ControlSizeType.Standard, containerIndex);
    }

    /// <summary>
    /// Adds a text box with an explicit size, stored as User_Defined and "w,h". The text alignment
    /// follows the language direction, but ignoreLangLtr is passed as true, so placement follows
    /// the left-to-right rules and the caption uses TopLeft alignment.
    /// </summary>
    public int[] addTextBox(string Name, Point StartPoint, Size size, int containerIndex)
    {
      ArrayList arProperties = new ArrayList();
      arProperties.Add(ControlTypes.TextBox);
      arProperties.Add(Name);
      string strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);
      arProperties.Add((int)ControlSizeType.User_Defined);
      string strNameParam = size.Width + "," + size.Height;
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(++nTabIndex);
      arProperties.Add("");
      arProperties.Add("");
      LNTextBox textBox = new LNTextBox();
      if (MainFSM.getInstance().m_dataManager.isLanguageLTR())
      {
        textBox.TextAlign = HorizontalAlignment.Left;
      }
      else
      {
        textBox.TextAlign = HorizontalAlignment.Right;
      }

      int[] addedIndexes = addControlToScreen(textBox, arProperties, true,
                           ContentAlignment.TopLeft, this.Font,
                           Theme.LNSCREEN_CONTROL_DEF_BACKGROUND_COLOR,
                           Theme.LNSCREEN_CONTROL_DEF_FONT_COLOR, true, containerIndex);
      arProperties = null;
      return addedIndexes;
    }

    /// <summary>
    /// The size comes from sizeType through GetControlSize, and the control is placed by the
    /// default rules, which follow the language direction.
    /// </summary>
    public int[] addTextBox(string Name, Point StartPoint, ControlSizeType sizeType, int containerIndex)
    {
      ArrayList arProperties = new ArrayList();
      arProperties.Add(ControlTypes.TextBox);
      arProperties.Add(Name);
      string strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);

      arProperties.Add((int)sizeType);

      string strNameParam = GetControlSize(StartPoint, sizeType);
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(++nTabIndex);
      arProperties.Add("");
      arProperties.Add("");

      int[] addedIndexes = addTextBox(arProperties, containerIndex);
      arProperties = null;
      return addedIndexes;
    }

      /// <summary>
      /// Builds a selectable label whose width is definedSize.Width minus twice location.X; for 240
      /// and 8 that gives 224. The height is the wrapped text height, measured in that width minus
      /// the larger of the image width and SpaceToText, the scroll bar width and 2 more pixels. It
      /// is never less than the image height. The caller sets the position.
      /// </summary>
      private LnSelectedLabel buildSelectedLabel(LnControlProperties lnControlProperties, Control parent) {
          LnSelectedLabel selecetedLabel = new LnSelectedLabel(true, lnControlProperties);
          selecetedLabel.TextAlign = getAlign(true);
          //Calculation of height: define: verticalHeight=calculateHeight(label)
          //if verticalHeight > label.defHeight - extendHight.
          //For the location - calculation should be performed by the caller.
          int textWidth = lnControlProperties.definedSize.Width - 2 * lnControlProperties.location.X;
          int _imageWidth = 0;
          if (lnControlProperties.image != null) {
              _imageWidth = lnControlProperties.image.Width;
          }
        int textHeight = getTextHeight(lnControlProperties.ctrlfont, lnControlProperties.text, textWidth - Math.Max(_imageWidth, selecetedLabel.SpaceToText) - MainFSM.getInstance().ScrollBarWidth - 2);
          if (lnControlProperties.image != null) {
              textHeight = Math.Max(lnControlProperties.image.Height, textHeight);
          }
          selecetedLabel.Size = new Size(textWidth, textHeight);
          return selecetedLabel;
      }

    /// <summary>
    /// true gives the alignment of the reading start (TopLeft for left-to-right, TopRight for
    /// right-to-left); false gives the opposite side.
    /// </summary>
    public ContentAlignment getAlign(bool textOrImage)
    {
      if (textOrImage)
      {
        if (!MainFSM.getInstance().m_dataManager.isLanguageLTR())
        {
          return ContentAlignment.TopRight;
        }
        return ContentAlignment.TopLeft;
      }
      else
      {
        if (!MainFSM.getInstance().m_dataManager.isLanguageLTR())
        {
          return ContentAlignment.TopLeft;
        }
        return ContentAlignment.TopRight;
      }
    }

      /// <summary>
      /// Builds a label that cannot be selected. It is sized to definedSize when it has a border
      /// (which also makes it fixed) or is marked fixed. Otherwise it is as wide as definedSize and
      /// as high as its wrapped text. An empty backColor inherits the form's back color.
      /// </summary>
      private LnSelectedLabel buildNonSelectedLabel(LnControlProperties lnControlProperties) {
          LnSelectedLabel nonSelecetedLabel = new LnSelectedLabel(false);
          nonSelecetedLabel.Text = lnControlProperties.text;
          int definedSize = lnControlProperties.definedSize.Width;
          nonSelecetedLabel.Location = lnControlProperties.location;
          nonSelecetedLabel.IsFixedSize = lnControlProperties.isFixedSize;
          if (lnControlProperties.backColor == Color.Empty) {
              nonSelecetedLabel.BackColor = this.BackColor;
          } else {
              nonSelecetedLabel.BackColor = lnControlProperties.backColor;
          }
          nonSelecetedLabel.ForeColor = lnControlProperties.fontColor;
          nonSelecetedLabel.OnTopImage = lnControlProperties.image;
          nonSelecetedLabel.Font = lnControlProperties.ctrlfont;
          nonSelecetedLabel.TextAlign = lnControlProperties.forcedContAlign;
          nonSelecetedLabel.ImagePadding = lnControlProperties.imagePadding;
          nonSelecetedLabel.TabStop = false;

          if (lnControlProperties.withBorder) {
              nonSelecetedLabel.BorderType = LNImagePanel.BorderStyle.Border;
              nonSelecetedLabel.TopBorderColorUnSelected = lnControlProperties.topBorderColor;
              nonSelecetedLabel.BottomBorderColorUnSelected = lnControlProperties.bottomBorderColor;
              nonSelecetedLabel.RightBorderColorUnSelected = lnControlProperties.rightBorderColor;
              nonSelecetedLabel.LeftBorderColorUnSelected = lnControlProperties.leftBorderColor;
              nonSelecetedLabel.TopBorderColorSelected = lnControlProperties.topBorderColorSelected;
              nonSelecetedLabel.BottomBorderColorSelected = lnControlProperties.bottomBorderColorSelected;
              nonSelecetedLabel.RightBorderColorSelected = lnControlProperties.rightBorderColorSelected;
              nonSelecetedLabel.LeftBorderColorSelected = lnControlProperties.leftBorderColorSelected;
              nonSelecetedLabel.TopBorderColorDisabled = lnControlProperties.topBorderColorDisabled;
              nonSelecetedLabel.BottomBorderColorDisabled = lnControlProperties.bottomBorderColorDisabled;
              nonSelecetedLabel.RightBorderColorDisabled = lnControlProperties.rightBorderColorDisabled;
              nonSelecetedLabel.LeftBorderColorDisabled = lnControlProperties.leftBorderColorDisabled;
              nonSelecetedLabel.BorderWidth = lnControlProperties.borderWidth;
              nonSelecetedLabel.Size = lnControlProperties.definedSize;
              nonSelecetedLabel.IsFixedSize = true;
          } else if (nonSelecetedLabel.IsFixedSize) {
              nonSelecetedLabel.Size = lnControlProperties.definedSize;
          } else {
              int height = getTextHeight(nonSelecetedLabel.Font, lnControlProperties.text, definedSize);
              nonSelecetedLabel.Size = new Size(definedSize, height);
          }

          return nonSelecetedLabel;
      }

    /// <summary>
    /// Height = number of wrapped lines times the truncated height of "A" in the font. For example,
    /// 4 lines at 18.7 pixels give 4 * 18 = 72.
    /// </summary>
    public int getTextHeight(Font font, string text, int clientSizeWidth)
    {

      Graphics gr = getMeasureGraph();
      SizeF _textSize = gr.MeasureString("A", font);
      ArrayList textArr = StringUtils.tokenizeStringByWidth(gr, text, clientSizeWidth, font);
      int _textHightNeeded = textArr.Count;
      _textHightNeeded = textArr.Count;
      return _textHightNeeded * (int)_textSize.Height;
    }

    /// <summary>
    /// Like the overload above, but measures "X" and also returns the wrapped lines and the line
    /// height, which addNonSelectedLabel needs to split long text.
    /// </summary>
    public int getTextHeight(Font font, string text, int clientSizeWidth, ref ArrayList o_textArr, ref int o_lineHeight)
    {
      Graphics gr = getMeasureGraph();
      SizeF _textSize = gr.MeasureString("X", font);
      o_textArr = StringUtils.tokenizeStringByWidth(getMeasureGraph(), text, clientSizeWidth, font);
      o_lineHeight = (int)_textSize.Height;
      return o_textArr.Count * o_lineHeight;
    }
    /// <summary>
    /// The first call makes a 25x25 bitmap and a Graphics for it, used only to measure text; later
    /// calls reuse them.
    /// </summary>
    public Graphics getMeasureGraph()
    {
      // A Graphics from a small bitmap is enough for MeasureString and avoids creating a
      // window-bound Graphics on every measurement.
      if (measureGraphics == null)
      {
        measureBitmap = new Bitmap(25, 25);
        measureGraphics = Graphics.FromImage(measureBitmap);
      }
      return measureGraphics;
    }

    /// <summary>
    /// The size comes from sizeType, and the label is placed with the language-based alignment, no
    /// border and no line limit.
    /// </summary>
    public int addLabel(string Name, Point StartPoint, ControlSizeType sizeType, int containerIndex)
    {
      Size calculatedSize = ConvertTypeToSize(StartPoint, sizeType);
      return addLabel(Name, StartPoint, calculatedSize, false, "", false,
                          ContentAlignment.TopLeft, false, false, containerIndex);
    }

    public int addLabel(string Name, Point StartPoint, ControlSizeType sizeType)
    {
      int addedControl = addLabel(Name, StartPoint, sizeType, Consts.NO_CONTAINER_INDEX);
      return addedControl;
    }

    /// <summary>
    /// Adds a caption-only label. forceSingleLine keeps only the first line that fits
    /// sizePoint.Width in the form font. The size type is stored as -1 (NonStandard), so
    /// addControlToScreen takes the given "w,h"; the tab index is -1. Returns the label's index.
    /// </summary>
    public int addLabel(string Name, Point StartPoint, Size sizePoint,
                       bool bSpecificControlStyle, string SpecificControlStyles, bool ignoreLangLtr,
                       ContentAlignment contAlign, bool withborder, bool forceSingleLine, int containerIndex)
    {
      ArrayList arProperties = new ArrayList();
      arProperties.Add(ControlTypes.Label);
      string strProperty = "";
      if (forceSingleLine)
      {
        ArrayList tmpArr = StringUtils.tokenizeStringByWidth(getMeasureGraph(), Name, sizePoint.Width, this.Font);
        Name = (string)tmpArr[0];
      }

      arProperties.Add(Name);
      strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);
      arProperties.Add(-1);
      string strNameParam = sizePoint.Width + "," + sizePoint.Height;
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(-1);
      if (bSpecificControlStyle)
      {
        arProperties.Add(SpecificControlStyles);
      }
      else
      {
        arProperties.Add("");
      }
      arProperties.Add("");

      int textAddedIndex = addLabel(arProperties, ignoreLangLtr, contAlign, withborder, containerIndex);
      arProperties = null;
      return textAddedIndex;
    }

    public int addImagePanel(Image image, Point StartPoint, Size size)
    {
      return addImagePanel(image, StartPoint, size, LNImagePanel.TransparencyStatus.UNDEFINED);
    }

    /// <summary>
    /// Adds the panel directly to the form and returns its index, or -1 if adding it throws.
    /// </summary>
    public int addImagePanel(Image image, Point StartPoint, Size size,
                             LNImagePanel.TransparencyStatus tranStat)
    {
      LNImagePanel imagePanel = new LNImagePanel();
      if (tranStat != LNImagePanel.TransparencyStatus.UNDEFINED)
      {
        imagePanel.transparencyStatus = tranStat;
      }
      imagePanel.OnTopImage = image;
      imagePanel.BackColor = Theme.FORM_BACKGROUND_COLOR;
      imagePanel.Location = StartPoint;
      imagePanel.Size = size;

      try
      {
        this.Controls.Add(imagePanel);
      }
      catch (Exception)
      {
        return -1;
      }
      return this.Controls.IndexOf(imagePanel);
    }

    /// <summary>
    /// Uses the image's own size, so a null image throws.
    /// </summary>
    public int addImagePanel(Image image, Point StartPoint)
    {
      return addImagePanel(image, StartPoint, image.Size);
    }

    private delegate void UpdateCheckBoxCallback(int controlIndex, bool bChecked, int containerIndex);
    /// <summary>
    /// Sets Checked only when the control at that index is an LNCheckBox; any other control, or
    /// none, is left alone.
    /// </summary>
    public void UpdateCheckBox(int indexControl, bool bChecked, int containerIndex)
    {
      if (this.InvokeRequired)
      {
        UpdateCheckBoxCallback d = new UpdateCheckBoxCallback(UpdateCheckBox);
        this.Invoke(d, new object[] { indexControl, bChecked, containerIndex });
      }
      else
      {
        Control control = getControl(indexControl, containerIndex);
        if (control == null)
        {
          return;
        }
        if (control is LNCheckBox)
        {
          ((LNCheckBox)control).Checked = bChecked;
        }
 
      }
    }

    /// <summary>
    /// Adds a check box and its text label, and returns the check box index followed by the label
    /// index.
    /// </summary>
    public int[] addCheckBox(string Name, Point StartPoint, ControlSizeType sizeType, int containerIndex)
    {
      ArrayList arProperties = new ArrayList();
      arProperties.Add(ControlTypes.CheckBox);
      arProperties.Add(Name);
      string strProperty = StartPoint.X + "," + StartPoint.Y;
      arProperties.Add(strProperty);
      arProperties.Add(sizeType);
      string strNameParam = GetControlSize(StartPoint, sizeType);
      arProperties.Add(strNameParam);
      arProperties.Add(5);
      arProperties.Add(++nTabIndex);

      int[] addedIndexes = addCheckBox(arProperties, containerIndex);
      arProperties = null;
      return addedIndexes;
    }


    // -------------------------------
    //      General Utilities       |
    // -------------------------------

    public Size ConvertTypeToSize(Point StartPoint, ControlSizeType sizeType)
    {
      Size strSize = new Size(0, 0);

      switch (sizeType)
      {
        case ControlSizeType.NonStandard:
          sizeType = ControlSizeType.Standard;
          break;
        case ControlSizeType.Maximize:
          strSize.Width = ClientSize.Width - StartPoint.X - StandardXRowStart - xDistToScrollBar;
          strSize.Height = ClientSize.Height - StartPoint.Y;
          break;
        case ControlSizeType.Maximize_X:
          strSize.Width = ClientSize.Width - StartPoint.X - StandardXRowStart - xDistToScrollBar;
          strSize.Height = StandardControlHeight;
          break;
        case ControlSizeType.Maximize_Y:
          strSize.Width = StandardControlWidth;
          strSize.Height = ClientSize.Height - StartPoint.Y;
          break;
        case ControlSizeType.Medium:
          strSize.Width = (ClientSize.Width - StartPoint.X)/2 - xDistToScrollBar;
          strSize.Height = (ClientSize.Height - StartPoint.Y)/2;
          break;
        case ControlSizeType.Medium_X:
          strSize.Width = (ClientSize.Width - StartPoint.X) / 2 - xDistToScrollBar;
          strSize.Height = StandardControlHeight;
          break;
        case ControlSizeType.Medium_Y:
          strSize.Width = StandardControlWidth;
          strSize.Height = (ClientSize.Height - StartPoint.Y) / 2;
          break;
        case ControlSizeType.Centre_X:
          strSize.Width = ClientSize.Width - StartPoint.X*2;
          strSize.Height = StandardControlHeight;
          break;
        case ControlSizeType.Standard:
          strSize.Width = StandardControlWidth;
          strSize.Height = StandardControlHeight;
          break;
      }
      return strSize;
    }


    /// <summary>
    /// Gives "" for Standard, so builders later fall back to the standard width and height, and
    /// "w,h" for every other type.
    /// </summary>
    private string GetControlSize(Point StartPoint, ControlSizeType sizeType)
    {
      Size strSize = ConvertTypeToSize(StartPoint, sizeType);
      string strNameParamWidthHeight = "";
      if (sizeType != ControlSizeType.Standard)
        strNameParamWidthHeight = strSize.Width + "," + strSize.Height;
      return strNameParamWidthHeight;
    }

    /// <summary>
    /// Closes or schedules removal of the loading-media message whose id the data manager holds.
    /// </summary>
    public void removeAdvertisementMessage()
    {
      removeFloatingMessage(dataManager.msgIdLoadingMedia);
    }

    /// <summary>
    /// If the open message box is floating and shows messageId, it is closed now. Otherwise any id
    /// other than -1 goes into the data manager's msgToDeleteFromQueue list instead. Exceptions are
    /// swallowed.
    /// </summary>
    public void removeFloatingMessage(int messageId) {
      try {
        if (MainFSM.getInstance().msgBoxCurrent != null &&
            MainFSM.getInstance().msgBoxCurrent.IsFloating == true &&
            messageCurrentDisplayed != null &&
            messageCurrentDisplayed.Id != -1 &&
            messageCurrentDisplayed.Id == messageId) {
          MainFSM.getInstance().msgBoxCurrent.closeMessage();
        } else if (messageId != -1) {
          MainFSM.getInstance().m_dataManager.msgToDeleteFromQueue.Add((messageId));
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Wraps the single message and duration in arrays for the array overload.
    /// </summary>
    public int setMessage(object message, int messageStyle, int duration, MainFSM.SCREENS screenId, bool isModal)
    {
      return setMessage(new object[] { message }, messageStyle, new int[] { duration }, screenId, isModal);
    }

    public delegate void setExposedFloatingMessageCallback(ArrayList exposed, int messageStyle, MainFSM.SCREENS screenId, bool isModal, bool isWaitForResultToFinishExposure);
    /// <summary>
    /// Only the first element of exposedObjects is used. The item is queued as floating with
    /// duration 0, so an empty list throws.
    /// </summary>
    public void setExposedMessage(ArrayList exposedObjects, int messageStyle, MainFSM.SCREENS screenId, bool isModal, bool IsWaitForResultsToFinishExposure)
    {
      if (this.InvokeRequired)
      {
        setExposedFloatingMessageCallback d = new setExposedFloatingMessageCallback(setExposedMessage);
        this.Invoke(d, new object[] { exposedObjects, messageStyle, screenId, isModal, IsWaitForResultsToFinishExposure });
      }
      else
      {
        MessageItem messageItem = new MessageItem(exposedObjects[0], isModal, true, 0, null, null, messageStyle, screenId);
        messageItem.IsWaitForResultsToFinishExposure = IsWaitForResultsToFinishExposure;
        addToMessageQueue(messageItem);

      }

    }

    public delegate int setFloatingMessageCallback(object[] message, int messageStyle, int[] duration, MainFSM.SCREENS screenId, bool isModal);
    /// <summary>
    /// Only element 0 of each array is used. The item is queued as non-floating, and its Id is
    /// returned, through Invoke when the caller is on another thread.
    /// </summary>
    public int setMessage(object[] messageObject, int messageStyle, int[] durationMessageObject, MainFSM.SCREENS screenId, bool isModal)
    {
      if (this.InvokeRequired)
      {
        setFloatingMessageCallback d = new setFloatingMessageCallback(setMessage);
        return (int)this.Invoke(d, new object[] { messageObject, messageStyle, durationMessageObject, screenId, isModal});
      }
      else
      {
        MessageItem messageItem = new MessageItem(messageObject[0], isModal, false, durationMessageObject[0], null, null, messageStyle, screenId);
        addToMessageQueue(messageItem);
        return messageItem.Id;
      }
    }

    public delegate int setMessageWithButtonsCallback(string message, int messageStyle, AmazeDataObject primary, AmazeDataObject secondary, MainFSM.SCREENS screenId);
    /// <summary>
    /// Queues a modal message with primary and secondary button data and returns its id.
    /// </summary>
    public int setMessage(string message, int messageStyle, AmazeDataObject primary,
                                  AmazeDataObject secondary, MainFSM.SCREENS screenId)
    {
      if (this.InvokeRequired)
      {
        setMessageWithButtonsCallback d = new setMessageWithButtonsCallback(setMessage);
        return (int)this.Invoke(d, new object[] { message, messageStyle, primary, secondary, screenId });
      }
      else
      {
        MessageItem messageItem = new MessageItem(message, true, false, 0, primary, secondary, messageStyle, screenId);
        addToMessageQueue(messageItem);
        return messageItem.Id;
      }
    }

    public delegate void SetCleanMessageQueueCallback();
    public delegate void SetHandleResponseFromMessageCallback(int actionToHandle);


    private delegate AmazeDataObject getItemContentCallback(int indexControl, int containerIndex);
    /// <summary>
    /// Reads a control's value as an AmazeDataObject. A selected combo item is returned as is when
    /// it is an AmazeDataObject, and otherwise its string is wrapped. With no selection the combo's
    /// Text is used, and if it contains a NUL anywhere its last character is removed, so "Paris\0"
    /// gives "Paris". Text boxes give their text and check boxes "True"/"False" with the bool.
    /// Other controls give null.
    /// </summary>
    public virtual AmazeDataObject getItemContent(int controlIndex, int containerIndex)
    {
      if (this.InvokeRequired)
      {
        getItemContentCallback d = new getItemContentCallback(getItemContent);
        return (AmazeDataObject)this.Invoke(d, new object[] { controlIndex, containerIndex });
      }
      else
      {
        AmazeDataObject itemContent = null;
        LNComboBox combo = null;
        LNTextBox textBox = null;
        LNCheckBox checkbox = null;

        Control control = getControl(controlIndex, containerIndex);
        if (control == null)
        {
          return null;
        }

        if (control is LNComboBox)
        {
          combo = (LNComboBox)control;
          if (combo.SelectedIndex != -1)
          {
            if (combo.SelectedItem is AmazeDataObject)
            {
              itemContent = (AmazeDataObject)combo.SelectedItem;
            }
            else
            {
              itemContent = new AmazeDataObject((string)combo.SelectedItem, (string)combo.SelectedItem);
            }
          }
          else
          {
            String txt = combo.Text;
            if (txt.IndexOf('\0') != -1)
            {
              txt = txt.Remove(txt.Length - 1, 1);
            }
            itemContent = new AmazeDataObject(txt, txt);
          }
          return itemContent;
        }
        else if (control is LNTextBox)
        {
          textBox = (LNTextBox)control;
          itemContent = new AmazeDataObject(textBox.Text);
          return itemContent;
        }
        else if (control is LNCheckBox)
        {
          checkbox = (LNCheckBox)control;
          itemContent = new AmazeDataObject(checkbox.Checked.ToString(), checkbox.Checked);
          return itemContent;
        }

        return itemContent;
      }
    }

    /// <summary>
    /// Default for screens without a statistics item; -1 means no item was added.
    /// </summary>
    public virtual int SetStatisticItem()
    {
      return -1;
    }

    /// <summary>
    /// Only ever widens the control. When the measured text is wider, the width becomes the
    /// measured width and the height is kept: text measuring 150 in a 120 pixel control makes it
    /// 150 wide.
    /// </summary>
    private void SetAutoScrollMargins(Control control, string str)
    {
      bool sizeChanged = false;
      Graphics graphics = this.CreateGraphics();
      SizeF measuredSize = graphics.MeasureString(str, this.Font);
      Size newSize = measuredSize.ToSize();
      graphics.Dispose();
      newSize.Height = control.Size.Height; //resize only horizontally to determine need to do align right.
      if (measuredSize.Width > control.Size.Width)
      {
        sizeChanged = true;
      }
      else
      {
        newSize.Width = control.Size.Width;
      }
      if (!sizeChanged)
      {
        return;
      }
      control.Size = newSize;
    }

    private delegate void UpdateTitleCallback(string str);

    public void UpdateTitle(string str)
    {
      UpdateTitle(str, false, true);
    }

    /// <summary>
    /// A null or empty string is ignored. If a title label exists, only its text changes; otherwise
    /// a new title is built with the given options. From another thread the one-argument overload
    /// runs, so the night mode is off and a separator is added.
    /// </summary>
    public void UpdateTitle(string str, bool isNightMode, bool isTitleSeparator)
    {
      try
      {
        if (this.InvokeRequired)
        {
          UpdateTitleCallback d = new UpdateTitleCallback(UpdateTitle);
          Invoke(d, new object[] { str });
        }
        else
        {
          if (!string.IsNullOrEmpty(str))
          {
            if (titleIndex != -1)
            {
              SetTextData(titleIndex, str);
            }
            else
            {
              Title = str;
              addTitle(isNightMode, isTitleSeparator);
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    public delegate void WithoutParameterCallback();
    public delegate void ClearControlsCallback(bool clearMenu);
    /// <summary>
    /// Empties the form and adds the top components back. The progress bar and GPS icon are taken
    /// out first so the disposal loop does not destroy them, and addTopComponents puts them back.
    /// The menu is disposed only when clearMenu is true.
    /// </summary>
    public void clearControls(bool clearMenu)
    {
      if (this.InvokeRequired)
      {
        ClearControlsCallback d = new ClearControlsCallback(clearControls);
        this.Invoke(d, new object[] { clearMenu });
        return;
      }
      else
      {
        if (Menu != null)
        {
          if (clearMenu)
          {
            Menu.Dispose();
            Menu = null;
          }
        }

        int ctrlCount = 0;

        if ((this.Controls != null) && (this.Controls.Count > 0))
        {
          if (this.Controls.Contains(progressBar))
          {
            this.Controls.Remove(progressBar);
          }
          if (this.Controls.Contains(GpsStateIcon))
          {
            this.Controls.Remove(GpsStateIcon);
          }

          // Reading Count can throw on a disposed form; the count then stays 0 and no controls are
          // disposed one by one.
          try
          {
            ctrlCount = this.Controls.Count;
          }
          catch (ObjectDisposedException)
          {
          }

          // Disposing a child removes it from Controls and shifts later children down. When the
          // count shrinks, the index is stepped back and the same slot is used again. With 3
          // children, each pass disposes slot 0 until none are left.
          for (var i = 0; i < ctrlCount; ++i)
          {
            this.Controls[i].Dispose();
            if (Controls.Count < ctrlCount)
            {
              ctrlCount = Controls.Count;
              i--;
            }
          }
        }

        this.Controls.Clear();
        // Layout sizes are recomputed before the top components come back, because the progress
        // bar and GPS icon positions depend on them.
        recalculateSizeDependantVariables ();
        addTopComponents();
      }
    }

    private delegate bool isPortraitCallback();
    /// <summary>
    /// Portrait means the client area is narrower than it is tall; a square area counts as
    /// landscape.
    /// </summary>
    public bool isPortrait()
    {
      if (this.InvokeRequired)
      {
        isPortraitCallback d = new isPortraitCallback(isPortrait);
        return (bool)this.Invoke(d);
      }
      else
      {
        return this.ClientSize.Width < this.ClientSize.Height;
      }
    }

    /// <summary>
    /// When no Menu is attached, the system menu height is subtracted: a 320 pixel client with a 26
    /// pixel menu height gives 294.
    /// </summary>
    public int getClientHeight()
    {
      int clientHeight = this.ClientSize.Height;
      if (Menu == null)
      {
        clientHeight -= SystemInformation.MenuHeight;
      }
      return clientHeight;
    }

    public static void trySIP()
    {
    }

    /// <summary>
    /// For right-to-left languages the right item is added first, so the two soft keys swap places.
    /// </summary>
    public void SetSoftKeyMenu(MainMenu mainMenu, MenuItem leftSoftKeyMenuItem, MenuItem rightSoftKeyMenuItem)
    {
      if (dataManager.isLanguageLTR())
      {
        mainMenu.MenuItems.Add(leftSoftKeyMenuItem);
        mainMenu.MenuItems.Add(rightSoftKeyMenuItem);
      }
      else
      {
        mainMenu.MenuItems.Add(rightSoftKeyMenuItem);
        mainMenu.MenuItems.Add(leftSoftKeyMenuItem);
      }

    }

    public int getYLocationForButtonBottom(int lastYLocation)
    {
      return getYLocationForButtonBottom(lastYLocation, Consts.NO_CONTAINER_INDEX);
    }

    /// <summary>
    /// Returns the larger of lastYLocation and the lowest button row. With a usable height of 294
    /// and StandardButtonYOffset 40 (a 30 pixel button plus 10), the row is 294-10-40 = 244, so 200
    /// gives 244 and 260 stays 260. Inside a container, the container's height replaces the client
    /// height.
    /// </summary>
    public int getYLocationForButtonBottom(int lastYLocation, int containerIndex)
    {
      int locationYLocation;
      if (containerIndex == Consts.NO_CONTAINER_INDEX)
      {
        locationYLocation = getClientHeight() - StandardFieldToButtonYOffset - StandardButtonYOffset;
      }
      else
      {
        LnContainer container = (LnContainer)this.Controls[containerIndex];
        locationYLocation = container.Size.Height - StandardButtonYOffset - StandardFieldToButtonYOffset;
      }
      if (lastYLocation < locationYLocation)
      {
        return locationYLocation;
      }
      return lastYLocation;
    }

    /// <summary>
    /// Adds a scrolling container directly to the form and returns its index, which the other
    /// helpers then use as containerIndex. A background image takes precedence over backColor, and
    /// the creation height is stored in HeightOnCreation.
    /// </summary>
    public int addContainer(LnControlProperties controlProperties)
    {
      LnContainer container = new LnContainer();
      container.AutoScroll = true;
      container.Size = controlProperties.definedSize;
      container.HeightOnCreation = container.Size.Height;
      container.HasBorder = controlProperties.withBorder;

      if (controlProperties.withBorder)
      {
        container.BorderColor = controlProperties.borderColor;
        container.BorderWidth = controlProperties.borderWidth;
      }
      container.Location = controlProperties.location;
      if (controlProperties.image != null)
      {
        container.setBkImage(controlProperties.image);
      }
      else
      {
        container.BackColor = controlProperties.backColor;
      }
      this.Controls.Add(container);
      return this.Controls.IndexOf(container);
    }

    /// <summary>
    /// The form child at containerIndex must be an LnContainer; the returned index is within that
    /// container.
    /// </summary>
    public int addSelectedLabelToContainer(int containerIndex, LnControlProperties lnControlProperties)
    {
      LnContainer container = (LnContainer)this.Controls[containerIndex];
      LnSelectedLabel selectedLabel = buildSelectedLabel(lnControlProperties, container);
      container.Controls.Add(selectedLabel);
      return container.Controls.IndexOf(selectedLabel);
    }
    /// <summary>
    /// -1 means the form itself; any other value is cast to an LnContainer child of the form.
    /// </summary>
    public int addNonSelectedLabel(int containerIndex, LnControlProperties lnControlProperties)
    {
      LnContainer container;
      if (containerIndex == -1)
      {
        container = null;
      }
      else
      {
        container = (LnContainer)this.Controls[containerIndex];
      }
      return addNonSelectedLabel(container, lnControlProperties);
    }

    /// <summary>
    /// On the form, one label is added with the given size. Inside a container, text taller than
    /// the container is split into labels of (container height / line height - 1) lines each, at
    /// least 1, stacked downward. For a 100 pixel container and 18 pixel lines that is 4 lines per
    /// label, so 10 lines give labels of 72, 72 and 36 pixels. The index of the first label is
    /// returned, and the caller's lnControlProperties is changed: its text, definedSize and
    /// location end with the last chunk.
    /// </summary>
    public int addNonSelectedLabel(LnContainer container, LnControlProperties lnControlProperties)
    {
      if (container == null)
      {
        //if no container only one label can be added to form.
        LnSelectedLabel nonSelectedLabel = buildNonSelectedLabel(lnControlProperties);
        this.Controls.Add(nonSelectedLabel);
        return this.Controls.IndexOf(nonSelectedLabel);
      }

      ArrayList stringList = null;
      int addedLabelIndex = -1;
      int lineHeight = 0;
      int fullHeight = getTextHeight(lnControlProperties.ctrlfont, lnControlProperties.text, lnControlProperties.definedSize.Width,
                                                        ref stringList, ref lineHeight);
      if (fullHeight > container.Height)
      {
        int itemsCount = stringList.Count;
        int itemsForScreenCount = container.Height / lineHeight;
        itemsForScreenCount--; //for reducing overflow
        if (itemsForScreenCount < 1)
        {
          itemsForScreenCount = 1;
        }
        for (int increment = 0; increment < itemsCount; increment += itemsForScreenCount)
        {
          lnControlProperties.text = "";
          int refMax = Math.Min(increment + itemsForScreenCount, itemsCount);
          for (int i = increment; i < refMax; i++)
          {
            // The wrapped lines are joined again with a space after each, so a chunk's label holds
            // plain text that wraps again at the same width.
            lnControlProperties.text += stringList[i] + " ";
          }
          int itemHeightAdded = (refMax - increment) * lineHeight;
          lnControlProperties.definedSize = new Size(lnControlProperties.definedSize.Width, itemHeightAdded);
          LnSelectedLabel nonSelecetedLabel = buildNonSelectedLabel(lnControlProperties);
          nonSelecetedLabel.ForeColor = lnControlProperties.fontColor;
          container.Controls.Add(nonSelecetedLabel);
          if (addedLabelIndex == -1)
          {
            addedLabelIndex = container.Controls.IndexOf(nonSelecetedLabel);
          }
          lnControlProperties.location = new Point(lnControlProperties.location.X, lnControlProperties.location.Y + itemHeightAdded);
        }
      }
      else
      {
        // Text that fits keeps the defined width and takes exactly its measured height.
        lnControlProperties.definedSize.Height = fullHeight;
        LnSelectedLabel nonSelecetedLabel = buildNonSelectedLabel(lnControlProperties);
        container.Controls.Add(nonSelecetedLabel);
        addedLabelIndex = container.Controls.IndexOf(nonSelecetedLabel);
      }
      return addedLabelIndex;
    }

    /// <summary>
    /// Index of the control on the form, or inside the LnContainer at containerIndex; -1 when it is
    /// not there.
    /// </summary>
    public int getIndexOf(Control control, int containerIndex)
    {
      if (containerIndex == Consts.NO_CONTAINER_INDEX)
      {
        return this.Controls.IndexOf(control);
      }
      else
      {
        LnContainer container = (LnContainer)this.Controls[containerIndex];
        return container.Controls.IndexOf(control);
      }
    }

    public int getIndexOf(Control control, Control container)
    {
      return container.Controls.IndexOf(control);
    }

    /// <summary>
    /// Returns the open message box only when it is a floating ExposedMessageBox; otherwise null.
    /// </summary>
    public ExposedMessageBox getCurrentAdvertisementMessage()
    {
      if (MainFSM.getInstance().msgBoxCurrent != null &&
          MainFSM.getInstance().msgBoxCurrent.IsFloating == true &&
          MainFSM.getInstance().msgBoxCurrent is ExposedMessageBox)
      {
        return (ExposedMessageBox)MainFSM.getInstance().msgBoxCurrent;
      }
      return null;
    }


    private void addToMessageQueue(MessageItem messageItem)
    {
      messageQueue.Add(messageItem);
    }

    public void insertToMessageQueue(MessageItem messageItem)
    {
      messageQueue.Insert(0, messageItem);
    }

    /// <summary>
    /// Overridden with an empty body and without calling the base method, so this form does not
    /// raise EnabledChanged.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e)
    {
    }


    /// <summary>
    /// Does not call the base method, so GotFocus is not raised for this form. When the data
    /// manager reports the listed functionality and an ExposedMessageBox is open and not closing,
    /// that box is told to recheck its hide conditions.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      if (dataManager.isFunctionalitySupported(2010000) != -1 &&
          MainFSM.getInstance().msgBoxCurrent != null &&
          MainFSM.getInstance().msgBoxCurrent is ExposedMessageBox &&
          !MainFSM.getInstance().msgBoxCurrent.isInCloseProcess)
      {
        ((ExposedMessageBox)MainFSM.getInstance().msgBoxCurrent).notifyToCheckExposedObjectsHideConditionAfterContextMenuClosed();
      }
    }

    /// <summary>
    /// Adds a bordered, selectable menu entry to a container, with borders on the top and bottom
    /// edges only, for the normal, selected and disabled states. With an icon, padding and text
    /// spacing are a third of the icon width, and the height is at least 1.2 times the icon height:
    /// a 30x30 icon gives 10 pixels and 36 pixels. eventHandler must not be null, and a path whose
    /// image fails to load throws.
    /// </summary>
    public int addMenuItemWithIconToContainer(int containerIndex, string displayedName, int width, Point inContainerStartPoint, string imagePath, int tabIndex, EventHandler eventHandler)
    {
      LnControlProperties properties = new LnControlProperties(AmazeDictionary.get(displayedName),
                                                              new Size(width, 0), inContainerStartPoint);
      properties.withBorder = true;
      properties.topBorderColor = Theme.MENU_BUTTON_TOP_BORDER_COLOR;
      properties.bottomBorderColor = Theme.MENU_BUTTON_BOTTOM_BORDER_COLOR;
      properties.leftBorderColor = Theme.NO_COLOR;
      properties.rightBorderColor = Theme.NO_COLOR;

      properties.topBorderColorSelected = Theme.MENU_BUTTON_FOCUSED_TOP_BORDER_COLOR;
      properties.bottomBorderColorSelected = Theme.MENU_BUTTON_FOCUSED_BOTTOM_BORDER_COLOR;
      properties.leftBorderColorSelected = Theme.NO_COLOR;
      properties.rightBorderColorSelected = Theme.NO_COLOR;

      properties.topBorderColorDisabled = Theme.MENU_BUTTON_DISABLED_TOP_BORDER_COLOR;
      properties.bottomBorderColorDisabled = Theme.MENU_BUTTON_DISABLED_BOTTOM_BORDER_COLOR;
      properties.leftBorderColorDisabled = Theme.NO_COLOR;
      properties.rightBorderColorDisabled = Theme.NO_COLOR;
      properties.ctrlfont = this.Font;
      int addedIndex = addSelectedLabelToContainer(containerIndex, properties);
      LnSelectedLabel selectedLabel = (LnSelectedLabel)getControl(addedIndex, containerIndex);
      if (imagePath != null)
      {
        selectedLabel.OnTopImage = ImageManager.getInstance().get(imagePath);
        selectedLabel.onTopImageAlign = getAlign(true);
        selectedLabel.onTopImagePadding = selectedLabel.OnTopImage.Width / 3;
        selectedLabel.SpaceToText = selectedLabel.onTopImagePadding;
        selectedLabel.Size = new Size(selectedLabel.Size.Width, (int)Math.Max(selectedLabel.Size.Height, MENU_ITEM_PADDING_PERCENT * selectedLabel.OnTopImage.Height));
      }
      selectedLabel.DisabledFontColor = Theme.DISABLED_CONTROL_FONT_COLOR;
      selectedLabel.TabIndex = tabIndex;
      selectedLabel.TabStop = true;
      selectedLabel.Click += eventHandler.Invoke;
      return addedIndex;
    }

    /// <summary>
    /// Changes the background only when the control is an LnSelectedLabel.
    /// </summary>
    public void setSelectedLabelBackground(int controlIndex, int containerIndex, Color color)
    {
      Control control = getControl(controlIndex, containerIndex);
      if (control != null && control is LnSelectedLabel)
      {
        control.BackColor = color;
      }
    }

    /// <summary>
    /// While the shortcut menu item is one of the form's controls, the shortcut button image is
    /// drawn centered at the bottom edge. A color key makes the image's background color
    /// transparent, then normal painting follows.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (this.Controls.Contains(ShortcutMenuItem.getInstance()))
      {
        Graphics g = e.Graphics;
        Image screenShortcutMenuButton = ShortcutMenuItem.getInstance().getShortcutMenuButton();
        ImageAttributes imageAttr = new ImageAttributes();
        System.Drawing.Color formsBkColor = LNGraphicsFactory.BackgroundImageColor(screenShortcutMenuButton);
        imageAttr.SetColorKey(formsBkColor, formsBkColor);
        g.DrawImage(screenShortcutMenuButton,	//image, 
          new Rectangle((ClientSize.Width - screenShortcutMenuButton.Width) / 2, ClientSize.Height - screenShortcutMenuButton.Height, screenShortcutMenuButton.Width, screenShortcutMenuButton.Height),	// destination rectangle 
          0, // source_x, 
          0, //source_y, 
          screenShortcutMenuButton.Width, // source_width, 
          screenShortcutMenuButton.Height, //	source_height, 
          GraphicsUnit.Pixel, imageAttr);
      }
      base.OnPaint(e);
    }

    /// <summary>
    /// A press inside the drawn shortcut button opens the shortcut menu and focuses it before
    /// normal mouse handling.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (this.Controls.Contains(ShortcutMenuItem.getInstance()) && wasShortcutMenuButtonPressed(e.X, e.Y))
      {
        ShortcutMenuItem shortcutMenuItem = ShortcutMenuItem.getInstance();
        shortcutMenuItem.updateShortcutMenuStatus(true, true);
        shortcutMenuItem.Focus();
        MainFSM.getInstance().getCurrentScreenManager().handleShortcutMenuAction("app\\shortCutMenu_open_btn.png");
      }
      base.OnMouseDown(e);
    }

    /// <summary>
    /// Hit test against the same rectangle that OnPaint draws, with strict bounds. On a 240x300
    /// client with a 60x20 button, x must be between 90 and 150 exclusive and y between 280 and 300
    /// exclusive, so a click exactly at x = 90 misses.
    /// </summary>
    private bool wasShortcutMenuButtonPressed(int x, int y)
    {
      Image screenShortcutMenuButton = ShortcutMenuItem.getInstance().getShortcutMenuButton();
      if (screenShortcutMenuButton == null)
      {
        return false;
      }
      int shortcutMenuButtonXLocation = (ClientSize.Width - screenShortcutMenuButton.Width) / 2;
      int shortcutMenuButtonYLocation = ClientSize.Height - screenShortcutMenuButton.Height;
      return (x > shortcutMenuButtonXLocation && x < shortcutMenuButtonXLocation + screenShortcutMenuButton.Width &&
              y > shortcutMenuButtonYLocation && y < shortcutMenuButtonYLocation + screenShortcutMenuButton.Height);
    }


    private System.ComponentModel.IContainer components;


    /// <summary>
    /// Releases the designer components and the measuring Graphics and bitmap only for an explicit
    /// dispose, then lets Form release the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing && measureGraphics != null)
      {
        measureGraphics.Dispose();
        measureGraphics = null;
      }
      if (disposing && measureBitmap != null)
      {
        measureBitmap.Dispose();
        measureBitmap = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Runs once for all screens. It computes fontHeight from the same 12 point sans-serif font
    /// that InitializeComponent gives the form. It tries the DropDown style and a ContextMenu on a
    /// test combo, and a NotSupportedException clears the matching flag. buttonHeight is read from
    /// the button image, which is then disposed.
    /// </summary>
    private void initStaticProperties()
    {
      isStaticPropertiesChecked = true;
      // One text line of the screens' font (set in InitializeComponent); the control heights
      // below are built on it.
      MainFSM.fontHeight = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Regular).Height;
      isDropDownSupported = true;
      LNComboBox testCombo = new LNComboBox();
      try
      {
        testCombo.DropDownStyle = ComboBoxStyle.DropDown;
      }
      catch (NotSupportedException)
      {
        isDropDownSupported = false;
      }
      isContextMenuSupported = true;
      try
      {
        testCombo.ContextMenu = new ContextMenu();
      }
      catch (NotSupportedException)
      {
        isContextMenuSupported = false;
      }
      Image buttonImage = GUtils.getImage("app\\button_normal.png");
      if (buttonImage != null)
      {
        buttonHeight = buttonImage.Height;
        buttonImage.Dispose();
      }
    }

    //--------------------------------------------------
    //      Construct User Interface - Generic         |
    //--------------------------------------------------
    public void recalculateSizeDependantVariables()
    {

      gpsBoxStartLocationY = (int)((0.01) * ClientSize.Height + 0.5);
      StartPointYTitleByClient = (int)((0.13) * ClientSize.Height + 0.5);

      menuHeight = SystemInformation.MenuHeight;
      if (Menu == null)
      {
        StartPointYTitleByClient = (int)((0.13) * (ClientSize.Height - menuHeight) + 0.5);
        gpsBoxStartLocationY = (int)((0.01) * (ClientSize.Height - menuHeight) + 0.5);
      }
      StartPointYTitleByClient = Math.Max(StartPointYTitleByClient, MainFSM.fontHeight + 2);

      int controlVPadding = 2;
      StandardLabelWidth = (int)(0.25 * ClientSize.Width);
      StandardControlWidth = (int)(0.6 * ClientSize.Width);
      StandardControlHeight = MainFSM.fontHeight + controlVPadding * 2;
      StandardYOffset = StandardControlHeight + StandardControlVerticalSpacing;
      StandardButtonYOffset = buttonHeight + StandardControlVerticalSpacing;
      StandardLabelToFieldYOffset = MainFSM.fontHeight + 1;
      StandardXOffset = (int)(0.25 * ClientSize.Width);
      StandardXRowStart = (int)(0.02 * ClientSize.Width);
      StandardXListStart = (int)(0.02 * ClientSize.Width);
      // Integer arithmetic: 240 * 10 / 100 gives 24.
      StandardControlXStart = (int)(ClientSize.Width * StandardFieldToButtonYOffset / 100);
      xDistToScrollBar = (int)(0.05 * ClientSize.Width);
    }

    /// <summary>
    /// Order matters: the static probes run first so fontHeight exists, then the layout sizes are
    /// computed from the bounds that init has already set. After that the form's font, colors and
    /// title are set and the Resize and Activated handlers are wired. The progress bar is created
    /// last, because its position uses the title height computed above.
    /// </summary>
    private void InitializeComponent()
    {
      if (!isStaticPropertiesChecked)
      {
        initStaticProperties();
      }
      recalculateSizeDependantVariables();
      StandardControlYStart = 5;
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.BackColor = Theme.FORM_BACKGROUND_COLOR;
      this.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12F, System.Drawing.FontStyle.Regular);
      this.Name = " ";
      this.Text = com.renvavo.amaze.engine.Version.getProjectName();
      this.Title = " ";
      this.AutoScroll = false;
      this.Resize += new System.EventHandler(this.LNScreen_Resize);
      this.Activated += new System.EventHandler(this.LNScreen_Activated);

      addProgressBar();
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Puts the title at the top of the client area.
    /// </summary>
    public void setStartPoint()
    {
      StartPointY = 0;
    }

    /// <summary>
    /// Creates the bar only once per screen, hidden and without a tab stop, and places it 3 pixels
    /// below the title height. It is not added to Controls here; addTopComponents does that. The
    /// first call also loads the shared GPS images.
    /// </summary>
    public void addProgressBar()
    {
      if (progressBar != null)
      {
        return;
      }

      progressBar = new LNProgressBar();
      if (GpsImageGreen == null)
      {
        addGpsImages();
      }

      progressBar.Location = new Point(1, StartPointYTitleByClient + 3);
      progressBar.Visible = false;
      progressBar.TabStop = false;
    }

    /// <summary>
    /// Loads the four 23x24 images when the green one is missing. If their height is more than nine
    /// times gpsBoxStartLocationY, all four are scaled by the same ratio: with an offset of 2 the
    /// limit is 18, so 24 pixel images are scaled by 0.75. The scaled copies replace the shared
    /// references.
    /// </summary>
    void addGpsImages()
    {
      if (GpsImageGreen == null)
      {
        GpsImageGreen = ImageManager.getInstance().get("notifications\\ledgreen.png", 23, 24);
        GpsImageGray = ImageManager.getInstance().get("notifications\\ledgray.png", 23, 24);
        GpsImageRed = ImageManager.getInstance().get("notifications\\ledred.png", 23, 24);
        GpsImageDemo = ImageManager.getInstance().get("notifications\\ledsimulation.png", 23, 24);
        int heightImage = GpsImageGreen.Size.Height;
        if(heightImage>9*gpsBoxStartLocationY){//max size of gps notification - avoid oversized icons on small resolution screens
          float propertyToStayWith = (9 * gpsBoxStartLocationY);
          float percentToChangeSizeOfImg = propertyToStayWith / heightImage;

          GpsImageGreen = ImageManager.resizeImage(GpsImageGreen, percentToChangeSizeOfImg);
          GpsImageGray = ImageManager.resizeImage(GpsImageGray, percentToChangeSizeOfImg);
          GpsImageRed = ImageManager.resizeImage(GpsImageRed, percentToChangeSizeOfImg);
          GpsImageDemo = ImageManager.resizeImage(GpsImageDemo, percentToChangeSizeOfImg);
        }
      }
    }

    /// <summary>
    /// Loads the gray image when it is missing, since addTitle needs its width to offset the title.
    /// </summary>
    public int getGpsImageWidth()
    {
      if (GpsImageGray == null)
      {
        GpsImageGray = ImageManager.getInstance().get("notifications\\ledgray.png", 23, 24);
      }

      return GpsImageGray.Size.Width;
    }

    /// <summary>
    /// Returns false if the gray image cannot be loaded. Otherwise it creates the icon once per
    /// screen, refreshes the status from the data manager, and positions and sizes the icon to the
    /// gray image. Adding it to Controls is left to addTopComponents.
    /// </summary>
    public bool buildGpsPictureBox()
    {
      addGpsImages();
      if (GpsImageGray == null)
      {
        return false;
      }
      if (GpsStateIcon == null)
      {
        GpsStateIcon = new LNImagePanel();
        GpsStateIcon.Name = "GpsStateIcon";
        GpsStateIcon.TabStop = false;
      }
      lastGpsStatus = dataManager.getGpsStatus();
      GpsStateIcon.OnTopImage = getGPSCurrentImage();
      GpsStateIcon.Location = new Point(gpsBoxStartLocationX, 2 * gpsBoxStartLocationY);
      GpsStateIcon.Size = new Size(GpsImageGray.Width, GpsImageGray.Height);



      return true;
    }

    /// <summary>
    /// Returns true once added. The panel is sized to the image, and a null image gives false
    /// without adding anything.
    /// </summary>
    public bool addImage(Image image, Point topLeftPoint, int containerIndex,
                          LNImagePanel.TransparencyStatus tranStat)
    {
      if (image == null)
      {
        return false;
      }

      LNImagePanel imagePanel = new LNImagePanel();
      imagePanel.Name = "noname";
      imagePanel.OnTopImage = image;
      imagePanel.Location = topLeftPoint;
      imagePanel.Name = "";
      imagePanel.Size = new Size(image.Width, image.Height);
      imagePanel.Transparency = tranStat;
      imagePanel.paintBkByControlSize = true;
      imagePanel.TabStop = false;
      if (containerIndex == Consts.NO_CONTAINER_INDEX)
      {
        imagePanel.Transparency = tranStat;
        this.Controls.Add(imagePanel);
      }
      else
      {
        LnContainer container = (LnContainer)this.Controls[containerIndex];
        imagePanel.Transparency = tranStat;
        container.Controls.Add(imagePanel);
      }
      return true;
    }




    public virtual bool addTitle()
    {
      return addTitle(false, false);
    }

    /// <summary>
    /// Needs a non-null Title. The title label is fixed-size and centered. It starts after the GPS
    /// icon width, spans to the right edge and is StartPointYTitleByClient high, and it is added
    /// directly to the form through addNonSelectedLabel(-1). With a separator, plain one-pixel
    /// Labels are stacked directly below it.
    /// </summary>
    public virtual bool addTitle(bool isNightMode, bool withLineSeparator)
    {
      if (Title == null)
      {
        return false;
      }

      Font titleFont = parentScreenManager.getTitleFont();

      Point startPoint = new Point(getGpsImageWidth(), getStartPointY());

      Size labelSize = new Size(ClientSize.Width - getGpsImageWidth(), StartPointYTitleByClient);
      
      LnControlProperties titleProperties = new LnControlProperties(Title, labelSize, startPoint,
        false, false, ContentAlignment.TopCenter);
      titleProperties.ctrlfont = titleFont;
      titleProperties.fontColor = isNightMode ? Theme.NIGHT_MODE_COLOR_TEXT : Theme.TITLE_COLOR;
      titleProperties.isFixedSize = true;
      titleIndex = addNonSelectedLabel(-1, titleProperties);

      if (withLineSeparator)
      {
        for (int i = 0; i < TITLE_SEPARATOR_WIDTH; i++)
        {

          Label topBorder = new Label();
          topBorder.Location = new Point(0, startPoint.Y + labelSize.Height + i);
          topBorder.Size = new Size(this.ClientSize.Width, 1);
          topBorder.BackColor = Theme.TITLE_SEPARATOR_COLOR[i];
          this.Controls.Add(topBorder);

        }
      }

      return true;
    }

    /// <summary>
    /// The screen manager decides whether this screen has top components; if it has, the progress
    /// bar is added first and then the freshly built GPS icon.
    /// </summary>
    public virtual void addTopComponents()
    {
      if (!parentScreenManager.addTopComponents())
      {
        return;
      }
      this.Controls.Add(progressBar);

      buildGpsPictureBox();
      this.Controls.Add(GpsStateIcon);
    }

    //insert components right to the top components( which are title and notification icon).
    public virtual void insertInitialComponents()
    {

    }

    public virtual LNScreen build(bool bTitle)
    {
      return build(bTitle, false, true);
    }

    /// <summary>
    /// Builds in a fixed order: the title (an empty Title becomes " " so it is still created), then
    /// the insertInitialComponents hook for subclasses, then KeyPreview and the key handlers. The
    /// handlers are subscribed again on each call.
    /// </summary>
    public virtual LNScreen build(bool bTitle, bool isNightMode, bool toAddTitleSeparator)
    {
      if (bTitle)
      {
        if (string.IsNullOrEmpty(Title))
        {
          Title = " ";
        }
        addTitle(isNightMode, toAddTitleSeparator);
      }

      //Add additional (context specific) components
      insertInitialComponents();
      this.KeyPreview = true;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LNScreen_KeyDown);
      this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LNScreen_keyUp);
      this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LNScreen_KeyPress);

      return this;
    }


    public void BackToPrevScreen()
    {
      switchToNextScreen(MainFSM.SCREENS.SCREEN_BACK, false);
    }

    public void switchToNextScreen(MainFSM.SCREENS screenID)
    {
      switchToNextScreen(screenID, false);
    }

    private delegate void SetSwitchToNextScreen(MainFSM.SCREENS screenID, bool toRebuildTheCurrentScreen);
    /// <summary>
    /// The switch itself is done by MainFSM on the UI thread; passing true asks it to rebuild the
    /// current screen, as checkIfRebuildAndMemorizeSize does after a rotation.
    /// </summary>
    public void switchToNextScreen(MainFSM.SCREENS screenID, bool toRebuildTheCurrentScreen)
    {
      if (this.InvokeRequired)
      {
        SetSwitchToNextScreen d = new SetSwitchToNextScreen(switchToNextScreen);
        this.Invoke(d, new object[] { screenID, toRebuildTheCurrentScreen});
      }
      else
      {
        MainFSM.getInstance().switchScreen(screenID, toRebuildTheCurrentScreen);
      }
    }

    /// <summary>
    /// With a null control, addControlToScreen creates only the label, so the label slot of its
    /// result is returned.
    /// </summary>
    protected int addLabel(ArrayList arProperties, bool ignoreLangLtr, ContentAlignment contAlign, bool withBorder, int containerIndex)
    {
      return addControlToScreen(null, arProperties, ignoreLangLtr, contAlign, this.Font,
                                Theme.LNSCREEN_LABEL_DEF_BACKGROUND_COLOR, Theme.LNSCREEN_LABEL_DEF_FONT_COLOR, withBorder, containerIndex)[LABEL_INDEX_LOCATION];
    }

    protected int[] addTextBox(ArrayList arProperties, int containerIndex)
    {
      LNTextBox textbox = new LNTextBox();
      if (MainFSM.getInstance().m_dataManager.isLanguageLTR())
      {
        textbox.TextAlign = HorizontalAlignment.Left;
      }
      else
      {
        textbox.TextAlign = HorizontalAlignment.Right;
      }

      return addControlToScreen(textbox, arProperties, containerIndex);
    }

    /// <summary>
    /// A Standard button is 96 pixels wide, and other types take the "w,h" width. The height is
    /// then always replaced by buttonHeight, so a Centre_X size of "220,23" gives a button 220 wide
    /// and buttonHeight high. The caption also becomes the Name. Returns the index on the form or
    /// inside the container.
    /// </summary>
    protected int addButton(ArrayList arProperties, int containerIndex)
    {
      LNButton btn = new LNButton();
      btn.Tag = arProperties[(int)ControlProperties.Type];
      btn.Text = arProperties[(int)ControlProperties.Label].ToString();
      btn.Name = btn.Text;
      string strProperty = arProperties[(int)ControlProperties.Location].ToString();
      btn.Location = ConvertFromStringToPoint(strProperty);
      int sizeType = (int)arProperties[(int)ControlProperties.SizeType];
      if (sizeType == (int)ControlSizeType.Standard)
      {
        btn.Size = new Size(StandardButtonWidth, StandardControlHeight);
      }
      else
      {
        strProperty = arProperties[(int)ControlProperties.Size].ToString();
        btn.Size = ConvertFromStringToSize(strProperty);
      }
      btn.Size = new Size(btn.Size.Width, buttonHeight);
      sizeType = (int)arProperties[(int)ControlProperties.AnchorStyles];
      btn.Anchor = (AnchorStyles)sizeType;
      sizeType = (int)arProperties[(int)ControlProperties.TabIndex];
      btn.TabIndex = sizeType;
      btn.Font = this.Font;
      btn.BackGroundImage = null;
      if (containerIndex != Consts.NO_CONTAINER_INDEX)
      {
        LnContainer container = (LnContainer)this.Controls[containerIndex];
        container.Controls.Add(btn);
        return container.Controls.IndexOf(btn);
      }
      else
      {
        this.Controls.Add(btn);
        return this.Controls.IndexOf(btn);
      }
    }

    /// <summary>
    /// The combo is editable (DropDown) only when drop-downs are supported and free text is
    /// requested; otherwise it is a fixed list. SupportFreeText keeps the request either way, which
    /// later decides whether the Othr entry is added.
    /// </summary>
    protected int[] addComboBox(ArrayList arProperties, bool supportOtherText, int containerIndex)
    {
      LNComboBox comboBox = new LNComboBox();
      comboBox.KeyDown += comboBox.ComboBox_KeyDown;

      comboBox.SelectedIndexChanged += comboBox.ComboBox_SelectedIndexChanged;
      if (isDropDownSupported && supportOtherText == true)
      {
        comboBox.DropDownStyle = ComboBoxStyle.DropDown;
      }
      else
      {
        comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      }
      comboBox.SupportFreeText = supportOtherText;
      comboBox.DisplayMember = "index";
      comboBox.ValueMember = "object";
      return addControlToScreen(comboBox, arProperties, containerIndex);
    }

    /// <summary>
    /// Mirrors an x position for right-to-left languages: x = 10 on a 240 pixel wide client becomes
    /// 230.
    /// </summary>
    private Point getPointByLtrLocation(Point originPoint)
    {
      bool isTextLTRLang = MainFSM.getInstance().m_dataManager.isLanguageLTR();
      if (isTextLTRLang)
      {
        return new Point(originPoint.X, originPoint.Y);
      }
      else
      {
        return new Point(ClientSize.Width - originPoint.X, originPoint.Y);
      }
    }

    /// <summary>
    /// Like the method above, but also shifts the point by the row start from the reading side.
    /// </summary>
    private Point getPointByLtrLocationOld(Point originPoint)
    {
      bool isTextLTRLang = MainFSM.getInstance().m_dataManager.isLanguageLTR();
      if (isTextLTRLang)
      {
        return new Point(originPoint.X + StandardXRowStart, originPoint.Y);
      }
      else
      {
        return new Point(ClientSize.Width - originPoint.X - StandardXRowStart, originPoint.Y);
      }
    }

    private int[] addControlToScreen(Control control, ArrayList arProperties, int containerIndex)
    {
      return addControlToScreen(control, arProperties, false, ContentAlignment.TopLeft, this.Font, Theme.LNSCREEN_CONTROL_DEF_BACKGROUND_COLOR,
                                    Theme.LNSCREEN_CONTROL_DEF_FONT_COLOR, false, containerIndex);
    }

    private int[] addControlToScreen(Control control, ArrayList arProperties)
    {
      return addControlToScreen(control, arProperties, Consts.NO_CONTAINER_INDEX);
    }

    private int[] addControlToScreen(Control control, ArrayList arProperties, bool ignoreLangLtr,
                                     ContentAlignment contAlign, Font ctrlfont, Color backColor,
                                     Color fontColor, bool withBorder)
    {
      return addControlToScreen(control, arProperties, ignoreLangLtr, contAlign,
                                ctrlfont, backColor, fontColor, withBorder, Consts.NO_CONTAINER_INDEX);
    }

    /// <summary>
    /// Places a control and its caption, and returns their indexes as [control, label]. Example,
    /// left to right on a 240 pixel form with row start 4, a 144x23 control, StartPoint (10,60) and
    /// caption "City": the control moves to x = 240-4-144 = 92 and the label takes x = 10 with
    /// width 82. Right to left, a text box or combo with a caption stays at 10 and the label goes
    /// to 154 with width 240-4-154 = 82. ignoreLangLtr forces the left-to-right layout and uses
    /// contAlign for the label.
    /// </summary>
    private int[] addControlToScreen(Control control, ArrayList arProperties, bool ignoreLangLtr,
                                     ContentAlignment contAlign, Font ctrlfont, Color backColor,
                                     Color fontColor, bool withBorder, int containerIndex)
    {
      int[] addedIndexes = new int[] { -1, -1 };
#region local vars
      string strLabel = "";
      string strProperty = "";
      string strName = "";
      AnchorStyles anchorStyle = AnchorStyles.None;
      bool isTextLTRLang = MainFSM.getInstance().m_dataManager.isLanguageLTR();
      if (ignoreLangLtr)
      {
        isTextLTRLang = true;
      }

      #endregion

      strProperty = arProperties[(int)ControlProperties.Location].ToString();
      Point location = ConvertFromStringToPoint(strProperty);
      //keep the original point for the label on the right-left languge
      Point locationLabelOrig = new Point(location.X, location.Y);
      int sizeType = (int)arProperties[(int)ControlProperties.AnchorStyles];
      anchorStyle = (AnchorStyles)sizeType;
      strLabel = arProperties[(int)ControlProperties.Label].ToString();

      //The Name is used for caption.
      strName = arProperties[(int)ControlProperties.Name].ToString();
      if (control != null)
      {
        control.Name = strName;
        sizeType = (int)arProperties[(int)ControlProperties.SizeType];
        Size size;
        if (sizeType == (int)ControlSizeType.Standard)
        {
          size = new Size(StandardControlWidth, StandardControlHeight);
        }
        else
        {
          strProperty = arProperties[(int)ControlProperties.Size].ToString();
          size = ConvertFromStringToSize(strProperty);
        }

        if (isTextLTRLang)
        {
          // On the form every control is pushed to the right end of the row. Inside a container it
          // moves only when a caption needs the space on its left, and the scroll bar gap is also
          // kept free.
          if (containerIndex == Consts.NO_CONTAINER_INDEX)
          {
            location.X = ClientSize.Width - StandardXRowStart - size.Width;
          }
          else
          {
            LnContainer container = (LnContainer)this.Controls[containerIndex];
            if (strLabel.Length > 0)
            {
              location.X = container.Size.Width - StandardXRowStart - size.Width - xDistToScrollBar;
            }
          }
        }
        else if (control is LNTextBox || control is LNComboBox)
        {
          // Right to left, only text boxes and combos without a caption are pushed to the right
          // end; with a caption, the control keeps its given x and the caption goes to its right.
          if (containerIndex == Consts.NO_CONTAINER_INDEX)
          {
            if (strLabel.Length == 0)
            {
              location.X = ClientSize.Width - StandardXRowStart - size.Width;
            }
          }
          else
          {
            LnContainer container = (LnContainer)this.Controls[containerIndex];
            if (strLabel.Length == 0)
            {
              location.X = container.Size.Width - StandardXRowStart - size.Width - xDistToScrollBar;
            }
          }
        }

        control.Size = size;
        control.Tag = arProperties[(int)ControlProperties.Type];
        control.Text = "";
        control.Location = location;
        control.Anchor = anchorStyle;
        control.TabIndex = (int)arProperties[(int)ControlProperties.TabIndex];
        control.Font = this.Font;

        //Container
        if (containerIndex == Consts.NO_CONTAINER_INDEX)
        {
          this.Controls.Add(control);
          addedIndexes[CONTROL_INDEX_LOCATION] = this.Controls.IndexOf(control);

        }
        else
        {
          LnContainer container = (LnContainer)this.Controls[containerIndex];
          container.Controls.Add(control);
          addedIndexes[CONTROL_INDEX_LOCATION] = container.Controls.IndexOf(control);
        }
      }
      // The label is created when the call is for a caption only or the caption text is not empty;
      // its size comes from the slots only in the caption-only case.
      if (control == null || strLabel.Length > 0)
      {
        Size sizeLabel;
        if (control == null)
        {
          sizeType = (int)arProperties[(int)ControlProperties.SizeType];
          if (sizeType == (int)ControlSizeType.Standard)
          {
            sizeLabel = new Size(StandardControlWidth, StandardControlHeight);
          }
          else
          {
            strProperty = arProperties[(int)ControlProperties.Size].ToString();
            sizeLabel = ConvertFromStringToSize(strProperty);
          }
        }
        else if (isTextLTRLang)
        {
          // The caption fills the space from the original x up to where the control now starts.
          sizeLabel = new Size(location.X - locationLabelOrig.X, StandardControlHeight);
          location.X = locationLabelOrig.X;
        }
        else
        {
          location.X = location.X + control.Size.Width;
          sizeLabel = new Size(0, StandardControlHeight);
          if (containerIndex == Consts.NO_CONTAINER_INDEX)
          {
            sizeLabel.Width = ClientSize.Width - StandardXRowStart - location.X;
          }
          else
          {
            LnContainer container = (LnContainer)this.Controls[containerIndex];
            sizeLabel.Width = container.Size.Width - StandardXRowStart - location.X - xDistToScrollBar;
          }
        }
        if (!ignoreLangLtr)
        {
          addedIndexes[LABEL_INDEX_LOCATION] = addLabelToPictureBk(strLabel, location,
                          getAlign(true), ctrlfont,
                          sizeLabel,
                          fontColor,
                          withBorder, containerIndex);
        }
        else
        {
          addedIndexes[LABEL_INDEX_LOCATION] = addLabelToPictureBk(strLabel, location,
                          contAlign, ctrlfont,
                          sizeLabel,
                          fontColor,
                          withBorder, containerIndex);
        }
      }
      return addedIndexes;
    }

    /// <summary>
    /// Width of the area that holds the control: the client width, or the width of the LnContainer
    /// at containerIndex.
    /// </summary>
    private int getClientSizeWidth(int containerIndex)
    {
      if (containerIndex == Consts.NO_CONTAINER_INDEX)
      {
        return ClientSize.Width;
      }
      LnContainer container = (LnContainer)this.Controls[containerIndex];
      return container.Size.Width;
    }

    /// <summary>
    /// The box is a square with the standard control height. Left to right, the label goes 5 pixels
    /// to its right and runs to the row end. Right to left, the box moves to the right edge and the
    /// label spans from the given x up to 5 pixels before it: on a 240 wide client with row start
    /// 4, a 23 pixel box and a 10 pixel scroll bar, the box is at 193 and a label starting at 10 is
    /// 178 wide. The label is added before the box, so it has the lower index.
    /// </summary>
    private int[] addCheckBox(ArrayList arProperties, int containerIndex)
    {
      string strProperty = "";
      string strName = "";
      bool isTextLTRLang = MainFSM.getInstance().m_dataManager.isLanguageLTR();

      LNCheckBox checkBox = new LNCheckBox();
      checkBox.Tag = arProperties[(int)ControlProperties.Type];
      checkBox.Size = new Size(StandardControlHeight, StandardControlHeight);
      strProperty = arProperties[(int)ControlProperties.Location].ToString();
      checkBox.Location = ConvertFromStringToPoint(strProperty);
      Point pointInLtr = ConvertFromStringToPoint(strProperty);
      if (!isTextLTRLang)
      {
        checkBox.Location = new Point(getClientSizeWidth(containerIndex) - StandardXRowStart - checkBox.Size.Width - 2 * MainFSM.getInstance().ScrollBarWidth, checkBox.Location.Y);
      }
      int sizeType = (int)arProperties[(int)ControlProperties.AnchorStyles];
      checkBox.Anchor = (AnchorStyles)sizeType;
      sizeType = (int)arProperties[(int)ControlProperties.TabIndex];
      checkBox.TabIndex = sizeType;
      checkBox.Font = this.Font;

      strName = arProperties[(int)ControlProperties.Label].ToString();
      Point locationLabel;
      Size sizeLabel;
      ContentAlignment alignLabel = getAlign(true);
      if (isTextLTRLang)
      {
        locationLabel = new Point(checkBox.Location.X + checkBox.Size.Width + StandardCheckBoxToLabelHorizSpacing, checkBox.Location.Y);
        sizeLabel = new Size(getClientSizeWidth(containerIndex) - locationLabel.X - StandardXRowStart, checkBox.Size.Height);
      }
      else
      {
        //position determined by isLanguageLTR above.
        locationLabel = pointInLtr;
        sizeLabel = new Size(checkBox.Location.X - StandardCheckBoxToLabelHorizSpacing - locationLabel.X, checkBox.Size.Height);
      }

      checkBox.BackGroundImage = null;
      int textAddedIndex = addLabelToPictureBk(strName, locationLabel,
                      alignLabel, this.Font, sizeLabel, 
                      Theme.LNSCREEN_CHECKBOX_DEF_COLOR, false, containerIndex);
      // The box keeps a reference to its label.
      checkBox.Label = (LnSelectedLabel)getControl(textAddedIndex, containerIndex);

      if (containerIndex == Consts.NO_CONTAINER_INDEX)
      {
        this.Controls.Add(checkBox);
        return new int[] { this.Controls.IndexOf(checkBox), textAddedIndex };
      }
      else
      {
        LnContainer container = (LnContainer)this.Controls[containerIndex];
        container.Controls.Add(checkBox);
        return new int[] { container.Controls.IndexOf(checkBox), textAddedIndex };
      }
    }

    private int addLabelToPictureBk(string strLabel, Point point, ContentAlignment align, Font font, Size size, Color colorInt)
    {
      return addLabelToPictureBk(strLabel, point, align, font, size, colorInt, false);
    }

    /// <summary>
    /// Wraps the text, position, alignment, font and color in LnControlProperties and lets
    /// addNonSelectedLabel build the label, which may split long text inside a container.
    /// </summary>
    private int addLabelToPictureBk(string strLabel, Point point, ContentAlignment align, Font font, Size size, Color colorInt, bool withBorder, int containerIndex)
    {

      LnControlProperties properties = new LnControlProperties(strLabel, size, 
                                                              point, false, 
                                                              false, align);
      properties.ctrlfont = font;
      properties.fontColor = colorInt;
      return addNonSelectedLabel(containerIndex, properties);
    }

    private int addLabelToPictureBk(string strLabel, Point point, ContentAlignment align, Font font, Size size, Color colorInt, bool withBorder)
    {
      return addLabelToPictureBk(strLabel, point, align, font, size, colorInt, withBorder, Consts.NO_CONTAINER_INDEX);
    }

    private void LNScreen_Resize(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// Does nothing without a data manager or with no Menu attached. The first call records the
    /// client size and orientation. Later calls react only when the orientation flips while this
    /// screen's manager is the current one: they record the new size, drop the shared GPS images so
    /// they reload at the new scale, publish the screen size to MainFSM and rebuild the current
    /// screen. Resizes that keep the orientation change nothing.
    /// </summary>
    protected void checkIfRebuildAndMemorizeSize()
    {
      // This code is needed to ensure that if adjust to land mode is selected the current screen is
      // rebuild to it fits to the new screen size.
      if (dataManager == null)
      {
        return;
      }
      if (Menu == null)
      {
        return;
      }
      if (previousClientHeight == 0 || previousClientWidth == 0)
      {
        previousClientHeight = ClientSize.Height;
        previousClientWidth = ClientSize.Width;
        isPrevOrientationPortrait = previousClientWidth < previousClientHeight;
      }
      else
      {
        bool isNewOrientationPortrait = ClientSize.Width < ClientSize.Height;
        if (isNewOrientationPortrait != isPrevOrientationPortrait &&
            parentScreenManager.getScreenManagerId() ==
            MainFSM.getInstance().getCurrentScreenManager().getScreenManagerId())
        {
          previousClientHeight = ClientSize.Height; //In case resize occurs in same orientation.
          previousClientWidth = ClientSize.Width;
          isPrevOrientationPortrait = previousClientWidth < previousClientHeight;

          resetGPSImages();
          MainFSM.SCREEN_HEIGHT = ClientSize.Height;
          MainFSM.SCREEN_WIDTH = ClientSize.Width;
          switchToNextScreen(MainFSM.getInstance().CurrentScreenId, true);
        }
        else
        {
          return;
        }
      }
    }
    /// <summary>
    /// Hides the GPS icon and marks the screen as just activated before the screen manager's
    /// post-activation step runs.
    /// </summary>
    public virtual void LNScreen_Activated(object sender, System.EventArgs e)
    {
      if (GpsStateIcon != null)
      {
        GpsStateIcon.SetVisible(false);
      }
      isJustActivated = true;
      parentScreenManager.postActivateScreen(sender, e);



    }

    /// <summary>
    /// Checks whether the container's selected item is an LNComboBox whose list is dropped down;
    /// keyDown leaves arrow keys alone in that case.
    /// </summary>
    public bool IsComboBoxOpen(LnContainer container)
    {
      int index = container.getSelectedIndex();
      return (container.Controls[index] is LNComboBox && ((LNComboBox)container.Controls[index]).DroppedDown);
    }

    /// <summary>
    /// Runs only when the screen manager lets the key through. Enter (char 13) on a focused direct
    /// child calls itemAction: with the child's form index, or with the container's selected index
    /// when the focused child is an LnContainer. Keys arriving while no direct child reports focus
    /// are ignored.
    /// </summary>
    protected virtual void LNScreen_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (!parentScreenManager.handleKeyPress(sender, e))
      {
        return;
      }
      int i = 0;
      for (; i < this.Controls.Count; i++)
      {
        if (this.Controls[i].Focused)
        {
          break;
        }
      }
      if (i >= this.Controls.Count)
      {
        return;
      }
      char c = e.KeyChar;
      if (c == 13)
      {
        if (MainFSM.getInstance().CurrentScreenManager != null)
        {
          if (this.Controls[i] is LnContainer)
          {
            i = ((LnContainer)this.Controls[i]).getSelectedIndex();
          }
          MainFSM.getInstance().CurrentScreenManager.itemAction(i);
        }
      }
    }



    /// <summary>
    /// Looks only at the form's direct children and returns -1 when none reports Focused.
    /// </summary>
    private int getFocusedIndex()
    {
      int focusedIndex = -1;
      for (int index = 0; index < this.Controls.Count; index++)
      {
        if (this.Controls[index].Focused)
        {
          focusedIndex = index;
          break;
        }
      }
      return focusedIndex;
    }

    protected virtual void LNScreen_keyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      int timeInMsecs = Environment.TickCount;
    }

    /// <summary>
    /// Moves focus for Up and Down and ignores keys repeated within 500 ms. Inside a container, Up
    /// from the first item jumps to previousButtonIndex, or else nextButtonIndex. With neither set
    /// it wraps to the last item, and in all other cases it goes to the previous available item.
    /// Outside a container, SelectNextControl moves backward; if focus lands on a container, the
    /// container's last available item is focused, or the original control gets focus back.
    /// </summary>
    public void keyDown(Keys keyData)
    {
      int timeInMsecs = Environment.TickCount;
      if (timeInMsecs - lastKeyTimeInMsecs > theSameKeyPeriodInMsecs)
      {
        lastKeyTimeInMsecs = timeInMsecs;
      }
      else
      {
        return;
      }

      int i = getFocusedIndex();
      if (i >= this.Controls.Count || i == -1)
      {
        return;
      }
      Control ctrl;
      switch (keyData)
      {
        case (Keys.Up):
          int nextIndex = 0;
          if (this.Controls[i] is LnContainer)
          {

            LnContainer container = (LnContainer)this.Controls[i];
            int lastIndex = container.Controls.Count;
            if (IsComboBoxOpen(container))
            {
              return;
            }
            int focusedControlIndex = container.getSelectedIndex();
            bool rewindBack = (focusedControlIndex == 0);
            if (rewindBack && previousButtonIndex != -1)
            {
              {
                nextIndex = -1;
                this.Controls[previousButtonIndex].Focus();
              }
              return;
            }
            else if (rewindBack && nextButtonIndex != -1)
            {
              {
                nextIndex = -1;
                this.Controls[nextButtonIndex].Focus();
              }
              return;
            }
            else if (!rewindBack)
            {
              nextIndex = container.getPreviousAvailableIndexFrom(focusedControlIndex);
            }
            else
            {
              nextIndex = lastIndex - 1;
            }

            if (focusedControlIndex != nextIndex)
            {
              // Before item 1 receives focus, a title label at item 0 receives it first, so both
              // take focus in turn.
              if (nextIndex == 1 && container.Controls[0] is LnSelectedLabel)
              {
                container.Controls[0].Focus(); // focus on title in container
              }
              container.Controls[nextIndex].Focus();

              return;
            }
          }
          else
          {
            this.SelectNextControl(this.Controls[i], false, true, false, true); // up
            int newIndex = getFocusedIndex();
            if (newIndex == -1 || newIndex >= this.Controls.Count)
            {
              this.Controls[i].Focus();
              return;
            }

            ctrl = this.Controls[newIndex];
            {
              if (!(ctrl is LnContainer))
              {
                return;
              }
              else
              {
                if (((LnContainer)ctrl).hasFocusedItem())
                {
                  ((LnContainer)ctrl).setFocusToLastAvailableControl();
                  return;
                }
                else
                {
                  this.Controls[i].Focus();
                }
              }
            }
          }
          break;
        case (Keys.Down):
          nextIndex = 0;
          if (this.Controls[i] is LnContainer)
          {
            LnContainer container = (LnContainer)this.Controls[i];

            int lastIndex = container.Controls.Count;
            if (IsComboBoxOpen(container))
            {
              return;
            }
            // Down from the last item jumps to nextButtonIndex, or else previousButtonIndex.
            // Otherwise the scan starts at the next item, wrapping to 0, and stops at the first
            // enabled, tab-stop and visible one. With 5 items, focus on 2 and item 3 disabled,
            // focus moves to 4. If the scan comes back to the focused item, focus stays where it
            // is.
            int focusedControlIndex = container.getSelectedIndex();
            bool lastControlFocused = (focusedControlIndex + 1 == lastIndex);
            if (lastControlFocused && nextButtonIndex != -1)
            {
              {
                nextIndex = -1;
                this.Controls[nextButtonIndex].Focus();
              }
              return;
            }
            else if (lastControlFocused && previousButtonIndex != -1)
            {
              {
                nextIndex = -1;
                this.Controls[previousButtonIndex].Focus();
              }
              return;
            }
            else
            {
              nextIndex = lastControlFocused ? 0 : focusedControlIndex + 1;
              while (focusedControlIndex != nextIndex && nextIndex < lastIndex)
              {
                if (container.Controls[nextIndex].Enabled && container.Controls[nextIndex].TabStop
                  && container.Controls[nextIndex].Visible) //if a control is not to be selected
                {
                  break;
                }
                int potentialNextIndex = (nextIndex + 1 >= lastIndex ? 0 : nextIndex + 1);
                nextIndex = potentialNextIndex;
              }
            }

            if (focusedControlIndex != nextIndex)
            {
              container.Controls[nextIndex].Focus();
              return;
            }
          }
          else
          {

            // Moves forward among the form's controls; when focus lands on a container, the
            // container's first available item is focused, or the original control gets focus
            // back.
            this.SelectNextControl(this.Controls[i], true, true, false, true); // down
            int newIndex = getFocusedIndex();
            if (newIndex == -1 || newIndex >= this.Controls.Count)
            {
              this.Controls[i].Focus();
              return;
            }

            ctrl = this.Controls[newIndex];
            if (!(ctrl is LnContainer))
            {
              return;
            }
            else
            {
              if (((LnContainer)ctrl).hasFocusedItem())
              {
                ((LnContainer)ctrl).setFocusToFirstAvailableControl();
                return;
              }
              else
              {
                this.Controls[i].Focus();
              }
            }
          }
          break;
      }
    }



    /// <summary>
    /// The screen manager sees each key first and can consume it. KeyData includes modifier keys,
    /// so Shift+Up does not match the Up case in keyDown.
    /// </summary>
    protected virtual void LNScreen_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (!parentScreenManager.handleKeyDown(sender, e))
      {
        return;
      }
      keyDown(e.KeyData);
    }



    /// <summary>
    /// Returns the focused direct child, or null for an empty or disposed form or when none reports
    /// focus.
    /// </summary>
    public Control getSelectedControl()
    {
      int i;
      if (this.Controls == null)
      {
        return null;
      }
      try
      {
        if (this.Controls.Count > 0)
        {
          i = this.Controls.Count;
        }
        else
        {
          return null;
        }
      }
      catch (Exception)
      {
        return null;
      }
      for (i = 0; i < this.Controls.Count; i++)
      {
        if (this.Controls[i].Focused)
        {
          return this.Controls[i];
        }
      }
      return null;

    }

    /// <summary>
    /// Only runs the orientation check; the base method is not called, so the Resize event is not
    /// raised from here.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      checkIfRebuildAndMemorizeSize();
    }

    /// <summary>
    /// Calls lnDispose on each direct child that is an LNControl; other children make the cast
    /// throw, which is swallowed. The count is read once, before the loop. The input device is
    /// turned off afterwards if it is enabled.
    /// </summary>
    public void finalizeScreen()
    {
      int controlsCount = 0;
      try
      {
        controlsCount = this.Controls.Count;
      }
      catch (ObjectDisposedException)
      {
      }
      if (this.Controls != null &&
          controlsCount > 0)
      {
        for (int i = 0; i < controlsCount; i++)
        {
          try
          {
            ((LNControl)this.Controls[i]).lnDispose();
          }
          catch(Exception)
          {
          }

        }
      }
      if (InputDevice.getInstance().Enabled)
      {
        InputDevice.getInstance().Enabled = false;
      }
    }
  }
}
