/*
 * Declares the CellCore.dll connection manager entry points, plus the enums and structure they
 * take, for establishing, querying and releasing a network connection on Windows CE.
 * ConnMgrConnectionInfo uses sequential layout so it can be passed to
 * ConnMgrEstablishConnectionSync, and its constructors fill cbSize with its marshalled size.
 * Comm.stop uses ConnMgrReleaseConnection to give a handle back.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;

namespace com.renvavo.amaze.engine
{
	/// <summary> 
	/// Represents a wrapper arround the cellcore.dll connection manager functions
	/// </summary>
	public class ConnectionManager
	{
		/// <summary>
		/// SetLastError lets callers read the native error through Marshal.GetLastWin32Error after
		/// a failing call.
		/// </summary>
		[DllImport("CellCore.dll", EntryPoint="ConnMgrEstablishConnectionSync",
			 SetLastError=true)]
		public static extern int ConnMgrEstablishConnectionSync(ConnMgrConnectionInfo connectionInfo,
			ref IntPtr connectionHandle, uint dwTimeout,
			ref ConnMgrStatus dwStatus);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrReleaseConnection",
			 SetLastError=true)]
		public static extern int ConnMgrReleaseConnection(IntPtr connectionHandle, int cache);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrConnectionStatus",
			 SetLastError=true)]
        public static extern int ConnMgrConnectionStatus(IntPtr connectionHandle,
            ref ConnMgrStatus status);

		
		#region ConnMgrParam
		/// <summary>
		/// Flags that mark which of the destination, cost, bandwidth and latency fields are set.
		/// Combine them with bitwise OR.
		/// </summary>
		[FlagsAttribute]
		public enum ConnMgrParam
		{
			GuidDestNet = 0x1,
			MaxCost = 0x2,
			MinRcvBw = 0x4,
			MaxConnLatency = 0x8
		}
		#endregion ConnMgrParam

		#region ConnMgrPriority
		public enum ConnMgrPriority
		{
			UserInteractive = 0x8000,
			HighPriorityBackground = 0x200,
			LowPriorityBackground = 0x08
		}
		#endregion ConnMgrPriority

		#region ConnMgrProxy
		[FlagsAttribute]
		public enum ConnMgrProxy
		{
			NoProxy = 0x0,
			Http = 0x0001,
			Wap = 0x0002,
			Socks4 = 0x0004,
			Socks5 = 0x0008,
		}
		#endregion ConnMgrProxy
		
		#region ConnMgrStatus
		/// <summary> 
		/// Represents the status of the connection
		/// </summary>
		public enum ConnMgrStatus
		{
			Unknown = 0x0000,
			Connected = 0x0010,
			Suspended = 0x0011,
			Disconnected = 0x0020,
			ConnectionFailed = 0x0021,
			ConnectionCanceled = 0x0022,
			ConnectionDisabled = 0x0023,
			NoPathToDestination = 0x0024,
			WaitingForPath = 0x0025,
			WaitingForPhone = 0x0026,
			PhoneOff = 0x0027,
			ExclusiveConflict = 0x0028,
			NoResources = 0x0029,
			ConnectionLinkFailed = 0x002A,
			AuthenticationFailed = 0x002B,
			NoPathWithProperty = 0x002C,
			WaitingConnection = 0x0040,
			WaitingForResource = 0x0041,
			WaitingForNetwork = 0x0042,
			WaitingDisconnection = 0x0080,
			WaitingConnectionAbort = 0x0081
		}
		#endregion ConnMgrStatus
		
		public ConnectionManager()
		{
		}
		
		public enum ConnMgrConRefTypeEnum
		{
			ConRefType_NAP   = 0x0000,
			ConRefType_PROXY = 0x0001
		}
		
		#region ConnMgrConnectionInfo
		/// <summary>
		/// Declared as a class, so the marshaller passes it by reference to the native call.
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public class ConnMgrConnectionInfo
		{
            /// <summary>
            /// Filled in the parameterless constructor, which every other constructor chains to, so
            /// the size is always set.
            /// </summary>
            private int cbSize;
			public ConnMgrParam dwParams;
			public ConnMgrProxy dwFlags;
			public ConnMgrPriority dwPriority;
			public int bExclusive;
			public int bDisabled;
			public Guid guidDestNet = Guid.Empty;
			public IntPtr hWnd = IntPtr.Zero;
			public uint uMsg;
			public int lParam;
			public uint ulMaxCost;
			public uint ulMinRcvBw;
			public uint ulMaxConnLatency;
		
			public ConnMgrConnectionInfo()
			{
                this.cbSize = Marshal.SizeOf(typeof(ConnMgrConnectionInfo));
			}
			
			/// <summary>
			/// Marks only guidDestNet as set in dwParams, leaving cost, bandwidth and latency at
			/// zero.
			/// </summary>
			public ConnMgrConnectionInfo(Guid destination, ConnMgrPriority priority,
				ConnMgrProxy proxy) : this()
			{
				this.guidDestNet = destination;
				this.dwParams = ConnMgrParam.GuidDestNet;
				this.dwPriority = priority;
				this.dwFlags = proxy;
			}
			
			public ConnMgrConnectionInfo(Guid destination, ConnMgrPriority priority)
				: this(destination, priority, ConnMgrProxy.NoProxy)
			{
			}
			
			/// <summary>
			/// Defaults to user-interactive priority and no proxy.
			/// </summary>
			public ConnMgrConnectionInfo(Guid destination)
				: this(destination, ConnMgrPriority.UserInteractive)
			{
			}
			
		}
		#endregion ConnMgrConnectionInfo
	}
}
