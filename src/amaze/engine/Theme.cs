/*
 * Holds the program's colours and a few pixel sizes as public static fields that drawing code
 * reads directly. Most colours are written as 0xRRGGBB integers, and Color.FromArgb(int) reads the
 * empty top byte as an alpha of zero. Many fields copy an earlier field while the initializers run
 * in textual order. The static constructor runs once, after every initializer. It uses reflection
 * over the public fields to give each unnamed, non-empty colour full alpha, both in single Color
 * fields and inside Color arrays, while named colours, Color.Empty, int fields and int arrays pass
 * through unchanged.
 */
using System.Drawing;

namespace com.renvavo.amaze.engine
{
    /**
     * We can control the look and feel of every theme.
     */
    class Theme
    {
	//common to all themes	
	public static Color NO_COLOR = Color.FromArgb(2);
        /// <summary>
        /// Colours are built from 0xRRGGBB literals; the static constructor makes them opaque, as the
        /// phone drew them.
        /// </summary>
        public static Color DEFAULT_FONT_COLOR = Color.FromArgb(0xffffff);
	public static Color DEFAULT_BORDER_COLOR = Color.FromArgb( 0x1a1d28);
	/// <summary>
	/// Several focus and selection fields below copy this value, so changing this literal moves all
	/// of them together at start-up.
	/// </summary>
	public static Color SELECTED_ITEM_COLOR	= Color.FromArgb(0xffcc00); 
	public static Color FORM_BACKGROUND_COLOR = Color.FromArgb(0x3c3c46);
	public static Color EDITABLE_CONTROL_FONT_COLOR	= Color.FromArgb(0x333333);
	public static Color DISABLED_CONTROL_FONT_COLOR = Color.FromArgb(0x6c7492);
	public static Color EDITABLE_CONTROL_BACKGROUND_COLOR = Color.FromArgb(0xc8c9d0);
	public static Color DAY_MODE_COLOR_TEXT = Color.FromArgb(0x333333);
	public static Color SUB_TITLE_COLOR = Color.FromArgb(0x434d70);
	/// <summary>
	/// Color is a struct, so each alias copies the earlier field's value, still with zero alpha.
	/// The static constructor then makes each copy opaque on its own, so TITLE_COLOR ends up equal
	/// to the opaque DEFAULT_FONT_COLOR. Assigning DEFAULT_FONT_COLOR later at run time does not
	/// change these copies.
	/// </summary>
	public static Color TITLE_COLOR	= DEFAULT_FONT_COLOR;
	public static Color CONTROL_COLOR	= EDITABLE_CONTROL_BACKGROUND_COLOR;
    public static Color CONTROL_TEXT_COLOR = EDITABLE_CONTROL_FONT_COLOR;
	public static Color CONTROL_TEXT_COLOR_DISABLED = DISABLED_CONTROL_FONT_COLOR;
	public static Color COMBOBOX_BACKGROUND_COLOR = EDITABLE_CONTROL_BACKGROUND_COLOR;
    public static Color COMBOBOX_TEXT_COLOR = EDITABLE_CONTROL_FONT_COLOR;
	public static Color CHECK_BOX_BORDER_COLOR = DEFAULT_FONT_COLOR;       
	public static Color CHECK_BOX_BORDER_SELECTED_COLOR	= SELECTED_ITEM_COLOR;
    public static Color CHECK_BOX_V_COLOR = DEFAULT_FONT_COLOR;       
	public static Color CHECK_BOX_V_COLOR_FOCUSED = SELECTED_ITEM_COLOR;
	public static Color CONTROL_COLOR_SELECTED = SELECTED_ITEM_COLOR;	
	/// <summary>
	/// Written as its own literal rather than as an alias, so it starts equal to
	/// DEFAULT_BORDER_COLOR but can be changed apart from it.
	/// </summary>
	public static Color NAME_TBT_ITEM_BORDER = Color.FromArgb(0x1a1d28);
	public static Color NAME_TBT_ITEM_BACKGROUND	= Color.FromArgb(0xc8c9d0);
	
