/*
 * Builds the premium-activation screen inside one container from the provision-premium hashtable
 * held by dataManager. It can show a label with the user name and password, a remaining-time or
 * unlimited-time label, a title, a message, a terms-of-use button, an acceptance check box, and
 * buttons for SMS, link or call activation. Controls are placed top to bottom by moving one Point
 * down by each control's height. Each created control's index is stored in a field that stays -1
 * if the control is not built, and itemAction matches a clicked index against these fields. Terms
 * acceptance is stored in dataManager, and setButtonsEnableStatus enables or disables the payment
 * buttons from it.
 */
namespace com.renvavo.amaze.screens
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	using com.renvavo.amaze.engine;
	using com.renvavo.infra.ui;
	using com.renvavo.util;

	/// <summary>
	/// This screen handle Premium activate process.
	/// Series of screens to support various Services Request to activate premium service:SMS,Link,Call.
	/// </summary>
	public class ProvisionDataScreenManager : LNScreenManager
	{
		/// <summary>
		/// Each index stays -1 unless its control is built, so the enable logic and the itemAction
		/// dispatch both skip controls that are absent from this screen.
		/// </summary>
		private int fieldIndexButtonTermsOfUse = -1;
		private int fieldIndexCheckBoxAcceptTermsOfUse = -1;
		private int fieldIndexButtonSms = -1;
		private int fieldIndexButtonLink = -1;
		private int fieldIndexButtonCall = -1;
		private int fieldIndexButtonSmsSubscribe = -1;

		public ProvisionDataScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) :
			base(f, currentScreenManagerId)
		{
		}

		// Function for creating the payment screens
		// The screen is made with "container" that holds the choices for the payment
		public override LNScreen build()
		{
			// Point is a struct, so this running cursor is copied wherever it is passed.
			// handlePremiumServices therefore starts at the Y reached here, but its changes do not
			// come back.
			Point incontainerStartPoint = new Point(LNScreen.StandardXRowStart, LNScreen.StandardControlVerticalSpacing);

			// Layout stays suspended until the ResumeLayout call at the end of build, so adding
			// many controls does not trigger a layout pass for each one.
			screen.SuspendLayout();
			addContainer();

			string str = null;
			int index;

			// The label properties object is reused for each label that build adds. It copies the
			// cursor at this point, so later labels have to set location again.
			LnControlProperties lbl = new LnControlProperties("", new Size(screen.ClientSize.Width - LNScreen.StandardXRowStart , MainFSM.fontHeight),
				incontainerStartPoint, false, false, ContentAlignment.TopLeft);
			lbl.ctrlfont = screen.Font;
			lbl.borderWidth = 0;
			lbl.backColor = Theme.SUB_TITLE_COLOR;
			lbl.withBorder = false;

			if (!StringUtils.isEmpty(dataManager.userSettings.UserName))
			{
				str = AmazeDictionary.get("userNamePasswordLabelProvisionScreen");
				// The dictionary text holds {0} and {1} placeholders, which are filled with the
				// stored user name and password.
				str = StringUtils.replace(str, "{0}", dataManager.userSettings.UserName);
				str = StringUtils.replace(str, "{1}", dataManager.userSettings.Password);
				lbl.text = str;
				index = screen.addNonSelectedLabel(containerIndex, lbl);
				incontainerStartPoint.Y += screen.getControlHeight(index, containerIndex, true);
			}

			if ((dataManager.isFunctionalitySupported(2000001) == 1) &&
					dataManager.IsAuthenticated == 1)
			{
				int secondsToReregister = dataManager.TimeToReregister;
				// A value of -1 from TimeToReregister selects the unlimited-time text. Any other
				// value is written as a number of seconds, so 120 puts "120" in place of {0}.
				if (secondsToReregister != -1)
				{
					str = AmazeDictionary.get("LabelTimeTeaserText");
					str = StringUtils.replace(str, "{0}", secondsToReregister.ToString());
				}
				else
				{
					str = AmazeDictionary.get("UnlimitedTimeText");
				}
				lbl.text = str;
				lbl.forcedContAlign = screen.getAlign(true);
				incontainerStartPoint.X = LNScreen.StandardXRowStart;
				// This line is needed because lbl still holds the location it was given when
				// constructed. Without it, the time label would overlap the user-name label above
				// it.
				lbl.location = incontainerStartPoint;
				index = screen.addNonSelectedLabel(containerIndex, lbl);
				incontainerStartPoint.Y += screen.getControlHeight(index, containerIndex, false);
			}

			Hashtable provisionPremiumHash = dataManager.getProvisionPremiumHash();
			handlePremiumServices(provisionPremiumHash, incontainerStartPoint);

			// The menu is built before base.build runs. BuildBasicMenu returns early once
			// mainMenu1 exists, so a menu created by either path is never replaced.
			this.BuildBasicMenu();

			base.build();
			screen.ResumeLayout(false);
			return screen;
		}

		public override void BuildBasicMenu()
		{
			if (null != mainMenu1)
				return;

			// Only the provision-data screen id gets a menu with a single Exit item. The item text
			// comes from the hash key "MExit" and falls back to the dictionary when that value is
			// empty. All other ids use the base menu.
			if (getScreenManagerId() == MainFSM.SCREENS.SCREEN_PROVISION_DATA)
			{
				this.mainMenu1 = new MainMenu();
				menuItemExitOrBack = new MenuItem();

				string str = StringUtils.getStringFromHash(dataManager.getProvisionPremiumHash(), "MExit", false);
				if (StringUtils.isEmpty(str))
				{
					str = AmazeDictionary.get("MExit");
				}
				menuItemExitOrBack.Text = str;

				menuItemExitOrBack.Click += new EventHandler(this.menuItemExit_Click);

				mainMenu1.MenuItems.Add(menuItemExitOrBack);

				this.screen.Menu = this.mainMenu1;

				return;
			}

			base.BuildBasicMenu();
		}

		public override void menuItemExit_Click(object sender, EventArgs e)
		{
			// The flag is set before the base exit handler runs, so it is already in place when
			// that handler continues the exit.
			dataManager.waitForFinalReportResponseOrTimeout = 3;
			base.menuItemExit_Click(sender, e);
		}

		private void handlePremiumServices(Hashtable premiumHash, Point incontainerStartPoint)
		{
			// If the hash is null, nothing is added below the time label and no fields are set.
			// All buttons then stay -1, and itemAction never matches them.
			if (premiumHash != null)
			{
				LnControlProperties lbl = new LnControlProperties("", new Size(screen.ClientSize.Width - LNScreen.StandardXRowStart, MainFSM.fontHeight),
						incontainerStartPoint, false, false, ContentAlignment.TopLeft);
				lbl.ctrlfont = screen.Font;
				lbl.borderWidth = 0;
				lbl.withBorder = false;

				string str = StringUtils.getStringFromHash(premiumHash, "title", false);

				if (!StringUtils.isEmpty(str))
				{
					screen.Name = str;
					screen.Title = screen.Name;
				}

				str = StringUtils.getStringFromHash(premiumHash, "message", false);

				if (!StringUtils.isEmpty(str))
				{
					lbl.text = str;
					lbl.forcedContAlign = screen.getAlign(true);
					int index = screen.addNonSelectedLabel(containerIndex, lbl);
					incontainerStartPoint.Y += screen.getControlHeight(index, containerIndex, true);
				}

				str = StringUtils.getStringFromHash(premiumHash, "terms_of_use_button", false);

				// The terms-of-use button and the check box each need both a non-empty hash text
				// and the condition from dataManager. If either is missing, the index stays -1.
				if (!StringUtils.isEmpty(str) && dataManager.isSubscribeUnsubscribeButtonsConditionsExist())
				{
					incontainerStartPoint.X = LNScreen.StandardControlXStart;
					fieldIndexButtonTermsOfUse = screen.addButton(str, incontainerStartPoint, containerIndex);

					Control c = screen.getControl(fieldIndexButtonTermsOfUse, containerIndex);
					c.Click += new EventHandler(this.Button_Click);

					incontainerStartPoint.Y += screen.getControlHeight(fieldIndexButtonTermsOfUse, containerIndex, true);
				}

				str = StringUtils.getStringFromHash(premiumHash, "accept_terms_of_use_check_box_text", false);

				if (!StringUtils.isEmpty(str) && dataManager.isSubscribeUnsubscribeButtonsConditionsExist())
				{
					incontainerStartPoint.X = LNScreen.StandardXRowStart;
					int[] checkBoxFieldIndexes = screen.addCheckBox(str, incontainerStartPoint, LNScreen.ControlSizeType.Maximize_X, containerIndex);
					fieldIndexCheckBoxAcceptTermsOfUse = checkBoxFieldIndexes[0];

					Control c = screen.getControl(fieldIndexCheckBoxAcceptTermsOfUse, containerIndex);
					((LNCheckBox)(object)c).CheckStateChanged += new LNCheckBox.CheckHandler(this.onAcceptTermsCheckStateChanged);

					// addCheckBox returns two indexes. The row moves down by the taller of those
					// two controls so that the next control does not overlap either one.
					incontainerStartPoint.Y += (Math.Max(screen.getControlHeight(fieldIndexCheckBoxAcceptTermsOfUse,
						containerIndex, true), screen.getControlHeight(checkBoxFieldIndexes[1], containerIndex, true)));
				}

				bool isPremiumBySms = dataManager.isPremiumBySmsExist();
				bool isLinkInPremiumByOtherPaymentExistOrProvisionExist = dataManager.isLinkInPremiumByOtherPaymentExistOrProvisionExist();
				bool isCallingInPremiumByOtherPaymentExistOrProvisionExist = dataManager.isCallingInPremiumByOtherPaymentExistOrProvisionExist();
				bool isSmsSubscribeOnlyExistsInHash = dataManager.isSmsSubscribeOnlyExistsInHash();

				// This branch shows a single subscribe button when SMS is the only payment method
				// and the hash is marked subscribe-only. Otherwise the else branch adds one button
				// for each method that is available, in the order SMS, link, call.
				if (isPremiumBySms && !isLinkInPremiumByOtherPaymentExistOrProvisionExist &&
					!isCallingInPremiumByOtherPaymentExistOrProvisionExist && isSmsSubscribeOnlyExistsInHash)
				{
					str = StringUtils.getStringFromHash(premiumHash, "subscribe_sms_button", false);
					incontainerStartPoint.X = LNScreen.StandardControlXStart;
					fieldIndexButtonSmsSubscribe = screen.addButton(str, incontainerStartPoint, containerIndex);

					Control c = screen.getControl(fieldIndexButtonSmsSubscribe, containerIndex);
					c.Click += new EventHandler(this.Button_Click);
					incontainerStartPoint.Y += screen.getControlHeight(fieldIndexButtonSmsSubscribe, containerIndex, true);
				}
				else
				{
					// manage button premium by sms
					str = StringUtils.getStringFromHash(premiumHash, "sms_button", false);

					// The hash text is read before this check, but a button is added only when the
					// method is available.
					if (isPremiumBySms)
					{
						incontainerStartPoint.X = LNScreen.StandardControlXStart;
						fieldIndexButtonSms = screen.addButton(str, incontainerStartPoint, containerIndex);

						Control c = screen.getControl(fieldIndexButtonSms, containerIndex);
						c.Click += new EventHandler(this.Button_Click);
						incontainerStartPoint.Y += screen.getControlHeight(fieldIndexButtonSms, containerIndex, true);
					}

					// manage button premium by link
					str = StringUtils.getStringFromHash(premiumHash, "link_button", false);
					if (isLinkInPremiumByOtherPaymentExistOrProvisionExist)
					{
						incontainerStartPoint.X = LNScreen.StandardControlXStart;
						fieldIndexButtonLink = screen.addButton(str, incontainerStartPoint, containerIndex);

						Control c = screen.getControl(fieldIndexButtonLink, containerIndex);
						c.Click += new EventHandler(this.Button_Click);
						incontainerStartPoint.Y += screen.getControlHeight(fieldIndexButtonLink, containerIndex, true);
					}

					// manage button premium by phone
					str = StringUtils.getStringFromHash(premiumHash, "calling_phone_number_button", false);
					if (isCallingInPremiumByOtherPaymentExistOrProvisionExist)
					{
						incontainerStartPoint.X = LNScreen.StandardControlXStart;
						fieldIndexButtonCall = screen.addButton(str, incontainerStartPoint, containerIndex);

						Control c = screen.getControl(fieldIndexButtonCall, containerIndex);
						// The call button is always the last control, so the cursor is not
						// advanced after it.
						c.Click += new EventHandler(this.Button_Click);
					}
				}

				((LnContainer)(object)screen.getControl(containerIndex)).SetResultLabelWidthByNumberOfResults();
			}
		}

		// ---------------------------------------------------
		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			// The same manager can be notified for a different screen id. The check box and the
			// buttons are brought back in line with the acceptance flag kept in dataManager, which
			// keeps its value while screens change.
			screenManagerId = screenID;
			if (-1 != fieldIndexCheckBoxAcceptTermsOfUse)
			{
				screen.UpdateCheckBox(fieldIndexCheckBoxAcceptTermsOfUse,
					dataManager.isPremiumTermsOfUseAccepted, containerIndex);
			}
			setButtonsEnableStatus(dataManager.isPremiumTermsOfUseAccepted);
		}

		private void onAcceptTermsCheckStateChanged(bool isChecked)
		{
			// The stored flag is flipped rather than set from isChecked, so it tracks the box only
			// if each state change raises exactly one event.
			dataManager.isPremiumTermsOfUseAccepted = !(dataManager.isPremiumTermsOfUseAccepted);
			setButtonsEnableStatus(dataManager.isPremiumTermsOfUseAccepted);
		}

		private void setButtonsEnableStatus(bool enabled)
		{
			// With no acceptance check box there is nothing to accept, so every payment button
			// that exists is enabled whatever value is passed in.
			if (-1 == fieldIndexCheckBoxAcceptTermsOfUse)
			{
				enabled = true;
			}
			if (-1 != fieldIndexButtonSms)
			{
				screen.SetEnabledControl(fieldIndexButtonSms, enabled, containerIndex);
			}
			if (-1 != fieldIndexButtonLink)
			{
				screen.SetEnabledControl(fieldIndexButtonLink, enabled, containerIndex);
			}
			if (-1 != fieldIndexButtonCall)
			{
				screen.SetEnabledControl(fieldIndexButtonCall, enabled, containerIndex);
			}
			if (-1 != fieldIndexButtonSmsSubscribe)
			{
				screen.SetEnabledControl(fieldIndexButtonSmsSubscribe, enabled, containerIndex);
			}
		}

		private void Button_Click(object sender, EventArgs e)
		{
			// The clicked control is turned back into its index in the container and passed to
			// itemAction, so every button on the screen goes through one dispatch.
			itemAction(screen.getIndexOf((Control)sender, containerIndex));
		}

		private void termsOfUseButton_Click()
		{
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_TERMS_OF_USE_FOR_PREMIUM);
		}

		private void smsButton_Click()
		{
			screen.switchToNextScreen(MainFSM.SCREENS.SCREEN_PREMIUM_BY_SMS_MENU);
		}

		private void subscribyBySMSButton_Click()
		{
			// This hands subscription by SMS to dataManager, along with the hash key of the
			// message text.
			dataManager.handleSubscribeAndUnsubscribePremiumBySms("subscribe_sms_message", 115, 116);
		}

		public override int itemAction(int indexControl)
		{
			// The base handling runs first. After that, the index is checked against the field
			// indexes in a fixed order, and the first match picks the action.
			base.itemAction(indexControl);

			if (indexControl == fieldIndexButtonSmsSubscribe)
			{
				subscribyBySMSButton_Click();
			}
			else if (indexControl == fieldIndexButtonTermsOfUse)
			{
				termsOfUseButton_Click();
			}
			else if (indexControl == fieldIndexButtonSms)
			{
				smsButton_Click();
			}
			else if (indexControl == fieldIndexButtonLink)
			{
				handleSubscribeAndUnsubscribePremiumByLink("link");
			}
			else if (indexControl == fieldIndexButtonCall)
			{
				handleSubscribeAndUnsubscribePremiumByPhoneCall("calling_phone_number");
			}
			return indexControl;
		}

		private void handleSubscribeAndUnsubscribePremiumByLink(string linkPremium)
		{
			Hashtable h = dataManager.getProvisionPremiumHash();

			string link = StringUtils.getStringFromHash(h, linkPremium, false);
			string userName = escapeUrlValue(dataManager.userSettings.UserName);
			string password = escapeUrlValue(dataManager.userSettings.Password);
			string msisdn = escapeUrlValue(dataManager.userSettings.getMsisdn());

			// Each value is percent-encoded, so a user name such as "a&b" becomes "a%26b" and
			// cannot split the query. A null value joins in C# as an empty string, which gives
			// "user=&pass=...".
			link = link + "?user=" + userName + "&pass=" + password + "&msisdn=" + msisdn;
			PlatformRequest.browseToURL(link);
			// The WAP subscription flag is set right after the browser is opened. It does not wait
			// for any result from the page.
			dataManager.setSubscribeByWap(true);
		}

		private static string escapeUrlValue(string value)
		{
			// Null is returned unchanged because Uri.EscapeDataString throws ArgumentNullException
			// for null.
			if (value == null)
			{
				return null;
			}
			return Uri.EscapeDataString(value);
		}

		private void handleSubscribeAndUnsubscribePremiumByPhoneCall(string phonePremium)
		{
			Hashtable h = dataManager.getProvisionPremiumHash();
			string phone = StringUtils.getStringFromHash(h, phonePremium, false);
			// A missing or empty number in the hash means no call is placed, and the click does
			// nothing.
			if (!StringUtils.isEmpty(phone))
			{
				PlatformRequest.MakeCall(StringUtils.fixNumber(phone, 3));
			}
		}
	}
}
