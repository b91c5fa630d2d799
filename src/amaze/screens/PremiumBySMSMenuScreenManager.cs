/*
 * Builds a menu of up to three SMS action buttons (subscribe, unsubscribe, retrieve password) from
 * strings in the provision-premium hashtable. No buttons appear unless "sms_button" is non-empty.
 * Each button also needs non-empty title, message, keyword and number entries. Buttons and
 * optional description labels are stacked top to bottom in one container, with nextControlPosXY
 * carrying the running Y. A click handler or itemAction with a matching index passes the message
 * key, a screen id and a number to dataManager.handleSubscribeAndUnsubscribePremiumBySms.
 * UpdateNotify stores the new screen id and runs build again.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.infra.ui;
using com.renvavo.util;

namespace com.renvavo.amaze.screens
{
	public class PremiumBySMSMenuScreenManager : LNScreenManager
	{
		/// <summary>
		/// Control indices of the three buttons. Each build resets them to -1, and a button that is
		/// not built keeps -1.
		/// </summary>
		private int field_BUTTON_PREMIUM_BY_SMS;
		private int field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS;
		private int field_BUTTON_RETRIEVE_PASSWORD_SMS;

		public PremiumBySMSMenuScreenManager(MainFSM f, MainFSM.SCREENS screenId)
			: base(f, screenId)
		{
		}

		public override void UpdateNotify(MainFSM.SCREENS screenId)
		{
			screenManagerId = screenId;
			build();
		}

		public override LNScreen build()
		{
			field_BUTTON_PREMIUM_BY_SMS = -1;
			field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS = -1;
			field_BUTTON_RETRIEVE_PASSWORD_SMS = -1;

			Hashtable provisionPremiumHash = dataManager.getProvisionPremiumHash();

			String title = StringUtils.getStringFromHash(provisionPremiumHash, "sms_title", false);
			// The screen title changes only when "sms_title" has text; otherwise the existing name
			// and title stay.
			if (!StringUtils.isEmpty(title))
			{
				screen.Name = title;
				screen.Title = screen.Name;
			}

			String premiumBySmsButton = StringUtils.getStringFromHash(provisionPremiumHash, "sms_button", false);
			String premiumBySmsButtonTitle = StringUtils.getStringFromHash(provisionPremiumHash, "subscribe_sms_button", false);
			String premiumBySmsButtonMessage = StringUtils.getStringFromHash(provisionPremiumHash, "subscribe_sms_message", false);
			String premiumBySmsKeyWord = StringUtils.getStringFromHash(provisionPremiumHash, "subscribe_sms_word", false);
			String premiumBySmsTarificationNumber = StringUtils.getStringFromHash(provisionPremiumHash, "subscribe_sms_number", false);
			String premiumBySmsButtonDescription = StringUtils.getStringFromHash(provisionPremiumHash, "subscribe_sms_description", false);

			String unsuscribeSmsButtonTitle = StringUtils.getStringFromHash(provisionPremiumHash, "unsubscribe_sms_button", false);
			String unsuscribeSmsButtonMessage = StringUtils.getStringFromHash(provisionPremiumHash, "unsubscribe_sms_message", false);
			String unsuscribeKeyWord = StringUtils.getStringFromHash(provisionPremiumHash, "unsubscribe_sms_word", false);
			String unsuscribeSmsTarificationNumber = StringUtils.getStringFromHash(provisionPremiumHash, "unsubscribe_sms_number", false);
			String unsuscribeSmsButtonDescription = StringUtils.getStringFromHash(provisionPremiumHash, "unsubscribe_sms_description", false);

			String retrievePasswordButtonTitle = StringUtils.getStringFromHash(provisionPremiumHash, "retrieve_password_button", false);
			String retrievePasswordButtonMessage = StringUtils.getStringFromHash(provisionPremiumHash, "retrieve_password_sms_message", false);
			String retrievePasswordKeyWord = StringUtils.getStringFromHash(provisionPremiumHash, "retrieve_password_sms_word", false);
			String retrievePasswordTarificationNumber = StringUtils.getStringFromHash(provisionPremiumHash, "retrieve_password_sms_number", false);
			String retrievePasswordButtonDescription = StringUtils.getStringFromHash(provisionPremiumHash, "retrieve_password_sms_description", false);

			screen.SuspendLayout();
			// The inherited containerIndex is read after this call and holds every control added
			// below.
			addContainer();

			Point nextControlPosXY = new Point(0, 0);
			// Starts as the normal button image width by one standard height. Once the subscribe
			// button exists its real width replaces this width, and every description label uses
			// this size.
			Size mediumSizeControl = new Size(LNButton.buttonNormalImage.Width, LNScreen.StandardControlHeight);
			int screenWidthCP = screen.Width;
			int containerScreenWidthCP = screen.getControl(containerIndex).ClientSize.Width;
			int containerIndexCP = containerIndex;

			if (!StringUtils.isEmpty(premiumBySmsButton))
			{
				// Premium SMS
				if (!StringUtils.isEmpty(premiumBySmsButtonTitle) && !StringUtils.isEmpty(premiumBySmsButtonMessage) &&
					!StringUtils.isEmpty(premiumBySmsKeyWord) && !StringUtils.isEmpty(premiumBySmsTarificationNumber))
				{
					// With a description, Y first moves down one control height plus spacing so
					// the button leaves a gap at the top for the label.
					if (!StringUtils.isEmpty(premiumBySmsButtonDescription))
					{
						// add space before button
						nextControlPosXY.Y += LNScreen.StandardControlHeight + LNScreen.StandardControlVerticalSpacing;
					}
					nextControlPosXY.X = LNScreen.StandardControlXStart;
					this.field_BUTTON_PREMIUM_BY_SMS = screen.addButton(premiumBySmsButtonTitle, nextControlPosXY, containerIndexCP);
					Control savedControlCP = screen.getControl(field_BUTTON_PREMIUM_BY_SMS, containerIndexCP);
					savedControlCP.Click += new EventHandler(handleSubscribe);

					// update medium size with new control size
					mediumSizeControl.Width = savedControlCP.Width;

					// The label is created after the button but placed back at the earlier Y,
					// filling the gap above it. With height 30 and spacing 5, the button sits at
					// 35, the label at 0, and the next Y becomes 35 plus the button height plus 5,
					// e.g. 70 for a 30-high button.
					if (!StringUtils.isEmpty(premiumBySmsButtonDescription))
					{
						// display label AFTER button
						nextControlPosXY.Y -= LNScreen.StandardControlHeight + LNScreen.StandardControlVerticalSpacing;
						LnControlProperties labelPremiumBySMSProperties = new LnControlProperties(premiumBySmsButtonDescription, mediumSizeControl, nextControlPosXY,
																									true, true, System.Drawing.ContentAlignment.TopCenter);
						int savedLabelPremiumBySmsIndex = screen.addNonSelectedLabel(containerIndexCP, labelPremiumBySMSProperties);
						nextControlPosXY.Y = savedControlCP.Location.Y + savedControlCP.Height + LNScreen.StandardControlVerticalSpacing;
					}
				}

				// Unsubscribe SMS
				if (!StringUtils.isEmpty(unsuscribeSmsButtonTitle) && !StringUtils.isEmpty(unsuscribeSmsButtonMessage) &&
					!StringUtils.isEmpty(unsuscribeKeyWord) && !StringUtils.isEmpty(unsuscribeSmsTarificationNumber))
				{
					// Here the label comes first at the current Y, and Y then moves down by the
					// label's height before the button is placed.
					if (!StringUtils.isEmpty(unsuscribeSmsButtonDescription))
					{
						// display label BEFORE button
						LnControlProperties labelUnsuscribeSMSProperties = new LnControlProperties(unsuscribeSmsButtonDescription, mediumSizeControl, nextControlPosXY,
																									true, true, System.Drawing.ContentAlignment.TopCenter);
						int savedLabelUnsuscribeSmsIndex = screen.addNonSelectedLabel(containerIndexCP, labelUnsuscribeSMSProperties);
						nextControlPosXY.Y += screen.getControlHeight(savedLabelUnsuscribeSmsIndex, containerIndexCP, true);
					}
					nextControlPosXY.X = LNScreen.StandardControlXStart;
					this.field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS = screen.addButton(unsuscribeSmsButtonTitle, nextControlPosXY, containerIndexCP);
					Control savedControlCP = screen.getControl(field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS, containerIndexCP);
					savedControlCP.Click += new EventHandler(handleUnSubscribe);
					// Y moves below the unsubscribe button so the next block starts underneath.
					nextControlPosXY.Y += screen.getControlHeight(field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS, containerIndexCP, true);
				}

				// Retrieve password SMS
				if (!StringUtils.isEmpty(retrievePasswordButtonTitle) && !StringUtils.isEmpty(retrievePasswordButtonMessage) &&
					!StringUtils.isEmpty(retrievePasswordKeyWord) && !StringUtils.isEmpty(retrievePasswordTarificationNumber))
				{
					// The description label is added without checking its text, then Y moves below
					// it before the button.
					LnControlProperties labelRetrievePasswordProperties = new LnControlProperties(retrievePasswordButtonDescription, mediumSizeControl, nextControlPosXY,
																									true, true, System.Drawing.ContentAlignment.TopCenter);
					int savedLabelRetrievePasswordIndex = screen.addNonSelectedLabel(containerIndexCP, labelRetrievePasswordProperties);
					nextControlPosXY.Y += screen.getControlHeight(savedLabelRetrievePasswordIndex, containerIndexCP, true);

					nextControlPosXY.X = LNScreen.StandardControlXStart;
					this.field_BUTTON_RETRIEVE_PASSWORD_SMS = screen.addButton(retrievePasswordButtonTitle, nextControlPosXY, containerIndexCP);
					Control savedControlCP = screen.getControl(field_BUTTON_RETRIEVE_PASSWORD_SMS, containerIndexCP);
					savedControlCP.Click += new EventHandler(handleRetrievePassword);
					nextControlPosXY.Y += screen.getControlHeight(field_BUTTON_RETRIEVE_PASSWORD_SMS, containerIndexCP, true);
				}
			}

			buildFullMenu(false);

			base.build();
			screen.ResumeLayout(false);
			return screen;
		}

		/// <summary>
		/// Always reports success after the base finalization.
		/// </summary>
		public override bool finalizeScreen(DataManager dm)
		{
			base.finalizeScreen(dm);
			return true;
		}

		/// <summary>
		/// Mirrors the three click handlers for index-based actions, passing the same message key,
		/// screen id and number for each button. The index is returned unchanged.
		/// </summary>
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);
			if (indexControl == field_BUTTON_PREMIUM_BY_SMS)
			{
				// premium by sms
				dataManager.handleSubscribeAndUnsubscribePremiumBySms("subscribe_sms_message"
																	, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_SUBSCRIBE
																	, 116);
			}
			else if (indexControl == field_BUTTON_UNSUBSCRIBE_PREMIUM_BY_SMS)
			{
				// unsubscribe premium by sms
				dataManager.handleSubscribeAndUnsubscribePremiumBySms("unsubscribe_sms_message"
																	, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_UNSUBSCRIBE
																	, 119);
			}
			else if (indexControl == field_BUTTON_RETRIEVE_PASSWORD_SMS)
			{
				// password retrieval by sms
				dataManager.handleSubscribeAndUnsubscribePremiumBySms("retrieve_password_sms_message"
																	, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_RETRIEVE_PASSWORD
																	, 120);
			}
			return indexControl;
		}

		/// <summary>
		/// Each click handler runs the base item handling before calling the data manager, in the
		/// same order as itemAction.
		/// </summary>
		private void handleSubscribe(Object sender, EventArgs e)
		{
			base.itemAction(sender, e);
			dataManager.handleSubscribeAndUnsubscribePremiumBySms("subscribe_sms_message"
																, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_SUBSCRIBE
																, 116);
		}

		private void handleUnSubscribe(Object sender, EventArgs e)
		{
			base.itemAction(sender, e);
			dataManager.handleSubscribeAndUnsubscribePremiumBySms("unsubscribe_sms_message"
																, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_UNSUBSCRIBE
																, 119);
		}

		private void handleRetrievePassword(Object sender, EventArgs e)
		{
			base.itemAction(sender, e);
			dataManager.handleSubscribeAndUnsubscribePremiumBySms("retrieve_password_sms_message"
																, (int)MainFSM.SCREENS.PREMIUM_BY_SMS_SCREEN_MANAGER_RETRIEVE_PASSWORD
																, 120);
		}
	}
}