	/// <summary>
	/// These seven are private, so GetFields in the static constructor never reaches them and they
	/// keep zero alpha. They serve only as the starting elements of the public array below, whose
	/// own copies the constructor does make opaque.
	/// </summary>
	private static Color ARROW_SC_CLR_TOP = Color.FromArgb(0x78bd00);
	private static Color ARROW_SC_CLR_HIGH = Color.FromArgb(0x8fc800);
	private static Color ARROW_SC_CLR_MID_HIGH = Color.FromArgb(0xa5d200);
	private static Color ARROW_SC_CLR_MIDDLE = Color.FromArgb(0xb5db00);
	private static Color ARROW_SC_CLR_MID_LOW = Color.FromArgb(0xcde600);
	private static Color ARROW_SC_CLR_LOW = Color.FromArgb(0xffff00);
	private static Color ARROW_SC_CLR_BOTTOM = Color.FromArgb(0xffff73);

	/// <summary>
	/// Runs from ARROW_SC_CLR_BOTTOM at index 0 to ARROW_SC_CLR_TOP at index 6. The constructor
	/// rewrites the elements in place, so this stays the same array instance.
	/// </summary>
	public static Color[] ARROW_SCREEN_PROGRESS_BAR_COLORS = 
	{
		ARROW_SC_CLR_BOTTOM, ARROW_SC_CLR_LOW, ARROW_SC_CLR_MID_LOW,
		ARROW_SC_CLR_MIDDLE, ARROW_SC_CLR_MID_HIGH, ARROW_SC_CLR_HIGH,
		ARROW_SC_CLR_TOP
        };

	/// <summary>
	/// Pixel sizes stored as plain ints. The static constructor only looks at Color and Color[]
	/// fields, so these are used exactly as written.
	/// </summary>
	public static int SCALE_BAR_PIXELS_FROM_BORDER = 8;
	public static int SCALE_BAR_PIXELS_FROM_FRAME = 7;
	public static int SCALE_BAR_BIG_IMAGE_HEIGHT = 24;
	public static int SCALE_BAR_HEIGHT = 8;


	public static Color SCALE_BAR_BACKGROUND = Color.FromArgb(0xe0e795);
	public static Color SCALE_BAR_FRAME = Color.FromArgb(0x949962);
	public static Color SCALE_BAR_BAR_FILL = Color.FromArgb(0xffffff);
	public static Color SCALE_BAR_BAR_SELECTED_FILL = Color.FromArgb(0x90cee4);
	public static Color SCALE_BAR_BAR_SELECTED_FRAME = Color.FromArgb(0x418c73);

	public static Color MAP_SCREEN_TERMINAL_POSITION_COLOR = Color.FromArgb(0x0000ff);
	public static Color MAP_SCREEN_BACKGROUND = Color.FromArgb(0xB1B1B1);
	public static Color MAP_ROUTE_COLOR = Color.FromArgb(0x00ffff);
	
	//arrow dimensions
	public static int ARROW_SIZE = 33;
	public static int ARROW_BASE = 10;
	public static int ARROW_BASE_ROTATED_X = 12;
	public static int ARROW_TAIL_SIZE = 17;

	public static Color WEATHER_TEMPERATURE_WIND_BACKGROUND = Color.FromArgb(0xBFDEFF);
	public static Color WEATHER_TEMPERATURE_WIND_FRAME = Color.FromArgb(0x004898);

	//for ArrowWithDistance
	public static Color DIRECTION_ARROW_BACKGROUND_COLOR = Color.FromArgb(0x656F9E);
	public static Color DIRECTION_ARROW_BORDER_COLOR = Color.FromArgb(0x7ED200);
	public static Color DIRECTION_ARROW_ROAD_COLOR = Color.FromArgb(0x656F9E);
	public static Color DIRECTION_ARROW_FILL_COLOR_START = Color.FromArgb(0x7ED200);
	public static Color DIRECTION_ARROW_FILL_COLOR_END = Color.FromArgb(0x7ED200);
	public static int TBT_BORDER_WIDTH = 3;

	public static Color B_RTTI_LIGHT = Color.FromArgb(0x00ff00);
	public static Color B_RTTI_MEDIUM = Color.FromArgb(0xfffa00);
	public static Color B_RTTI_HEAVY = Color.FromArgb(0xff00ff);
	public static Color B_RTTI_BLOCKED = Color.FromArgb(0x000001);
	public static Color MAIN_MENU_IMAGE_BUTTON_CAPTION_FOCUSED = SELECTED_ITEM_COLOR;
        public static Color MAIN_MENU_IMAGE_BUTTON_CAPTION_NOT_FOCUSED = DEFAULT_FONT_COLOR;

