using System;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.dataitems
{
	/// <summary>
	/// This class contains information for display map.
	/// </summary>
	public class MapPage : DataItem
	{
		protected string credit;

		public string Credits
		{
			get 
			{
				return this.credit;
			}
			set
			{
				this.credit = value;
			}
		}
		// unique identification code
		private static long runningPageIndex = 0;
		// unique identification code
		public long m_pageIndex = 0;

		// valid when GPS messurement creates the new centre -> update map
		public bool m_bValid = false;
		// represents that mappage is displayed now
		public bool m_bInView = false;
		// this number shows the state of the response from vmap (0 - no data -  1 data available)
		public byte m_bDataRequested = 0;

		public long m_lImageDrawTime = 0; // Time elapsed after downloading the image
		public int m_iError = 0; // error sent by the pull to inform of the type of error
		public int m_requestId = 0;
		public byte[] m_data; // shotback from pull (m_pmmData)
		public System.Drawing.Image m_image; // shotback from pull (Image newPageImage)

		public int m_iScale; // shotback from pull
		public int m_iMapType;
		public int m_distFrCenter = 100;
		public float m_fMeterPerPixel;	//-- for convenience
		public int m_width;
		public int m_height;
		public int m_widthInMeter;  //-- back property
		public int m_heightInMeter; //-- back property
		// Preload map
		public Coord m_center;
		public Coord m_topLeftId;
		public Coord m_topLeftReal;
		public int m_iRouteRequestId = 0;
		public Coord[] m_routeCoords = null;
		public int m_iRouteCoordsSize = 0;

		// Error occured while trying to get map data
		public bool m_errorOccured = false;

		public MapPage()
		{
			// reset already creates both Coords, so the null checks after it never fire.
			reset();
			if ( m_topLeftId == null )
				m_topLeftId = new Coord();
			if ( m_center == null )
				m_center = new Coord();
		}

		/// <summary>
		/// Skips reset, so this page takes no running index and m_topLeftId stays null.
		/// </summary>
		public MapPage(LLPTokenizer llp)
		{
			fromLLP(llp);
		}

		/// <summary>reset in order to reuse it again as a whole new MapPage object
		/// </summary>
		public void reset()
		{
			// generate an unique identification code for the actual instance
			this.m_pageIndex = runningPageIndex++;
 
     	    m_bValid = false;
     	    m_bInView = false;
 
  			m_iRouteRequestId = 0;
			m_routeCoords = null;
			m_iRouteCoordsSize = 0;
 
     	    m_topLeftReal = null;
     	    m_data = null;
            m_bDataRequested = 0;

            if ( m_image != null )
            {
            	// The image is disposed before it is dropped; since copy shares images, a page
            	// that copied this one holds a disposed image afterwards.
            	m_image.Dispose( ); 
            }
            m_image = null;

            m_lImageDrawTime = 0;
            m_iError = 0;
            m_iMapType = 0;
			m_requestId = 0;
			m_topLeftId = null;
			m_center = null;
			m_topLeftId = new Coord();
			m_center = new Coord();
            m_distFrCenter = 100;
			m_errorOccured = false;
		}
		
		/// <summary>Coordinate comparison is not supported; always returns false.
		/// </summary>
		/// <param name="cordID">id as Coord object</param>
		public bool compare(Coord cordID)
		{
			return false;
		}
		
   		/// <summary>Copy properties from a given MapPage into itself.</summary>
		public bool copy(MapPage CpMapPage)
		{
			this.m_pageIndex = CpMapPage.m_pageIndex;
			this.m_bValid = CpMapPage.m_bValid;
			this.m_bInView = CpMapPage.m_bInView;
		    this.m_bDataRequested = CpMapPage.m_bDataRequested;
		    this.m_lImageDrawTime = CpMapPage.m_lImageDrawTime;
		    this.m_iError = CpMapPage.m_iError;
		    // Data, image and Coords are shared by reference, not cloned; route coordinates and
		    // topLeftReal are not copied.
		    this.m_data = CpMapPage.m_data;
		    this.m_image = CpMapPage.m_image;
		    this.m_iScale = CpMapPage.m_iScale;
 		    this.m_iMapType = CpMapPage.m_iMapType;
 		    this.m_fMeterPerPixel = CpMapPage.m_fMeterPerPixel;
		    this.m_width = CpMapPage.m_width;
		    this.m_height = CpMapPage.m_height;
		    this.m_widthInMeter = CpMapPage.m_widthInMeter;
		    this.m_heightInMeter = CpMapPage.m_heightInMeter;
		    this.m_center = CpMapPage.m_center;
		    this.m_topLeftId = CpMapPage.m_topLeftId;
		    this.m_iRouteCoordsSize = CpMapPage.m_iRouteCoordsSize;
		    this.m_distFrCenter = CpMapPage.m_distFrCenter;
		  	this.m_requestId = CpMapPage.m_requestId;
			this.m_errorOccured =CpMapPage.m_errorOccured; 
			return true;
		}

		public override byte getType()
		{
			return 10;
		}

		public override String formattedString()
		{
			return this.ToString();
		}

		public override String ToString()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("DataRequested : ");
			buf.Append(this.m_bDataRequested);
			buf.Append(",RequestId : ");
			buf.Append(this.m_requestId);
			buf.Append(",Center : ");
			// Throws if m_center is null, which can happen after a failed fromLLP.
			buf.Append(this.m_center.ToString());
			return buf.ToString();
		}
		protected void fromLLP(LLPTokenizer llp)
		{
			try
			{
				// The tokens are read in the fixed wire order; the fields that are not used are
				// still read so the ones after them stay aligned.
				Coord center = new Coord(llp);
				int trl = llp.nextInt(); // Top left
				if (trl == 1)
				{
					new Coord(llp);
				}
				int mapWidth = llp.nextInt(); // Map width
				int mapHeight = llp.nextInt(); // Map height
				int zoomLevel = llp.nextInt(); // Zoom level
				int mapType = llp.nextInt(); // Map type
				llp.nextInt(); // Screen width
				llp.nextInt(); // Screen height
				double meterPerPixel = llp.nextDouble(); // Meters per pixel
				llp.nextInt(); // Cross X
				llp.nextInt(); // Cross Y
				llp.nextInt(); // Real address status
				llp.nextInt(); // Real address X
				llp.nextInt(); // Real address Y
				llp.nextString(); // Credits
				int pmmDataSize = llp.nextInt(); // Map bytes size
				byte[] pmmData = llp.nextBytes(pmmDataSize); // Map data
				m_center = center;
				// The top-left position is set to the center; any top-left Coord in the stream is
				// parsed and then discarded.
				m_topLeftReal = center;
				m_width = mapWidth;
				m_height = mapHeight;
				m_iScale = zoomLevel;
				m_iMapType = mapType;
				m_fMeterPerPixel = (float) meterPerPixel;
				if ( pmmData == null )
				{
					this.m_bDataRequested = 0;
					throw new LLPParseException(this);
				}
				m_data = pmmData;
			}
			catch (Exception)
			{
				throw new LLPParseException(this);
			}
		}

		public override byte[] writeObject()
		{
			return null;
		}

		public override void readObject(byte[] o)
		{
		}
		
		public override void onFocused()
		{
			// do nothing
		}
	}
}
