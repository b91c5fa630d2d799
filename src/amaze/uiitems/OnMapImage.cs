using System;
using System.Drawing;
using System.Drawing.Imaging;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.tbt;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.uiitems
{
    /// <summary>
    ///  OK - an image on the map.
    ///   The pin (flag) 
    ///  or people    available - it should be trivial
    ///  or taxi      available - it should be trivial
    ///  or services  available - it should be trivial
    ///  or ads       available - it should be trivial
    ///  or Hotels - need to add the functionality
    ///  or commodities - need to add the functionality
    ///  or report on an accident - need to add the functionality
    ///  or any other image. - need to be treated case by case
    ///  Parent class for 'MapImage' (static image to shown on the map) and 'MovingMapImage' (dynamic image to shown on the map)
    /// </summary>
    public class OnMapImage
    {
        private Coord pinCoordinate;
        private static Image shadowPin;
        private static Image shadowFlag;
        private Image image;


        public Consts.MAP_ITEM_ALIGN anchor;
        private bool isTransparent;
        protected Point pointCord;

        /// <summary>
        ///is the "Image" constructor.
        /// @param pinCoordinate coordinate of the pin.
        /// @param image to draw.
        /// @param anchor is the alignment of the image relative to its point.
        /// </summary>
        public OnMapImage(Coord pinCoordinate, Image image, Consts.MAP_ITEM_ALIGN anchor, bool isTransparent)
        {
            this.pinCoordinate = pinCoordinate;
            this.image = image;
            // (-1, -1) marks an image that has no screen position yet. animate() reports false
            // until PointCord is set.
            this.pointCord = new Point(-1, -1);
            this.anchor = anchor;
            this.isTransparent = isTransparent;
        }
        /// <summary>
        /// For an image given by an item (such as an LnItem) rather than an Image: an Image item is
        /// drawn as is, any other item leaves the image to be set later with setImage. The item is
        /// typed object so that a plain null still picks the Image constructor.
        /// </summary>
        public OnMapImage(Coord pinCoordinate, object item, Consts.MAP_ITEM_ALIGN anchor, bool isTransparent)
            : this(pinCoordinate, item as Image, anchor, isTransparent)
        {
        }
        protected void setImage(Image image)
        {
            this.image = image;
        }
        protected int getRequiredWidth()
        {
            return 0;
        }
        protected int getRequiredHeight()
        {
            return 0;
        }
        public virtual void paintItemContent(Graphics g)
        {
            Image img = this.getImage();
            if (img == null)
                return;

            this.drawImage(g, img);
        }
        protected void drawImage(Graphics g, Image image)
        {
            int offsetX = 0;
            int offsetY = 0;
            // The anchor picks which point of the image sits on pointCord. For example, a 20x30
            // image with BOTTOM_CENTER is drawn 10 pixels left and 30 pixels up. Any anchor not
            // listed here means top-left.
            switch (anchor)
            {
                case Consts.MAP_ITEM_ALIGN.BOTTOM_CENTER:
                    offsetX = image.Width / 2;
                    offsetY = image.Height;
                    break;
                case Consts.MAP_ITEM_ALIGN.BOTTOM_LEFT:
                    offsetY = image.Height;
                    break;
                case Consts.MAP_ITEM_ALIGN.VCENTER_HCENTER:
                    offsetX = image.Width / 2;
                    offsetY = image.Height / 2;
                    break;
            }
            Rectangle r = new Rectangle(pointCord.X - offsetX,
               pointCord.Y - offsetY, image.Width, image.Height);
            if (isTransparent)
            {
                g.DrawImage(image,
                    r,
                    0, 0,
                    image.Width, image.Height,
                    GraphicsUnit.Pixel, ImageManager.getInstance().imageAttrTransparent);
            }
            else
            {
                g.DrawImage(image,
                  r,
                  0, 0,
                  image.Width, image.Height,
                  GraphicsUnit.Pixel, new ImageAttributes());
            }
        }
        public Point PointCord
        {
            get { return this.pointCord; }
            set { this.pointCord = value; }
        }
        public Coord PinCord
        {
            get { return pinCoordinate; }
            set { pinCoordinate = value; }
        }

        virtual protected Image getImage()
        {
            return this.image;
        }

        public static Image getShadow(int type)
        {
            // Types below 5 share the pin shadow, type 7 has no shadow, and every other type
            // shares the flag shadow. Both shadows are loaded on first use and cached statically.
            if (type < 5) //pins only
            {
                if (shadowPin == null)
                {
                    shadowPin = ImageManager.getInstance().get("onMap\\pin_shadow.png");
                }
                return OnMapImage.shadowPin;
            }
            else if (type == 7)
            { // Accident has no shadow
                return null;
            }
            else
            {//flags
                if (shadowFlag == null)
                {
                    shadowFlag = ImageManager.getInstance().get("onMap\\flag_shadow.png");
                }
                return OnMapImage.shadowFlag;
            }
        }
        public virtual Boolean animate()
        {
            // An image counts as placed only when both coordinates differ from -1.
            if (pointCord.X == -1 || pointCord.Y == -1)
            {
                return false;
            }
            return true;
        }

    }
}