	public static Color LNMB_ADVERISEMENT_SEPARATOR_COLOR = Color.FromArgb(0xB7D9FF);
	public static Color LNMB_ADVERISEMENT_BACKGROUND_COLOR = Color.FromArgb(0xFFE377);
	/// <summary>
	/// FromArgb(0) gives a colour with all four components zero that is neither named nor
	/// Color.Empty, so the static constructor turns it into opaque black like any other literal.
	/// </summary>
	public static Color LNMB_ADVERISEMENT_FONT_COLOR = Color.FromArgb(0x000000);
	public static Color LNMB_INFO_BODY_FONT_COLOR = Color.FromArgb(0x000001);
	public static Color LNMB_INFO_BODY_BACK_COLOR = Color.FromArgb(0xFFE377);
	public static Color LNMB_INFO_FRAME_COLOR = Color.FromArgb(0xD9AD00);
	public static Color LNMB_ERROR_BODY_FONT_COLOR = Color.FromArgb(0x000001);
	public static Color LNMB_ERROR_BODY_BACK_COLOR = Color.FromArgb(0xf7af7f);
	public static Color LNMB_ERROR_FRAME_COLOR = Color.FromArgb(0x980000);
	public static Color LNMB_COUPON_BODY_FONT_COLOR = Color.FromArgb(0x000001);
	public static Color LNMB_COUPON_BODY_BACK_COLOR = Color.FromArgb(0xffe377);
	public static Color LNMB_COUPON_FRAME_COLOR = Color.FromArgb(0xd9ad00);
	public static Color CONTROL_FONT_COLOR_SELECTED = Color.FromArgb(0x333333);
	public static Color BUTTON_FONT_COLOR_SELECTED = Color.FromArgb(0x333333);
	
	/// <summary>
	/// Color.Transparent is a named colour, so opaque leaves its alpha at zero and both keys stay
	/// fully transparent.
	/// </summary>
	public static Color TRANSPARENCY_COLOR_KEY_LOW = Color.Transparent;
    public static Color TRANSPARENCY_COLOR_KEY_HIGH = Color.Transparent;
	
	public static Color MAP_VIEW_SCREEN_COLOR = Color.FromArgb(0xffffff);
	public static Color MAP_RED_CIRCLE_JUNC_PEN_COLOR = Color.FromArgb(0xff0000);
	public static Color MAP_STREET_DATA_BRUSH_COLOR = Color.FromArgb(0x333333);
	/// <summary>
	/// 0xff fills only the low byte, which is blue. After the static constructor this field is
	/// opaque pure blue.
	/// </summary>
	public static Color MAP_FILL_PAGE_PEN_COLOR = Color.FromArgb(0xff);
	public static Color IM_NEW_NULL_IMAGE_BACKGROUND_COLOR = Color.FromArgb(0xffffff);
	public static Color IM_NEW_NULL_IMAGE_DRAW_CROSS_PEN_COLOR = Color.FromArgb(0xff0000);
	public static Color ARROW_SM_NEXT_STREET_BACKGROUND_COLOR = NAME_TBT_ITEM_BACKGROUND;

