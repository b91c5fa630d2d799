using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

using com.renvavo.util;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.amaze.multimedia.image
{
    /// <summary>
    /// Process-wide singleton for the skin images under the "medium" or "large" folder, cached by
    /// relative path, and for the logos downloaded from the server into storage.
    /// </summary>
    public class ImageManager
    {
        private static ImageManager instance = null;

        /// <summary>
        /// Skin images already loaded, by relative path. Images missing on disk are not cached.
        /// </summary>
        private Hashtable images = new Hashtable();

        /// <summary>
        /// Pending sponsor-logo downloads: URL to whether the outcome is reported. Replies arrive on
        /// the comm threads, hence the synchronized tables.
        /// </summary>
        private Hashtable sponsorshipRequests = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Pending brand and provider logo downloads: URL to the list of file names to save it as.
        /// </summary>
        private Hashtable brandRequests = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// The four frames of the progress-bar animation.
        /// </summary>
        public Image[] comImages = new Image[4];

        /// <summary>
        /// Draws skin images with the theme's transparency colour key left out.
        /// </summary>
        public ImageAttributes imageAttrTransparent;

        private ImageManager()
        {
            imageAttrTransparent = new ImageAttributes();
            imageAttrTransparent.SetColorKey(Theme.TRANSPARENCY_COLOR_KEY_LOW, Theme.TRANSPARENCY_COLOR_KEY_HIGH);
            comImages[0] = get(Consts.LOAD_ICON_PATH_1);
            comImages[1] = get(Consts.LOAD_ICON_PATH_2);
            comImages[2] = get(Consts.LOAD_ICON_PATH_3);
            comImages[3] = get(Consts.LOAD_ICON_PATH_4);
        }

        public static ImageManager getInstance()
        {
            if (instance == null)
            {
                instance = new ImageManager();
            }
            return instance;
        }

        /// <summary>
        /// Returns the skin image at relativePath (for example "app\\sky.png"), loading it on first
        /// use; null when the file cannot be read.
        /// </summary>
        public Image get(string relativePath)
        {
            Image image = (Image)images[relativePath];
            if (image == null)
            {
                try
                {
                    string path = Consts.APPLICATION_DIR + Version.getProvidersLogoSize() + "\\" + relativePath;
                    image = new Bitmap(path.Replace('\\', Path.DirectorySeparatorChar));
                    images[relativePath] = image;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return image;
        }

        /// <summary>
        /// Same as get(relativePath), but a missing image (or an empty path) gives a new
        /// width x height placeholder: a crossed box in the theme's null-image colours.
        /// </summary>
        public Image get(string relativePath, int width, int height)
        {
            Image image = get(relativePath);
            if (image != null)
            {
                return image;
            }
            Bitmap nullImage = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(nullImage))
            using (Pen pen = new Pen(Color.FromArgb(255, Theme.IM_NEW_NULL_IMAGE_DRAW_CROSS_PEN_COLOR)))
            {
                g.Clear(Color.FromArgb(255, Theme.IM_NEW_NULL_IMAGE_BACKGROUND_COLOR));
                g.DrawLine(pen, 0, 0, width - 1, height - 1);
                g.DrawLine(pen, 0, height - 1, width - 1, 0);
            }
            return nullImage;
        }

        /// <summary>
        /// The opening-screen logos read from storage for the current orientation: 0 is the sponsor
        /// logo, 1 the brand logo. Each call loads a new copy; null when it is not stored.
        /// </summary>
        public Image getImage(int index)
        {
            if (index == 0)
            {
                bool isPortrait = MainFSM.getInstance().isPortraitOrientation();
                return StorageManager.getInstance().getSponsorshipImage(MainFSM.getInstance().m_dataManager.getFileSystemNameSponsorLogo(isPortrait));
            }
            return StorageManager.getInstance().getBrandImage(getBrandLogoFileSystemName());
        }

        /// <summary>
        /// The file name the brand logo is stored under, which depends on the orientation.
        /// </summary>
        public string getBrandLogoFileSystemName()
        {
            if (MainFSM.getInstance().isPortraitOrientation())
            {
                return Consts.BRAND_LOGO_PORTRAIT_FILE;
            }
            return Consts.BRAND_LOGO_LANDSCAPE_FILE;
        }

        /// <summary>
        /// Decodes length bytes of data from offset; null when they are not an image.
        /// </summary>
        public static Bitmap createImage(byte[] data, int offset, int length)
        {
            try
            {
                // GDI+ reads from the stream for the bitmap's whole life, so it is not closed here.
                return new Bitmap(new MemoryStream(data, offset, length));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new copy of image scaled by percent (0.75 gives three quarters of each side).
        /// The source image is left as it is.
        /// </summary>
        public static Image resizeImage(Image image, float percent)
        {
            Bitmap resized = new Bitmap((int)(image.Width * percent), (int)(image.Height * percent));
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.DrawImage(image, new Rectangle(0, 0, resized.Width, resized.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }
            return resized;
        }

        /// <summary>
        /// Requests the brand logo and every provider logo that is not stored yet. Each is saved in
        /// the brand folder: the brand logo by getBrandLogoFileSystemName, a provider logo by the
        /// provider's name.
        /// </summary>
        public void loadBrandImages()
        {
            UserSetttings userSettings = MainFSM.getInstance().m_dataManager.userSettings;
            requestBrandImage(userSettings.BrandLogoURL, getBrandLogoFileSystemName());
            YPProviderData[] providers = userSettings.getYpProviders();
            if (providers != null)
            {
                for (int i = 0; i < providers.Length; i++)
                {
                    requestBrandImage(providers[i].getLogoURL(), providers[i].getName());
                }
            }
        }

        /// <summary>
        /// Providers sharing one logo URL share one download, saved under each of their names.
        /// </summary>
        private void requestBrandImage(string url, string fileName)
        {
            if (StringUtils.isEmpty(url) || StorageManager.getInstance().isBrandFileExists(fileName))
            {
                return;
            }
            ArrayList fileNames = (ArrayList)brandRequests[url];
            if (fileNames != null)
            {
                fileNames.Add(fileName);
                return;
            }
            fileNames = new ArrayList();
            fileNames.Add(fileName);
            brandRequests[url] = fileNames;
            MainFSM.getInstance().m_dataManager.addNewImageRequest(url, Version.MSG_MAP_JPG);
        }

        /// <summary>
        /// Asks the server for the sponsor logo at url; field is the comm request type it is fetched
        /// with (LLPManager.FIELD_SPONSORSHIP_LOGO). handleResponse saves it under the portrait or
        /// landscape name and, with isNotify, reports the outcome to DataManager and the screen.
        /// </summary>
        public void loadImageFromServer(string url, byte field, bool isNotify)
        {
            sponsorshipRequests[url] = isNotify;
            MainFSM.getInstance().m_dataManager.addNewImageRequest(url, field);
        }

        /// <summary>
        /// Called on a comm thread with the bytes downloaded from url. Stores them as the logo that
        /// url was requested for; a URL this class did not request is ignored.
        /// </summary>
        public void handleResponse(string url, byte[] image)
        {
            if (sponsorshipRequests.ContainsKey(url))
            {
                bool isNotify = (bool)sponsorshipRequests[url];
                sponsorshipRequests.Remove(url);
                saveSponsorshipImage(url, image, isNotify);
                return;
            }
            ArrayList fileNames = (ArrayList)brandRequests[url];
            if (fileNames == null)
            {
                return;
            }
            brandRequests.Remove(url);
            bool isBrandLogoSaved = false;
            for (int i = 0; i < fileNames.Count; i++)
            {
                bool saved = StorageManager.getInstance().addBrandImage((string)fileNames[i], image);
                if (saved && getBrandLogoFileSystemName().Equals(fileNames[i]))
                {
                    isBrandLogoSaved = true;
                }
            }
            if (isBrandLogoSaved)
            {
                MainFSM.getInstance().CommNotify(new ParsedResponse(LLPManager.Response.NOTIFY_BRAND_IMAGE_SAVED));
            }
        }

        /// <summary>
        /// The name is portrait when url is the sponsorship's portrait URL, landscape otherwise.
        /// </summary>
        private void saveSponsorshipImage(string url, byte[] image, bool isNotify)
        {
            DataManager dataManager = MainFSM.getInstance().m_dataManager;
            string fileName = dataManager.getFileSystemNameSponsorLogo(url.Equals(dataManager.getServerSponsorLogoURL(true)));
            bool saved = StorageManager.getInstance().saveSponsorshipImage(image, fileName);
            if (!isNotify)
            {
                return;
            }
            if (saved)
            {
                ParsedResponse pr = new ParsedResponse(LLPManager.Response.NOTIFY_SPONSOR_IMAGE_SAVED);
                pr.SetParsedResponse(new ResourceItem[] { new ResourceItem(url, 0) }, null);
                MainFSM.getInstance().CommNotify(pr);
                dataManager.notifySponsorImageSaved(url);
            }
            else
            {
                dataManager.notifyGetSponsorImageFailed(url);
            }
        }
    }
}
