/*
 * Lets the user pick the GPS source and watch the GPS status. build places a port label bound to a
 * combo box, a status label with its live value, and Apply; UpdateNotify refills the combo with
 * the internal GPS entry followed by the serial ports and selects the stored choice; animate reads
 * the status string on each call and rewrites the value label only when the text changed. Apply,
 * by click or keypad, saves the choice, ends the location provider's read loop and sets
 * mainForm.IsReOpenGPSExternal. Every control is reached through indices recorded in build, so
 * build must run first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.uiitems;
using com.renvavo.infra.ui;

namespace com.renvavo.amaze.screens
{
    /// <summary>
    /// GPS selection: the internal GPS or one of the serial ports found, and the GPS status. Apply
    /// stores the choice and has the timer reopen the GPS on it.
    /// </summary>
    public class GpsScanScreenManager : LNScreenManager
    {
        private MenuItem menuItemHelp;
        private MenuItem menuItemHelpScan;
        private MenuItem menuItemHelpGpsStats;

        /// <summary>
        /// Control indices filled in by build; -1 until then.
        /// </summary>
        private int iPortComboIdx = -1;
        private int iStatusIdx = -1;
        private int iApplyButtonIdx = -1;

        /// <summary>
        /// Status text currently shown; animate compares against it so the label is rewritten only
        /// when the status text changes.
        /// </summary>
        private string lastStatus;

        public GpsScanScreenManager(MainFSM f, MainFSM.SCREENS screenID)
            : base(f, screenID)
        {
        }

        /// <summary>
        /// Port label and combo, status label and value, then Apply at the bottom.
        /// </summary>
        public override LNScreen build()
        {
            screen.SuspendLayout();
            addContainer();
            Point pos = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);
            screen.Name = AmazeDictionary.get("BTSearch");
            screen.Title = screen.Name;

            int portLabelIdx = screen.addLabel(AmazeDictionary.get("Port"), pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            Control portLabel = screen.getControl(portLabelIdx, containerIndex);
            pos.Y += portLabel.Height;
            // addComboBox returns an array of indices; its first element is the combo.
            iPortComboIdx = screen.addComboBox("", pos, LNScreen.ControlSizeType.Maximize_X, false, containerIndex)[0];
            Control portCombo = screen.getControl(iPortComboIdx, containerIndex);
            ((LnSelectedLabel)portLabel).mainControl = portCombo;
            portLabel.TabStop = true;
            pos.Y += portCombo.Height + LNScreen.StandardControlVerticalSpacing;

            int statusLabelIdx = screen.addLabel(AmazeDictionary.get("GPSStatsStatusLabel"), pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            pos.Y += screen.getControl(statusLabelIdx, containerIndex).Height;
            // The initial status is cached here, so the first animate call changes the label only
            // when the status has moved on since build.
            lastStatus = dataManager.getGpsStatusStr();
            iStatusIdx = screen.addLabel(lastStatus, pos, LNScreen.ControlSizeType.Maximize_X, containerIndex);
            pos.Y += screen.getControl(iStatusIdx, containerIndex).Height + LNScreen.StandardControlVerticalSpacing;

            pos.X = LNScreen.StandardControlXStart;
            pos.Y = screen.getYLocationForButtonBottom(pos.Y, containerIndex);
            iApplyButtonIdx = screen.addButton(AmazeDictionary.get("BApply"), pos, containerIndex);
            screen.getControl(iApplyButtonIdx, containerIndex).Click += new EventHandler(onApplyButton_Click);

            BuildBasicMenu();
            base.build();
            screen.ResumeLayout(false);
            return screen;
        }

        /// <summary>
        /// Menu: Help (scan, GPS status) and Main menu; Back on the right.
        /// </summary>
        public override void BuildBasicMenu()
        {
            // Built only once; later calls leave the menu and its handlers as they are.
            if (menuItemHelp == null)
            {
                menuItemHelpScan = new MenuItem();
                menuItemHelpScan.Text = AmazeDictionary.get("BTSearch");
                menuItemHelpScan.Click += new EventHandler(menuItemHelpScan_Click);

                menuItemHelpGpsStats = new MenuItem();
                menuItemHelpGpsStats.Text = AmazeDictionary.get("GPSStatsStatusLabel");
                menuItemHelpGpsStats.Click += new EventHandler(menuItemHelpGpsStats_Click);

                menuItemHelp = new MenuItem();
                menuItemHelp.Text = AmazeDictionary.get("THlp");
                menuItemHelp.MenuItems.Add(menuItemHelpScan);
                menuItemHelp.MenuItems.Add(menuItemHelpGpsStats);
                BuildBasicMenu(new MenuItem[] { menuItemHelp });
            }
        }

        private void menuItemHelpScan_Click(object sender, EventArgs e)
        {
            getHelpData(LLPManager.LLP_RESOURCE_ID_BLUETOOTH_SCAN_HELP, AmazeDictionary.get("BTSearch"), null);
        }

        private void menuItemHelpGpsStats_Click(object sender, EventArgs e)
        {
            getHelpData(LLPManager.LLP_RESOURCE_ID_GPS_STATS_HELP, AmazeDictionary.get("GPSStatsStatusLabel"), null);
        }

        /// <summary>
        /// Lists the internal GPS and the serial ports, with the stored choice selected.
        /// </summary>
        public override void UpdateNotify(MainFSM.SCREENS screenID)
        {
            string internalGps = AmazeDictionary.get("IntGPS");
            string[] ports = mainForm.GetSerialPorts();
            // One more slot than there are ports, for the internal GPS at index 0: ports {"COM1",
            // "COM4"} give {internal GPS, "COM1", "COM4"}; a null port list gives only the
            // internal GPS entry.
            string[] choices = new string[(ports == null ? 0 : ports.Length) + 1];
            choices[0] = internalGps;
            if (ports != null)
            {
                ports.CopyTo(choices, 1);
            }
            screen.UpdateStrComboData(iPortComboIdx, choices, containerIndex);
            UserSetttings us = dataManager.userSettings;
            // The internal GPS entry is selected by its localized text; otherwise the stored
            // GpsUrl is selected.
            screen.SetStrComboSelectItem(iPortComboIdx, us.IsInternalGps ? internalGps : us.GpsUrl, containerIndex);
        }

        /// <summary>
        /// Keeps the status value up to date.
        /// </summary>
        public override bool animate()
        {
            // The base result is kept, so the screen reports a change when either the base or the
            // status changed.
            bool screenHasChanged = base.animate();
            string status = dataManager.getGpsStatusStr();
            // getGpsStatusStr must not return null here, as Equals is called on its result.
            if (!status.Equals(lastStatus))
            {
                lastStatus = status;
                screen.SetTextData(iStatusIdx, status, containerIndex);
                screenHasChanged = true;
            }
            return screenHasChanged;
        }

        private void onApplyButton_Click(object sender, EventArgs e)
        {
            base.itemAction(sender, e);
            applyPort();
        }

        /// <summary>
        /// Stores the chosen GPS (the port becomes GpsUrl), ends the read loop on the old one and
        /// has the LNTimer reopen the GPS.
        /// </summary>
        private void applyPort()
        {
            AmazeDataObject chosen = screen.getItemContent(iPortComboIdx, containerIndex);
            // Nothing is saved when no item is chosen or its text is empty.
            if (chosen == null || string.IsNullOrEmpty(chosen.getString()))
            {
                return;
            }
            UserSetttings us = dataManager.userSettings;
            // The internal GPS is recognized only by matching the localized text that UpdateNotify
            // put first in the list.
            us.IsInternalGps = chosen.getString().Equals(AmazeDictionary.get("IntGPS"));
            // With the internal GPS chosen GpsUrl is left as it was, so the last external port
            // stays stored.
            if (!us.IsInternalGps)
            {
                us.GpsUrl = chosen.getString();
            }
            // The settings are stored before the old read loop is ended.
            StorageManager.getInstance().saveUserSettings(us);
            // us.GpsUrl is passed in both cases; with the internal GPS chosen it still holds the
            // last external port.
            mainForm.LocationProvider.FinishReadWorkingLoop(us.GpsUrl);
            // The flag is set only after the read loop was told to finish.
            mainForm.IsReOpenGPSExternal = true;
            screen.setMessage(AmazeDictionary.get("MsgLoadOk"), 1, 2, screenManagerId, false);
        }

        /// <summary>
        /// Apply from the keypad works like a click.
        /// </summary>
        public override int itemAction(int indexControl)
        {
            // The base handling runs for every index; only the Apply index applies the port, and
            // the index is returned unchanged.
            base.itemAction(indexControl);
            if (indexControl == iApplyButtonIdx)
            {
                applyPort();
            }
            return indexControl;
        }
    }
}