	public static Color LNCONTROL_DEF_FONT_COLOR = DEFAULT_FONT_COLOR;
	public static Color LNCONTROL_DEF_BORDER_COLOR = DEFAULT_BORDER_COLOR;
	/// <summary>
	/// The IsEmpty test in opaque keeps Color.Empty as it is, so these defaults stay empty rather
	/// than becoming opaque black.
	/// </summary>
	public static Color LNCONTROL_DEF_BACK_COLOR = Color.Empty;
	public static Color LNSCREEN_LABEL_DEF_FONT_COLOR = DEFAULT_FONT_COLOR;
	public static Color LNSCREEN_LABEL_DEF_BACKGROUND_COLOR = Color.Empty;
	public static Color LNSCREEN_CONTROL_DEF_FONT_COLOR = DEFAULT_FONT_COLOR;
	public static Color LNSCREEN_CONTROL_DEF_BACKGROUND_COLOR = Color.Empty;
	public static Color LNSCREEN_CHECKBOX_DEF_COLOR = DEFAULT_FONT_COLOR;
	public static Color MAPSM_NEXT_STREET_BRUSH_COLOR = DAY_MODE_COLOR_TEXT;
	public static Color GRAPH_FACT_DRAW_CIRCLE_BACKGROUND_COLOR = Color.Transparent; 
	public static Color GRAPH_FACT_EMPTY_IMAGE_X_COLOR = Color.FromArgb(0xff0000);
	public static Color GRAPH_FACT_EMPTY_IMAGE_TITLE_TEXT_COLOR = Color.FromArgb(0x000001);
	public static Color GRAPH_FACT_NO_ENTRY_BACKGROUND_COLOR = Color.FromArgb(0xff0000);
	public static Color GRAPH_FACT_NO_ENTRY_FOREGROUND_COLOR = Color.FromArgb(0xffffff);
	/// <summary>
	/// Named colours such as DarkSlateGray already carry full alpha, and opaque skips them through
	/// its IsNamedColor test.
	/// </summary>
	public static Color DRIV_PROG_BAR_BORDER_COLOR = Color.DarkSlateGray;
	public static Color GLOBE_ITEM_PAINT_ITEM_CONTENT_CROSS_COLOR = Color.FromArgb(0xff0000);
	public static Color GLOBE_ITEM_ON_PAINT_CROSS_COLOR = Color.FromArgb(0xff0000);
	public static Color MAP_ITEM_CROSS_COLOR = Color.FromArgb(0x000001);
	public static Color MAP_ITEM_PAINT_ITEM_CONTENT_BRUSH_COLOR_A = Color.FromArgb(0xffffff);
	public static Color MAP_ITEM_PAINT_ITEM_CONTENT_BRUSH_COLOR_B = Color.FromArgb(0xff0000);
	public static Color MAP_ITEM_CREDITS_TEXT_COLOR = Color.FromArgb(0x000001);
	public static Color OPENING_IMAGE_PANEL_APPLICATION_VERSION_TEXT_COLOR = DAY_MODE_COLOR_TEXT;
	public static Color RTTI_LEGEND_BACKGROUND_COLOR = Color.FromArgb(0xffffff);
	public static Color RTTI_LEGEND_BORDER_COLOR = Color.FromArgb(0x000001);
	public static Color RTTI_LEGEND_TEXT_COLOR = Color.FromArgb(0x000001);
	public static Color SCALE_BAR_BRICK_BRUSH_COLOR = Color.FromArgb(0x000001);
	public static Color SCALE_BAR_TEXT_COLOR = Color.FromArgb(0x000001);
	public static Color SCALE_BAR_BRICK_FILL_COLOR = Color.FromArgb(0xffffff);
	public static Color SCALE_BAR_DEF_BACKGROUND_COLOR = Color.Transparent;
	public static Color MESSAGE_BOX_EXPOSED_BACKGROUND_COLOR = Color.Transparent;
	public static Color MESSAGE_BOX_EXPOSED_FRAME_COLOR = Color.FromArgb(0xffffff);
	public static Color MESSAGE_BOX_EXPOSED_SEPERATOR_COLOR = Color.FromArgb(0x000001);
	public static Color CONTAINER_BACKGROUND_COLOR = Color.Transparent;
	public static Color CONTROL_TRANSPERACY_KEY = Color.Empty;
	public static Color IMAGE_PANEL_DEF_BORDER_COLOR = Color.DarkSlateGray;
	public static Color MESSAGE_BOX_DEF_FRAME_COLOR = Color.FromArgb(0x000001);
	public static Color MESSAGE_BOX_DEF_BACKGROUND_COLOR = Color.Transparent;

	//NIGHT MODE - CL COLORS
	public static Color NIGHT_MODE_COLOR_TEXT = Color.FromArgb(0xFFF011);
	public static Color NIGHT_MODE_COLOR_ARROW = Color.FromArgb(0xFFF011);
	public static Color NIGHT_MODE_PROGRESS_BAR_COLOR_BACKGROUND = Color.FromArgb(0x333333);
	public static Color NIGHT_MODE_BOX_COLOR_BORDER = Color.FromArgb(0x000001);
	public static Color NIGHT_MODE_BOX_COLOR_BACKGROUND	= Color.FromArgb(0x737373);
	public static Color NIGHT_MODE_ARROW_ROAD_COLOR = Color.FromArgb(0x004898);

	public static Color RADAR_SCREEN_BACKGROUND_COLOR = Color.FromArgb(0x73ACEF);
	public static Color RADAR_SCREEN_MILE_STONES_LINES_COLOR = Color.FromArgb(0x808080);
	/// <summary>
	/// This is an int array, not a Color[], so the static constructor leaves these ten values as
	/// bare 0xRRGGBB integers. Code that turns them into colours must add the alpha itself, or they
	/// come out with alpha zero.
	/// </summary>
	public static int[] RADAR_SCREEN_TRAPEZOID_COLORS = 
		{0x0dcc00, 0x43cc00, 0x66cc00, 0x9bcc00, 0xcbcc00, 0xffcc00, 0xf7ad00, 0xef8b00, 0xe46200, 0xce0a00};
	public static Color RADAR_SCREEN_DISTANCE_TO_NEAREST_SPEED_TRAP_BORDER_COLOR = Color.FromArgb(0x0552A7);
	public static Color RADAR_SCREEN_DISTANCE_TO_NEAREST_SPEED_TRAP_BACKGROUND_COLOR = Color.FromArgb(0xDDEDFF);
	public static Color RADAR_SCREEN_MILESTONES_CONTAINER_BACKGROUND_COLOR = Color.FromArgb(0xDDEDFF);
	public static Color RADAR_SCREEN_MILESTONES_CONTAINER_TEXT_COLOR = Color.FromArgb(0x000000);
	
