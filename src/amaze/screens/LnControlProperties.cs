/*
 * Holds the settings used to create one control: its text, sizing mode, position, image, context
 * menu, data item, font and the border colours for the normal, selected and disabled states. All
 * fields are public and mutable, and colour defaults come from Theme. Constructors that take an
 * explicit Size, and the one that takes an image, set sizeType to NonStandard; only the first
 * constructor accepts a caller's size type.
 */
using System.Drawing;
using System.Windows.Forms;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.uiitems;

namespace com.renvavo.amaze.screens
{
    public class LnControlProperties
    {

        public string text;
        public LNScreen.ControlSizeType sizeType;
        public Size definedSize;
        public Point location;
        public bool ignoreLangLtr;
        public bool withBorder;
        public Image image;
        public ContextMenu contextMenu;
        public DataItem dataItem;
        public bool isFixedSize;
        //default font
        public ContentAlignment forcedContAlign = ContentAlignment.TopLeft;
        /// <summary>
        /// Each instance creates its own 12-point sans-serif font.
        /// </summary>
        public Font ctrlfont = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular);
        /// <summary>
        /// borderColor starts from the default back colour, while the per-side border colours start
        /// from the default border colour.
        /// </summary>
        public Color borderColor = Theme.LNCONTROL_DEF_BACK_COLOR;
        public Color backColor = Theme.LNCONTROL_DEF_BACK_COLOR;
        public Color fontColor = Theme.LNCONTROL_DEF_FONT_COLOR;
        public Color topBorderColor = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color bottomBorderColor = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color leftBorderColor = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color rightBorderColor = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color topBorderColorSelected = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color bottomBorderColorSelected = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color leftBorderColorSelected = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color rightBorderColorSelected = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color topBorderColorDisabled = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color bottomBorderColorDisabled = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color leftBorderColorDisabled = Theme.LNCONTROL_DEF_BORDER_COLOR;
        public Color rightBorderColorDisabled = Theme.LNCONTROL_DEF_BORDER_COLOR;
        /// <summary>
        /// Border thickness in pixels; no constructor changes it.
        /// </summary>
        public int borderWidth = 1;
        private int spaceToText;
        public int imagePadding = 0;
        /// <summary>
        /// Plain accessor for spaceToText, which is 0 until set.
        /// </summary>
        public int SpaceToText
        {
            get
            {
                return spaceToText;
            }
            set
            {
                spaceToText = value;
            }
        }
        /// <summary>
        /// The only constructor that takes a size mode; definedSize stays empty, so the mode
        /// decides the size.
        /// </summary>
        public LnControlProperties(string text, LNScreen.ControlSizeType sizeType, Point location)
        {
            this.text = text;
            this.sizeType = sizeType;
            this.location = location;
            image = null;
        }

        /// <summary>
        /// Chains with no border and ignoreLangLtr false, so text direction still follows the
        /// language, with TopLeft alignment.
        /// </summary>
        public LnControlProperties(string text, int width, int height, Point location)
            : this(text, new Size(width, height), location, false, false, ContentAlignment.TopLeft)
        {
        }
        /// <summary>
        /// Unlike the overload above, this sets ignoreLangLtr true so the given alignment is kept
        /// as passed.
        /// </summary>
        public LnControlProperties(string text, int width, int height, Point location, ContentAlignment contentAlign) : this(text, new Size(width, height), location, false, true, contentAlign)
        {
        }

        /// <summary>
        /// The only constructor that overrides the theme font colour.
        /// </summary>
        public LnControlProperties(string text, Size size, Point location, bool withBorder, bool ignoreLangLtr, ContentAlignment forcedContAlign, Color fontColor)
        {
            this.text = text;
            this.sizeType = LNScreen.ControlSizeType.NonStandard;
            this.definedSize = size;
            this.location = location;
            this.withBorder = withBorder;
            this.ignoreLangLtr = ignoreLangLtr;
            this.forcedContAlign = forcedContAlign;
            this.fontColor = fontColor;
            image = null;
        }

        public LnControlProperties(string text, Size size, Point location, bool withBorder, bool ignoreLangLtr, ContentAlignment forcedContAlign)
        {
            this.text = text;
            this.sizeType = LNScreen.ControlSizeType.NonStandard;
            this.definedSize = size;
            this.location = location;
            this.withBorder = withBorder;
            this.ignoreLangLtr = ignoreLangLtr;
            this.forcedContAlign = forcedContAlign;
            image = null;
        }
        public LnControlProperties(string text, Size size, Point location)
        {
            this.text = text;
            this.sizeType = LNScreen.ControlSizeType.NonStandard;
            this.definedSize = size;
            this.location = location;
            image = null;
        }
        /// <summary>
        /// Attaches a context menu and data item to an explicitly sized control.
        /// </summary>
        public LnControlProperties(string text, Size size, Point location, ContextMenu contextMenu, DataItem dataItem)
        {
            this.text = text;
            this.sizeType = LNScreen.ControlSizeType.NonStandard;
            this.definedSize = size;
            this.location = location;
            this.dataItem = dataItem;
            this.contextMenu = contextMenu;
            image = null;
        }
        /// <summary>
        /// sizeType is NonStandard while definedSize stays empty; this is the only constructor that
        /// sets an image.
        /// </summary>
        public LnControlProperties(string text, Point location, ContextMenu contextMenu, Image image, DataItem dataItem)
        {
            this.text = text;
            this.sizeType = LNScreen.ControlSizeType.NonStandard;
            this.location = location;
            this.dataItem = dataItem;
            this.contextMenu = contextMenu;
            this.image = image;
        }


    }
}
