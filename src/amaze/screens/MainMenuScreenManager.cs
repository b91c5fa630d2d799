/*
 * Builds the main menu screen: a 2x2 grid of image buttons (search, map, favorites, tools), each
 * with a centered caption label below it. addImageButton places each button from a running cursor
 * and spacing computed once, and records where it sits in screen.Controls in
 * tabIndexToControlIndex. handleKeyDown moves focus with the arrow keys: Left and Right follow tab
 * order, while Up and Down use the two lookup tables so that focus moves within a column.
 * itemAction, setFocus, onMouseDown and handleKeyDown make the focused button's caption bold in
 * the focused color and the others regular. Pressing a button switches to the screen for it
 * through MainFSM.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.multimedia;
using com.renvavo.amaze.engine;
using com.renvavo.infra.ui;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;

namespace com.renvavo.amaze.screens
{
	public class MainMenuScreenManager : ListActionScreenManager
	{
		/// <summary>
		/// Grid size used by the spacing formulas in addImageButton; the placement code assumes tab
		/// indices 0 and 2 start a row.
		/// </summary>
		private static int NUM_OF_IMAGE_BUTTONS_IN_COL = 2;
		private const int NUM_OF_IMAGE_BUTTONS = 4;
		private const int NUM_OF_IMAGE_BUTTONS_IN_ROW = 2;

		/// <summary>
		/// Frames in the order addImageButton reads them: disabled, default, pressed, focused; the
		/// first two entries name the same file.
		/// </summary>
		private string[] ibImagesSearch = { "menu\\search_F01.png", "menu\\search_F01.png", "menu\\search_F02.png", "menu\\search_F03.png" };
		private string[] ibImagesMap = { "menu\\map_F01.png", "menu\\map_F01.png", "menu\\map_F02.png", "menu\\map_F03.png" };
		private string[] ibImagesFav = { "menu\\favorite_F01.png", "menu\\favorite_F01.png", "menu\\favorite_F02.png", "menu\\favorite_F03.png" };
		private string[] ibImagesTools = { "menu\\settings_F01.png", "menu\\settings_F01.png", "menu\\settings_F02.png", "menu\\settings_F03.png" };
		public LNImageButton SearchButton;
		public Label      SearchLabel;
		public LNImageButton MapButton;
		public Label      MapLabel;
		public LNImageButton FavButton;
		public Label      FavLabel;
		public LNImageButton ToolsButton;
		public Label      ToolsLabel;

		// For keyboard & arrow navigation; indexOfFirstButton does not always equal indexOfFirstControl, which does not always equal tabIndexOfFirstButton.
		public int[] tabIndexToControlIndex;
		/// <summary>
		/// Index in screen.Controls and tab index of the button with tab index 0;
		/// tabIndexOfFirstButton is subtracted before tab indices are used as array positions.
		/// </summary>
		public int indexOfFirstButton;
		public int tabIndexOfFirstButton;
		public int indexOfLastButton;
		public int numOfPicturesInRow;

		/// <summary>
		/// Position of the most recently placed button; build resets it and addImageButton advances
		/// it.
		/// </summary>
		private int ibLocX;
		private int ibLocY;
        /// <summary>
        /// -1 means not yet computed; the first addImageButton call computes both, and rebuild
        /// resets them.
        /// </summary>
        private int ibSpacingVertical = -1;
        private int ibSpacingHorizontal = -1;

		/// <summary>
		/// Up and down both swap rows within the same column. Tab order is 0 1 / 2 3. Each entry is
		/// the button next to the target, since selection moves on from it; so Up from 1 starts at 0
		/// and Down from 0 starts at 1, wrapping between the two rows.
		/// </summary>
		public int[] buttonUpTabIndices2x2 = { 3, 0, 1, 2 };
		public int[] buttonDownTabIndices2x2 = { 1, 2, 3, 0 };

		public MainMenuScreenManager(MainFSM f, MainFSM.SCREENS currentScreenManagerId) : base(f, currentScreenManagerId)
		{
		}

		// Use this override for screens with LNImageButtons.
		public override LNScreen build()
		{
			// Buttons are placed in tab order 0 to 3, and index 0 has to come first because it
			// resets the cursor and sets tabIndexOfFirstButton.
			tabIndexToControlIndex = new int[NUM_OF_IMAGE_BUTTONS];
			int ibTabIndex = 0;
			ibLocX = 0;
			ibLocY = 0;

			// Disable autoscroll, otherwise LNScreen defaults to "TopLeft".
			screen.AutoScroll						= false;
			screen.SuspendLayout();
			screen.Name								= "Menu";
			screen.Title							= "Menu";

			// Add buttons and labels.
			SearchButton							= addImageButton(SearchButton,
			        	                              AmazeDictionary.get("TSearch"), AmazeDictionary.get("IBSearch"), ibTabIndex++,
			            	                          true,
			                	                      ibImagesSearch,
			                    	                  SearchLabel);
			MapButton								= addImageButton(MapButton,
			                                          AmazeDictionary.get("TMap"), AmazeDictionary.get("IBMap"), ibTabIndex++,
			                                          true,
			                                          ibImagesMap,
			                                          MapLabel);
			FavButton								= addImageButton(FavButton,
			                                          AmazeDictionary.get("TFavorit"), AmazeDictionary.get("IBFavorites"), ibTabIndex++,
			                                          true,
			                                          ibImagesFav,
			                                          FavLabel);
			ToolsButton								= addImageButton(ToolsButton,
			                                          AmazeDictionary.get("TTools"), AmazeDictionary.get("IBTools"), ibTabIndex++,
			                                          true,
			                                          ibImagesTools,
			                                          ToolsLabel);

			screen.build(true);

			// Clear the background image of each button.
			SearchButton.BackGroundImage			= null;			
			MapButton.BackGroundImage				= null;			
			FavButton.BackGroundImage				= null;			
			ToolsButton.BackGroundImage				= null;			

			screen.ResumeLayout(false);
			// The title starts as the search button's name, the localized "TSearch" text, to match
			// the initial focus.
			screen.UpdateTitle(SearchButton.Name);
			SearchButton.Focus();

			// Always attach a main menu, even if no items..
			buildFullMenu(true);

			return screen;
		}

		// Creates an image button, places it in the grid, attaches its caption label and stores its control index.
		private LNImageButton addImageButton(LNImageButton imageButton, string imageButtonName, string imageButtonLabelText, int imageButtonTabIndex, bool imageButtonTabStop, string[] imageButtonImages, Label label)
		{
			ImageManager im										= ImageManager.getInstance();
			int height											= MainFSM.fontHeight;

			imageButton											= new LNImageButton(true);
			// Frames come from the array by position: 0 disabled, 1 default, 2 pressed, 3 focused.
			imageButton.DisabledImage							= im.get(imageButtonImages[0]);
			imageButton.DefaultImage							= im.get(imageButtonImages[1]);
			imageButton.PressedImage							= im.get(imageButtonImages[2]);
			imageButton.FocusedImage							= im.get(imageButtonImages[3]);

			// Spacing evenly splits the free space. Example: client height 300, title start 30,
			// image height 80, font height 15 gives (300-30-3-(80+15)*2)/3 = 25 vertical; width
			// 240 and image width 80 give (240-160)/3 = 26 horizontal.
			if (ibSpacingHorizontal < 0 || ibSpacingVertical < 0)
			{
				ibSpacingVertical = (screen.getClientHeight() - screen.StartPointYTitleByClient - 3 - (imageButton.DefaultImage.Height + height) * NUM_OF_IMAGE_BUTTONS_IN_COL) / (NUM_OF_IMAGE_BUTTONS_IN_COL + 1);
				ibSpacingHorizontal = (screen.ClientSize.Width - imageButton.DefaultImage.Width * NUM_OF_IMAGE_BUTTONS_IN_ROW) / (NUM_OF_IMAGE_BUTTONS_IN_ROW + 1);
			}


			imageButton.AnimatedGifArr							= new System.Drawing.Image[] { imageButton.DefaultImage, imageButton.PressedImage, imageButton.FocusedImage };

			// Tab indices 0 and 2 start a row at x = horizontal spacing. Index 0 sits one vertical
			// spacing below the title plus 3 pixels, and index 2 drops by one image height, one
			// caption height and one spacing; indices 1 and 3 move right by one image width plus
			// spacing.
			if (imageButtonTabIndex == 0 || imageButtonTabIndex == 2)		// Special treatment for buttons 1 & 3 (first in the row).
			{   // After altering the x-value, refresh it.
				ibLocX											= ibSpacingHorizontal;

				if (imageButtonTabIndex != 0)
				    ibLocY										+= imageButton.DefaultImage.Height + height + ibSpacingVertical;
				else
					ibLocY										= screen.StartPointYTitleByClient + 3 + ibSpacingVertical;
			}
			else			// Buttons in the rows not 1 or 3.
			{
				ibLocX											+= imageButton.DefaultImage.Width + ibSpacingHorizontal;
			}
 
			imageButton.Location								= new Point(ibLocX, ibLocY);
			imageButton.Size									= imageButton.DefaultImage.Size;
			imageButton.Name									= imageButtonName;
            imageButton.TabIndex								= imageButtonTabIndex;
            imageButton.TabStop									= imageButtonTabStop;

			screen.Controls.Add(imageButton);
			imageButton.Click									+= Button_Click;

			// Store the indices of the first button and the first label.
            if (imageButtonTabIndex == 0)
			{
				indexOfFirstButton								= screen.Controls.IndexOf(imageButton);
				tabIndexOfFirstButton							= imageButton.TabIndex;
			}

			// The caption is centered under the image: x = button x + half the button width - half
			// the text width, and y = the bottom of the image.
			Font captionFont									= new Font(screen.Font.Name, screen.Font.Size, FontStyle.Bold);
			SizeF captionSize									= screen.getMeasureGraph().MeasureString(imageButtonLabelText, captionFont);
			int captionX										= ibLocX + imageButton.Size.Width / 2 - (int) captionSize.Width / 2;

			LnControlProperties cp								= new LnControlProperties(imageButtonLabelText, (int) captionSize.Width, MainFSM.fontHeight + 2, new Point(captionX, ibLocY + imageButton.DefaultImage.Height), ContentAlignment.TopLeft);
            cp.fontColor = Theme.DEFAULT_FONT_COLOR;
            cp.isFixedSize										= true;

			// Keeping the label's index on the button lets focus changes find and restyle the
			// caption later.
			imageButton.indexOfAttachedLabel					= screen.addNonSelectedLabel(-1, cp);

			// Store the position of this control in the screen's Controls list, in the corresponding spot in our button array.
			tabIndexToControlIndex[imageButton.TabIndex - tabIndexOfFirstButton]
																= screen.Controls.IndexOf(imageButton);

			return imageButton;
		}

		/// <summary>
		/// Returns false for every key. Enter and any non-arrow key return right away, and arrow
		/// keys move focus and then restyle all captions.
		/// </summary>
		public override bool handleKeyDown(object sender, KeyEventArgs e)
		{
			bool isForward										= false;
			int nextButton										= 0;
			Control sel											= null;
			int sendControl										= 0;

			// Get the currently selected control.  If none, first is chosen.
			sel													= screen.getSelectedControl();

			// Arrow movement starts from the selected control, or from control 0 when none is
			// selected.
			if (sel != null)
				sendControl										= screen.Controls.IndexOf(sel);
			else if (sendControl >= screen.Controls.Count - 1 || sel == null)
				sendControl										= 0;

			switch (e.KeyData)
			{
				// Left and Right step back or forward through tab order, wrapping at the ends.
				case Keys.Left:
					isForward									= false;
					screen.SelectNextControl(screen.Controls[sendControl], isForward, true, false, true);
					break;

				case Keys.Right:
					isForward									= true;
					screen.SelectNextControl(screen.Controls[sendControl], isForward, true, false, true);
					break;

				// Example: Up from tab 1 reads table entry 0, and stepping back from tab 0 wraps
				// to tab 3, the other button in that column. If no control has focus, nextButton
				// stays 0.
				case Keys.Up:
					isForward									= false;

					for (int i = 0; i < screen.Controls.Count; i++)
					{
						if (screen.Controls[i].Focused)
						{
							nextButton							= getNextButtonControlIndex(i, isForward);
							break;
						}
					}

					screen.SelectNextControl(screen.Controls[nextButton], isForward, true, false, true);
					break;

				// Example: Down from tab 0 reads entry 1, and stepping forward from tab 1 lands on
				// tab 2, the button below.
				case Keys.Down:
					isForward									= true;

					for (int i = 0; i < screen.Controls.Count; i++)
					{
						if (screen.Controls[i].Focused)
						{
							nextButton							= getNextButtonControlIndex(i, isForward);
							break;
						}
					}

					screen.SelectNextControl(screen.Controls[nextButton], isForward, true, false, true);
					break;

				case Keys.Enter:
					return false;

				default:
					return false;
			}

			// Restyles the captions: the focused button's caption turns bold in the focused color,
			// the others regular in the unfocused color, and the title takes the focused control's
			// name.
			for (int i = 0; i < screen.Controls.Count; i++)
			{
				if (screen.Controls[i].Focused)
				{
					string s									= screen.Controls[i].Name;
					screen.UpdateTitle(s);

					if (screen.Controls[i] is LNImageButton)
                    {
						int attachedLabelIndex					= ((LNImageButton) screen.Controls[i]).indexOfAttachedLabel;
						screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_FOCUSED;
						screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Bold);
                    }
				}
				else if (screen.Controls[i] is LNImageButton)
                {
					int attachedLabelIndex						= ((LNImageButton) screen.Controls[i]).indexOfAttachedLabel;
					screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_NOT_FOCUSED;
						screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Regular);
                }
            }

			return false;
		}

		// Handles navigation using arrow keys.
		private int getNextButtonControlIndex(int focusIndex, bool bForward)
		{
			int bTabIndex										= screen.Controls[focusIndex].TabIndex;
			int relativeTab										= bTabIndex - tabIndexOfFirstButton;
			int nextTab;

			if (bForward)
			    nextTab											= buttonDownTabIndices2x2[relativeTab];
			else
				nextTab											= buttonUpTabIndices2x2[relativeTab];

			return tabIndexToControlIndex[nextTab];
		}

		private int getNextButtonNumberO(int buttonPos, bool isUp, bool isForward)
		{
			return 0;
		}
		
		/// <summary>
		/// Touch or click path: updates the title, then goes through itemAction the same way
		/// keyboard selection does.
		/// </summary>
		void Button_Click(object sender, EventArgs e)
		{
			Control b											= (Control) sender;
			screen.UpdateTitle(b.Name);
			itemAction(screen.Controls.IndexOf(b));
		}

		// Called after a button has been clicked.
		public override int itemAction(int indexControl)
		{
			base.itemAction(indexControl);

			Control b											= screen.getControl(indexControl);
			b.Focus();

			if (b is LNImageButton)
            {
				int attachedLabelIndex							= ((LNImageButton) b).indexOfAttachedLabel;
				screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_FOCUSED;
				screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Bold);
            }

			for (int i = 0; i < screen.Controls.Count; i++)
			{
				if (screen.Controls[i] is LNImageButton && screen.Controls[i] != b)
				{
					int attachedLabelIndex					= ((LNImageButton) screen.Controls[i]).indexOfAttachedLabel;
					screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_NOT_FOCUSED;
						screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Regular);
				}
			}

			if (b == (Control) SearchButton)
			{
				MainFSM.getInstance().switchScreen(
				MainFSM.SCREENS.SCREEN_MENU_SEARCH);
			}
			else if (b == (Control) MapButton)
			{
				menuItemLastMap_Click(null, null);
			}
			else if (b == (Control) FavButton)
			{
				MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_FAVORITES);
			}
			else if (b == (Control) ToolsButton)
			{
				MainFSM.getInstance().switchScreen(MainFSM.SCREENS.SCREEN_TOOLS_MENU);
			}

			return indexControl;
		}
		
		// No arguments; the handler itself locates the proper control.
		public override void setFocus()
		{
			base.setFocus();

			Control b											= screen.getSelectedControl();

			if (b != null && b is LNImageButton)
            {
				int attachedLabelIndex							= ((LNImageButton) b).indexOfAttachedLabel;
				screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_FOCUSED;
				screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Bold);
            }
        }
		
		// Does nothing, but avoids LNScreen's "find first Control to focus" logic, which is incompatible with LNImageButtons.
		public override void findFirstItemToFocus()
		{
		}

		// Called manually by LNScreen when the mouse is triggered.
		public void onMouseDown(MouseEventArgs e)
		{
			for (int i = 0; i < screen.Controls.Count; i++)
			{
				if (screen.Controls[i] is LNImageButton && screen.Controls[i].Focused)
                {
					int attachedLabelIndex						= ((LNImageButton) screen.Controls[i]).indexOfAttachedLabel;
					screen.getControl(attachedLabelIndex).ForeColor
																= Theme.MAIN_MENU_IMAGE_BUTTON_CAPTION_FOCUSED;
					screen.getControl(attachedLabelIndex).Font
																= new Font(screen.getControl(attachedLabelIndex).Font.Name, screen.getControl(attachedLabelIndex).Font.Size, FontStyle.Bold);
					break;
                }
            }
        }

		/// <summary>
		/// updateAdvertisementButton has an empty body here, so only the screen is refreshed.
		/// </summary>
		public override void UpdateNotify(MainFSM.SCREENS screenID)
		{
			updateAdvertisementButton();
			screen.UpdateNotify();
		}

		/// <summary>
		/// Resetting the spacing makes the next addImageButton call recompute it from the current
		/// client size.
		/// </summary>
		public override void rebuild()
		{
			ibSpacingHorizontal = -1;
			ibSpacingVertical = -1;
			base.rebuild();
		}

		public void updateAdvertisementButton()
		{
		}
	}
}