	public static int LAT_LON_ON_MAP_BORDER_WIDTH = 2;
	public static Color LAT_LON_ON_MAP_BORDER = Color.FromArgb(0x0552A7);
	public static Color LAT_LON_ON_MAP_TEXT_COLOR = Color.FromArgb(0x333333);
	public static Color LAT_LON_ON_MAP_BACKGROUND = Color.FromArgb(0xDCE6FA);

	// STREET ON ROUTE
	public static Color STREET_ON_ROUTE_BORDER_COLOR = Color.FromArgb(0x626880);
	public static Color STREET_ON_ROUTE_TEXT_COLOR = Color.FromArgb(0x303954);
	public static Color STREET_ON_ROUTE_BACKGROUND_COLOR = Color.FromArgb(0xffffff);
	// Main Menu
	public static Color MENU_BUTTON_TOP_BORDER_COLOR = Color.FromArgb(0x525882);
	public static Color MENU_BUTTON_BOTTOM_BORDER_COLOR = Color.FromArgb(0x0C0D14);
	public static Color MENU_BUTTON_FOCUSED_TOP_BORDER_COLOR = Color.FromArgb(0xFFE88C);
	public static Color MENU_BUTTON_FOCUSED_BOTTOM_BORDER_COLOR = Color.FromArgb(0xA36F01);
	public static Color MENU_BUTTON_DISABLED_TOP_BORDER_COLOR = Color.FromArgb(0x50546D);
	public static Color MENU_BUTTON_DISABLED_BOTTOM_BORDER_COLOR = Color.FromArgb(0x303241);

	/// <summary>
	/// A Color[] field, so each of its three elements is made opaque in place by the static
	/// constructor.
	/// </summary>
	public static Color[] TITLE_SEPARATOR_COLOR = {Color.FromArgb(0x283144), Color.FromArgb(0x202335), Color.FromArgb(0x73778A)};
	public static Color ARROW_SC_PROGRESS_BAR_BACKGROUND_COLOR = Color.FromArgb(0x565f89);

    
        /// <summary>
        /// Runs once, before Theme is first used and after all field initializers, so every alias
        /// already holds its copied value when it is patched. Type.GetFields with no binding flags
        /// lists public fields only. Any new colour must therefore be public to be fixed here.
        /// Theme declares only static fields, so GetValue and SetValue work with a null target.
        /// </summary>
        static Theme()
        {
            foreach (System.Reflection.FieldInfo field in typeof(Theme).GetFields())
            {
                if (field.FieldType == typeof(Color))
                {
                    // Color is a value type, so GetValue hands back a boxed copy. The opaque
                    // result must be written back with SetValue to reach the field.
                    field.SetValue(null, opaque((Color)field.GetValue(null)));
                }
                else if (field.FieldType == typeof(Color[]))
                {
                    // Arrays are reference types, so the elements are replaced inside the array
                    // the field already holds and no SetValue is needed. Each Color[] field must
                    // be non-null by now, or colors.Length throws.
                    Color[] colors = (Color[])field.GetValue(null);
                    for (int i = 0; i < colors.Length; i++)
                    {
                        colors[i] = opaque(colors[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the alpha to 255 only for colours built from a bare integer with zero alpha.
        /// FromArgb(255, color) keeps the red, green and blue. For example, FromArgb(0xffcc00) has
        /// A 0, R 255, G 204 and B 0, and it becomes A 255 with the same red, green and blue.
        /// </summary>
        private static Color opaque(Color color)
        {
            // A colour that already has some alpha is returned unchanged, and so are named colours
            // such as Transparent and Color.Empty. Without the IsEmpty test, Empty would turn into
            // opaque black.
            return (color.A == 0 && !color.IsNamedColor && !color.IsEmpty) ? Color.FromArgb(255, color) : color;
        }
}
}
