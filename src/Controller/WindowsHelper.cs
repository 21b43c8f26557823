using System;
using System.Runtime.InteropServices;

namespace VStart.Controller
{
	/// <summary>
	/// Helpers for detecting the Windows version and whether the operating system itself is 64-bit.
	/// All members are static.
	/// </summary>
	public class WindowsHelper
	{
		/// <summary>
		/// The field order and types follow the native SYSTEM_INFO layout that GetNativeSystemInfo
		/// fills. IntPtr fields change size with the process bitness, so they must stay IntPtr.
		/// </summary>
		public struct SYSTEM_INFO
		{
			internal short wProcessorArchitecture;
			internal short wReserved;
			internal int dwPageSize;
			internal IntPtr lpMinimumApplicationAddress;
			internal IntPtr lpMaximumApplicationAddress; 
			internal IntPtr dwActiveProcessorMask;
			internal int dwNumberOfProcessors;
			internal int dwProcessorType;
			internal int dwAllocationGranularity;
			internal short wProcessorLevel;
			internal short wProcessorRevision;
		}

		/// <summary>
		/// Retrieves information about the current system, also for a 32-bit process on a 64-bit system
		/// </summary>
		/// <param name="p"></param>
		[DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
		static extern void GetNativeSystemInfo(out SYSTEM_INFO p);

		/// <summary>
		/// Asks for the native system info, so a 32-bit process on a 64-bit system still reports
		/// true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool Is64BitOS()
		{
			SYSTEM_INFO info = new SYSTEM_INFO();
			bool ReturnValue = false;
			GetNativeSystemInfo(out info);
			// 6 is PROCESSOR_ARCHITECTURE_IA64 and 9 is PROCESSOR_ARCHITECTURE_AMD64. Every other
			// architecture value returns false.
			switch (info.wProcessorArchitecture)
			{
				case 6:
					ReturnValue = true;
					break;
				case 9:
					ReturnValue = true;
					break;
				default:
					ReturnValue = false;
					break;
			}
			return ReturnValue;
		}
		/// <summary>
		/// Windows Version Types
		/// </summary>
		public enum WindowsVersion
		{
			/// <summary>
			/// Unknown Version
			/// </summary>
			Unknown,
			/// <summary>
			/// Windows 95
			/// </summary>
			Win95,
			/// <summary>
			/// Windows 98
			/// </summary>
			Win98,
			/// <summary>
			/// Windows Me
			/// </summary>
			WinME,
			/// <summary>
			/// Windows NT 3.51
			/// </summary>
			NT351,
			/// <summary>
			/// Windows NT 4
			/// </summary>
			NT40,
			/// <summary>
			/// Windows 2000
			/// </summary>
			Win2000,
			/// <summary>
			/// Windows XP
			/// </summary>
			XP,
			/// <summary>
			/// Windows Server 2003
			/// </summary>
			Win2003,
			/// <summary>
			/// Windows Vista
			/// </summary>
			Vista,
			/// <summary>
			/// Windows 7
			/// </summary>
			Win7,
			/// <summary>
			/// Windows 8
			/// </summary>
			Win8,
		}
		/// <summary>
		/// Maps Environment.OSVersion to a WindowsVersion. Combinations not listed here return
		/// Unknown, for example any Win32NT major version above 6.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static WindowsVersion GetWindowsVersion()
		{
			WindowsVersion ReturnVersion = WindowsVersion.Unknown;

			System.OperatingSystem osInfo = System.Environment.OSVersion;

			switch (osInfo.Platform)
			{
				case PlatformID.Win32Windows:
					// On the Win32Windows platform only the minor number tells the versions apart:
					// 4.0, 4.10 and 4.90.
					switch (osInfo.Version.Minor)
					{
						case 0:
							ReturnVersion = WindowsVersion.Win95; break;
						case 10:
							ReturnVersion = WindowsVersion.Win98; break;
						case 90:
							ReturnVersion = WindowsVersion.WinME; break;
					} break;
				case PlatformID.Win32NT:
					switch (osInfo.Version.Major)
					{
						case 3:
							ReturnVersion = WindowsVersion.NT351; break;
						case 4:
							ReturnVersion = WindowsVersion.NT40; break;
						case 5:
							switch (osInfo.Version.Minor)
							{
								case 0:
									ReturnVersion = WindowsVersion.Win2000; break;
								case 1:
									ReturnVersion = WindowsVersion.XP; break;
								// Any 5.x other than 5.0 and 5.1 is reported as Win2003.
								default:
									ReturnVersion = WindowsVersion.Win2003; break;
							} break;
						case 6:
							switch (osInfo.Version.Minor)
							{
								case 0:
									ReturnVersion = WindowsVersion.Vista; break;
								case 2:
									ReturnVersion = WindowsVersion.Win8; break;
								// Any 6.x other than 6.0 and 6.2 is reported as Win7. This covers
								// 6.1, and also 6.3 if the runtime reports it.
								default:
									ReturnVersion = WindowsVersion.Win7; break;
							} break;
					} break;
			}

			return ReturnVersion;
		}
		/// <summary>
		/// Indicates whether a platform is a 16-bit platform or 32-bit platform
		/// </summary>
		public enum WindowsBits
		{
			/// <summary>
			/// Unknown Bits
			/// </summary>
			Unknown,
			/// <summary>
			/// 16-bit OS
			/// </summary>
			OS16Bits,
			/// <summary>
			/// 32-bit OS
			/// </summary>
			OS32Bits,
			/// <summary>
			/// 64-bit OS
			/// </summary>
			OS64Bits,
		}
		/// <summary>
		/// Only ever returns OS64Bits or OS32Bits. Unknown and OS16Bits are never produced here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static WindowsBits GetWindowsBits()
		{
			if (Is64BitOS())
			{
				return WindowsBits.OS64Bits;
			}
			else
			{
				return WindowsBits.OS32Bits;
			}
		}

		/// <summary>
		/// Produces a string such as "Win7-64bit": the enum name, a dash, then the bitness.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static string GetWinVerString()
		{
			string ReturnString = "";
			ReturnString += GetWindowsVersion() + "-";
			if (Is64BitOS())
				ReturnString += "64bit";
			else
				ReturnString += "32bit";
			return ReturnString;
		}

		/// <summary>
		/// Cache flag for Is64Bit. It is set before is64bit is assigned.
		/// </summary>
		private static bool bIs64bitIni = false;
		private static bool is64bit = false;			// do not manipulate this directly, call Is64Bit()

		/// <summary>
		/// reports whether we're running in 64-bit
		/// </summary>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool Is64Bit()
		{
			// The native query runs only on the first call. Later calls return the cached result.
			if (!bIs64bitIni)
			{
				bIs64bitIni = true;
				is64bit = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits; 
			}
			return is64bit;
		}
	}
}
