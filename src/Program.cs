/*
 * Runs MainForm in an STA message loop and declares callback types for status text and progress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EP_USB_TEST
{
	public delegate void UpBlockMsgDelegate(string message, Color txt_color);
	public delegate void UpBlockProgressDelegate(int present);

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
