/*
 * Maps message IDs to fixed English text and turns the calling thread's last Win32 error code into
 * its system message.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EP_USB_TEST
{
	public class CMessages
	{
		//訊息代碼 (English)
		public enum _ENU
		{
			NO_DEVICE,
			WAIT_FOR_DEVICE,
			ERROR_INVALID_PATH
		}

		private static readonly string[] m_strENU =
		{
			"No device",
			"Device connected",
			"Invalid file path, please open a firmware file"
		};

		public static string Get(_ENU id)
		{
			// The enum value is used as the array index, so enum members and strings must stay in
			// the same order.
			return m_strENU[(int)id];
		}

		public static string GetLastWin32ErrorToString()
		{
			return new Win32Exception(Marshal.GetLastWin32Error()).Message;
		}
	}
}
