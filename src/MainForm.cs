/*
 * Updates a USB device's firmware from a borderless WinForms window. The user picks a hex image
 * base name, and a background thread writes three segment files bank by bank, switching the device
 * between the two modes its messages call ICP and EC. Device arrival and removal reach the form
 * through WM_DEVICECHANGE, which rebuilds m_strUSBSymbolicLinks and sets f_gat_status; the worker
 * polls that flag while the device re-enumerates after each mode switch. The worker reports
 * progress through Invoke calls to UpBlockMsg, UpBlockProgress and UpBlockProgressMax, so label
 * and bar updates run on the UI thread. Each programmed 512-byte page is read back and compared
 * byte by byte.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.IO;
using System.Threading;
using System.Resources;
namespace EP_USB_TEST
{
	/// <summary>
	/// Main window that owns the device-notification registrations, the update worker thread and
	/// the CUSB connection the worker opens and closes.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region 程式碼組態工具產生的程式碼
		/// <summary>
		/// Bottom label shared by SetStatus and UpBlock_ErrorMsg, so a device status change and an
		/// exception message overwrite each other here.
		/// </summary>
		private System.Windows.Forms.Label m_labelMsg;
        /// <summary>
        /// Number of one-second polls while waiting for re-enumeration after a mode switch, so a
        /// wait lasts about 1 s plus up to 15 polls; Load_Hex_Ver also uses it as the maximum
        /// length of the string it copies.
        /// </summary>
        public const int m_nEnumTimeout = 15;

		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private		System.Windows.Forms.Label label_Update_msg;
		private System.Windows.Forms.PictureBox pictureBox_Close;
        private System.Windows.Forms.PictureBox pictureBox_mini;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox BTN_Update_Start;
        private System.Windows.Forms.PictureBox BTN_OpenFile;



        /// <summary>
        /// Negative of the cursor position inside the form at the last left-button press;
        /// Form1_MouseMove adds it to the screen cursor position to place the form.
        /// </summary>
        private Point mouseOffset;
        /// <summary>
        /// True only between a left-button press and release on the form; Form1_MouseMove does
        /// nothing while it is false.
        /// </summary>
        private bool isMouseDown = false;

		/// <summary>
		/// 設計工具所需的變數。
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion


		/**********************************************/
		/******            Private Value          *****/
		/**********************************************/
		private const int								MAX_CMD_FRAME = 6;

		/// <summary>
		/// Replaced with a new CUSB each time the worker opens the device; every open uses entry 0
		/// of m_strUSBSymbolicLinks.
		/// </summary>
		private CUSB									m_usb;
		/// <summary>
		/// Handles returned by RegisterDeviceNotification; IntPtr.Zero means that registration
		/// failed and a status message was shown.
		/// </summary>
		private IntPtr									m_HidNotification = IntPtr.Zero;
		private IntPtr									m_ComNotification = IntPtr.Zero;
		/// <summary>
		/// Device paths from CUSB._EnumPorts_. Starts empty and is rebuilt on each interface
		/// arrival or removal, so entry 0 can name a different path after the device re-enumerates.
		/// </summary>
		private string[]								m_strUSBSymbolicLinks = new string[0];
		/// <summary>
		/// Current update worker, or null when none has been started or it was aborted.
		/// </summary>
		private System.Threading.Thread					m_thread;
		/// <summary>
		/// Device-present flag written by OnUSBChanged on the UI thread and read by the worker. The
		/// worker clears it before each mode switch, so only a fresh arrival event can set it
		/// again.
		/// </summary>
		public bool									    f_gat_status;
		/// <summary>
		/// Set when an update starts; while true, OnUSBChanged leaves the message labels to the
		/// worker.
		/// </summary>
		public bool									    f_updaing;

		//SPIFlash
		private string									m_strFilename;
        /// <summary>
        /// Base name of the image whose .H00 file Load_Hex_Ver reads; as a relative name it
        /// resolves against the working directory.
        /// </summary>
        private string                                  BRIVERIA_OSD_File_Name = "BRIVERIA_OSD";
        /// <summary>
        /// Notification registration comes before the first OnUSBChanged because reading Handle
        /// there creates the window handle, and Control.Invoke inside OnUSBChanged throws without
        /// one. The initial port scan then sets the status as a device event would.
        /// </summary>
        public MainForm()
		{
			InitializeComponent();
			InitializeNotification();

			//建立usb
			m_strUSBSymbolicLinks = CUSB._EnumPorts_();
			// An empty enumeration reports no device; any entry at all counts as present.
			if(m_strUSBSymbolicLinks.Length == 0)
				OnUSBChanged(false);
			else OnUSBChanged(true);
		}

		/// <summary>
		/// Builds a DEV_BROADCAST_DEVICEINTERFACE filter in unmanaged memory and registers this
		/// window for interface events of two classes: the HID class GUID from HidD_GetHidGuid and
		/// the GUID held in comPortGuid.
		/// </summary>
		private void InitializeNotification()
		{
			//// ask Windows for notifications of changes in the device list
			DM.DEV_BROADCAST_DEVICEINTERFACE dbd = new DM.DEV_BROADCAST_DEVICEINTERFACE();
			// dbcc_size takes the marshalled size of the structure; the same value sizes the
			// unmanaged buffer allocated below.
			dbd.dbcc_size = Marshal.SizeOf(dbd);
			dbd.dbcc_devicetype = Win32.DBT_DEVTYP_DEVICEINTERFACE;

			Guid hidGuid = new Guid();
			HID.HidD_GetHidGuid(ref hidGuid);
			dbd.dbcc_classguid = hidGuid;
			IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(dbd.dbcc_size);
			Marshal.StructureToPtr(dbd, devBroadcastDeviceInterfaceBuffer, true);

			m_HidNotification = DM.RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
			if (m_HidNotification == IntPtr.Zero)
				SetStatus(CMessages.GetLastWin32ErrorToString(), Color.Black);
			// The filter buffer is freed right after the call whatever its result; dbd itself is
			// kept and reused for the second registration.
			Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);

            Guid comPortGuid = new Guid(0x86E0D1E0, 0x8089, 0x11D0, 0x9C, 0xE4, 0x08, 0x00, 0x3E, 0x30, 0x1F, 0x73);
            // Only the class GUID changes for the second registration, so size and device type
            // carry over from the first.
            dbd.dbcc_classguid = comPortGuid;
			devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(dbd.dbcc_size);
			Marshal.StructureToPtr(dbd, devBroadcastDeviceInterfaceBuffer, true);
			m_ComNotification = DM.RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
			if (m_ComNotification == IntPtr.Zero)
				SetStatus(CMessages.GetLastWin32ErrorToString(), Color.Black);
			Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
		}
		/// <summary>
		/// Looks at WM_DEVICECHANGE first, then passes every message, that one included, to the
		/// base handler so default processing still happens.
		/// </summary>
		protected override void WndProc(ref Message wndMessage)
		{
			if (wndMessage.Msg == Win32.WM_DEVICECHANGE)
			{
				OnDeviceChanged(ref wndMessage);
			}
			base.WndProc(ref wndMessage);
		}
		//裝置連接事件
		private void OnDeviceChanged(ref Message wndMessage)
		{
			DM.DEV_BROADCAST_HDR devBroadcastHeader = new DM.DEV_BROADCAST_HDR();
            // Only arrival and removal-complete events are handled; only for these two is LParam
            // read as a DEV_BROADCAST_HDR.
            if ((int)wndMessage.WParam == Win32.DBT_DEVICEREMOVECOMPLETE || (int)wndMessage.WParam == Win32.DBT_DEVICEARRIVAL)
			{
				devBroadcastHeader = (DM.DEV_BROADCAST_HDR)Marshal.PtrToStructure(wndMessage.LParam, typeof(DM.DEV_BROADCAST_HDR));
				// Events for other device types are skipped. For interface events the whole port
				// list is re-enumerated instead of using the path carried in the broadcast.
				if (Win32.DBT_DEVTYP_DEVICEINTERFACE == devBroadcastHeader.dbch_devicetype)
				{
					DM.DEV_BROADCAST_DEVICEINTERFACE_1 devBroadcastDeviceInterface = (DM.DEV_BROADCAST_DEVICEINTERFACE_1)Marshal.PtrToStructure(wndMessage.LParam, typeof(DM.DEV_BROADCAST_DEVICEINTERFACE_1));
					m_strUSBSymbolicLinks = CUSB._EnumPorts_();
					if (m_strUSBSymbolicLinks.Length == 0) OnUSBChanged(false);
					else OnUSBChanged(true);
				}
			}
		}

        /// <summary>
        /// Always records presence in f_gat_status, which the worker's wait loops depend on, but
        /// writes the labels only when no update is running, so worker messages stay visible during
        /// programming.
        /// </summary>
        private void OnUSBChanged(bool bEnable)
        {
            if (bEnable == false)
            {
                f_gat_status = false;
                if (f_updaing == false)
                {
                    SetStatus(CMessages.Get(CMessages._ENU.NO_DEVICE), Color.Gray);
                    // Runs on the UI thread here; Control.Invoke then calls the delegate
                    // synchronously.
                    this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { " ", Color.Gray });
                    this.Update();
                }
            }
            else
            {
                f_gat_status = true;
                if (f_updaing == false)
                {
                    SetStatus(CMessages.Get(CMessages._ENU.WAIT_FOR_DEVICE), Color.Gray);
                    this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { "ELVAVEL OC Panel ready                      ", Color.Gray });
                    this.Update();
                }
            }

        }

		/// <summary>
		/// Writes the bottom label in one fixed red whatever txt_color is. It touches the control
		/// directly, so callers must be on the UI thread.
		/// </summary>
		public void SetStatus(string message, Color txt_color)
		{
				m_labelMsg.ForeColor = Color.FromArgb(228, 1, 1);

				m_labelMsg.Text = message;
		}

		/// <summary>
		/// Prefixes "Error : " and shows the text through UpBlock_ErrorMsg only when Tab_select is
		/// 1; any other value drops the message. Invoke marshals the call when the exception was
		/// caught on the worker thread.
		/// </summary>
		private void HandleException(string strMsgException, int Tab_select)
		{
			string message = String.Format("Error : {0}", strMsgException);
			switch (Tab_select)
			{
				case 1: this.Invoke(new UpBlockMsgDelegate(UpBlock_ErrorMsg), new Object[] { message, Color.Red }); break;
				default: break;
			}
		}

		#region 圖示按下後效果
		/// <summary>
		/// MouseEnter and MouseLeave handlers swap each picture button between its normal and hover
		/// images; TabStop stays false so these picture boxes are skipped in tab order.
		/// </summary>
		private void pictureBox_Close_MouseLeave(object sender, EventArgs e)
		{
			pictureBox_Close.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.x_n;
			pictureBox_Close.TabStop = false;
		}

		private void pictureBox_Close_MouseEnter(object sender, EventArgs e)
		{
			pictureBox_Close.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.x_o;
			pictureBox_Close.TabStop = false;
		}

        /// <summary>
        /// Aborts a running update before closing the form, so the device can be left partway
        /// through programming.
        /// </summary>
        private void pictureBox_Close_Click(object sender, EventArgs e)
        {
            if (m_thread != null) //如果thread存在
            {
                m_thread.Abort();
                m_thread = null;
            }
            Close();
        }

        private void pictureBox_mini_MouseLeave(object sender, EventArgs e)
        {
            pictureBox_mini.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.small_n;
            pictureBox_mini.TabStop = false;
        }

        private void pictureBox_mini_MouseEnter(object sender, EventArgs e)
        {
            pictureBox_mini.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.small_o ;
            pictureBox_mini.TabStop = false;
        }

        private void pictureBox_mini_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }
        #region 驅動程式更新icon
        /// <summary>
        /// Restores the normal image, which also replaces the pressed image set by the Click
        /// handler.
        /// </summary>
        private void BTN_Update_Start_MouseLeave(object sender, EventArgs e)
        {
            BTN_Update_Start.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.button_n;
        }

        private void BTN_Update_Start_MouseEnter(object sender, EventArgs e)
        {
            BTN_Update_Start.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.button_o;
            BTN_Update_Start.TabStop = false;
        }

        /// <summary>
        /// Refuses to start without a device, blanks the update message, replaces any earlier
        /// worker with a background thread running OSD_File_check, then sets f_updaing and the wait
        /// cursor before starting it.
        /// </summary>
        private void BTN_Update_Start_Click(object sender, EventArgs e)
        {
            try
            {
                BTN_Update_Start.Image = ELVAVEL_OC_Panel_FW.Properties.Resources.button_d;
                BTN_Update_Start.TabStop = false;

                // f_gat_status is false until an interface arrival or the constructor's scan finds
                // a port.
                if (f_gat_status == false)
                {
                    string message2 = String.Format("ELVAVEL OC Panel - Could Not Find USB");
                    this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message2, Color.Red });
                    this.Update();
                    return;
                }

                string message1 = String.Format("  ");
                this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message1,Color.Gray });
                this.Update();
                //刪除thread
                if (m_thread != null) //如果thread存在
                {
                    m_thread.Abort();
                    m_thread = null;
                }

                //建立新的thread
                m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(OSD_File_check));

                // IsBackground lets the process exit while programming runs. f_updaing is set
                // before Start so device events caused by the update's own mode switches do not
                // overwrite its messages.
                if (m_thread != null)
                {
                    f_updaing = true;
                    BTN_Update_Start.UseWaitCursor = true;
                    m_thread.IsBackground = true;
                    m_thread.Start();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex.Message, 1);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It needs a base name from BTN_OpenFile_Click, checks that all
        /// three segment files exist, waits two seconds and then calls Update_EP_MCU on the same
        /// thread.
        /// </summary>
        public void OSD_File_check()
        {

            try
            {
                // m_strFilename is set only by BTN_OpenFile_Click; an empty name is thrown and
                // ends up in the catch below.
                if (m_strFilename.Length == 0)
                {
                    throw new System.Exception(CMessages.Get(CMessages._ENU.ERROR_INVALID_PATH));
                }

                string strFileName = m_strFilename;
                string strFileName_seg;
                string message;
                byte idx;


                message = String.Format("ELVAVEL OC Panel - Do Not Remove USB");
                this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });

                for (idx = 0; idx < 3; idx++)
                {
                    // Segment names append ".H" and a two-digit index: base img gives img.H00,
                    // img.H01 and img.H02.
                    strFileName_seg = strFileName + ".H" + string.Format("{0:D02}", idx);
                    if (false == System.IO.File.Exists(strFileName_seg))
                    {
                        message = String.Format("Error : {0} is not exist", strFileName_seg);
                        this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
                        // A missing segment stops the update before any device access.
                        return;
                    }
                }
                Thread.Sleep(2000);
                
                Update_EP_MCU();
            }
            catch (Exception ex)
            {
                HandleException(ex.Message, 1);
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// Writes the three hex segments into banks 0 to 2. Bank 0 first brings the device into the
        /// mode it reports as 0xBB. Each bank is selected with an 0xAB frame and written page by
        /// page with read-back checks. After all banks pass, the device is sent to mode 0xEC and
        /// queried again. Any failure sets b_Pass false and breaks out, which skips the final
        /// switch.
        /// </summary>
        public void Update_EP_MCU()
		{
			///////////////try flow///////////////
			try
			{
				// Pages 0x38 to 0x3F, addresses 0x7000 to 0x7FFF, are never written; the page loop
				// skips them in every bank.
				UInt16 u16_Cmd_End_Page = 0x3F;
				UInt16 u16_Cmd_Start_Page = 0x38;

				byte idx;
				UInt16 u16_addr = 0;


				string strFileName_seg = null;
				string strFileName = m_strFilename;
				string message;
				// 64 KB buffer covering a segment's whole 16-bit address space. tmpBuf is one byte
				// longer than buf because the read-back data starts at index 1.
				byte[] u8_data_buf = new byte[0x10000];
				UInt16[] u16_bank_start = new ushort[3];
				UInt16[] u16_bank_end = new ushort[3];
				byte u8_len = 0;
				byte[] u8_cmd = new byte[MAX_CMD_FRAME];
				byte[] tmpBuf = new byte[513];
				byte[] buf = new byte[512];
				bool b_bRes, b_rRes, b_cmdRes;
				bool b_resetPGM = false;
				byte u8_start_page, u8_end_page, u8_page;

				bool b_Pass = true;

				int len = 0;
				int Progress = 0;
				int timeout;
				// Initial bar range of 300, used during the mode handshake; each bank later sets
				// its own range.
				this.Invoke(new UpBlockProgressDelegate(UpBlockProgressMax), new Object[] { 300 });

                for (idx = 0; idx <= 2; idx++) //三個檔一個一個跑
				{
					strFileName_seg = strFileName + ".H" + string.Format("{0:D02}", idx);
                    
                    if (true == System.IO.File.Exists(strFileName_seg))
					{
						// Addresses the hex file does not cover stay 0xFF, so partly covered pages
						// are sent padded with 0xFF.
						memset(u8_data_buf, 0xFF, u8_data_buf.Length);
						IFilePaser file = new HexFile();
                        // The ref arguments return the range the rest of the loop treats as this
                        // segment's first and last address.
                        file.read(strFileName_seg, u8_data_buf, ref u16_bank_start[idx], ref u16_bank_end[idx]);



						if (idx != 0)
						{
							// Banks 1 and 2 start at 0x8000 or higher: a reported start of 0x0000
							// becomes 0x8000, so only the upper half of their address space is
							// written.
							u16_bank_start[idx] = u16_bank_start[idx] < 0x8000 ? (ushort)0x8000 : u16_bank_start[idx];
						}

						if (idx == 0)
						{
							// Bank 0 must start above address 0 and have start ≤ end; otherwise
							// the update fails before anything is sent.
							if (u16_bank_start[0] == 0 || u16_bank_start[idx] > u16_bank_end[idx])
							{
								message = String.Format("File({0}) is not correct [0x{1:X4} - 0x{2:X4}]", strFileName_seg, u16_bank_start[idx], u16_bank_end[idx]);
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
								b_Pass = false;
								break;
							}

							Progress = 5;
							this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { Progress });
							// Handshake loop. A query frame of 0xBB and zeros returns the mode in
							// byte 1: 0xBB ends the loop; 0xEC sends a switch, waits, and queries
							// again; any other value fails.
							do
							{

								m_usb = new CUSB();
								// Entry 0 of the current path list is opened; an empty list throws
								// IndexOutOfRangeException, which reaches the catch below.
								m_usb.Open(m_strUSBSymbolicLinks[0]);
								u8_cmd[0] = 0xBB;
								u8_cmd[1] = 0x00;
								u8_cmd[2] = 0x00;
								u8_cmd[3] = 0x00;
								u8_cmd[4] = 0x00;
								u8_cmd[5] = 0x00;
								m_usb.CmdRead(ref u8_cmd);
								if (u8_cmd[1] == 0xBB)
								{
									b_resetPGM = true;
									message = String.Format("ELVAVEL OC Panel - (((( ICP_Mode ))))");
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
								}

								//Update firmware前先檢查firmwaremode,mode正確才繼續
								else if (u8_cmd[1] == 0xEC)
								{
									message = String.Format("ELVAVEL OC Panel - Jumping To ICP_Mode");
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
									u8_cmd[0] = 0xBB;
									u8_cmd[1] = 0xBB;
									u8_cmd[2] = 0x00;
									u8_cmd[3] = 0x00;
									u8_cmd[4] = 0x00;
									u8_cmd[5] = 0x00;

									// CmdWriteEx sends 0xBB 0xBB to request the switch. Afterwards
									// the handle is closed and f_gat_status cleared, so the wait
									// below ends only on the device's next arrival event.
									b_cmdRes = m_usb.CmdWriteEx(u8_cmd);

									if (b_cmdRes == false)
									{
										message = String.Format("ELVAVEL OC Panel - Jumped to ICP Failed");
										this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });

										b_Pass = false;
										break;
									}
									m_usb.Close();
									f_gat_status = false;

									message = String.Format("ELVAVEL OC Panel - Wait For USB Enumeration ");
									Thread.Sleep(1000);
									// Polls once a second, up to m_nEnumTimeout times. Starting
									// from 5, Progress grows by 2×timeout per poll: 5, 7, 11, 17,
									// 25, 35, 47, 61, 77, 95, then held at 99 against a maximum of
									// 300.
									for (timeout = 0; timeout < m_nEnumTimeout; timeout++)
									{
										message += ".";
										this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
										Progress += timeout * 2;
										if (Progress > 99) Progress = 99;
										this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { Progress });

										if (f_gat_status)
										{
											message = String.Format("ELVAVEL OC Panel - Ready For Programming");
											this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
											Thread.Sleep(1500);
											break;
										}
										Thread.Sleep(1000);

									}
									// Running out of polls without an arrival is a failure. On
									// success b_resetPGM is still false, so the do-while queries
									// the mode again on the new connection.
									if (f_gat_status == false && timeout >= m_nEnumTimeout)
									{
										message = String.Format("ELVAVEL OC Panel - ICP_Mode Init Failed");
										this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });

										b_Pass = false;
										break;
									}
								}
								else
								{
									message = String.Format("ELVAVEL OC Panel - Image Has Damaged");
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
									b_Pass = false;
									break;
								}
							} while (b_resetPGM == false);
							if (b_Pass == false) break;
						}
						else
						{
							// If a bank 1 or 2 start passes its end after clamping, the bank loop
							// ends without marking failure: later banks are skipped and the EC
							// switch still runs.
							if (u16_bank_start[idx] > u16_bank_end[idx])
							{
								break;
							}
						}

						// Page numbers are 512-byte units, with the end rounded up. Start 0x8000
						// gives page 64; end 0x9FFF gives 79 with remainder 511, so 80. The loop
						// then writes pages 64 through 80 inclusive.
						u8_start_page = (byte)(u16_bank_start[idx] / 512);
						u8_end_page = (byte)(u16_bank_end[idx] / 512);
						if (u16_bank_end[idx] % 512 != 0) u8_end_page++;

						// A fresh connection is opened for every bank, always on the first listed
						// path.
						m_usb = new CUSB();
						m_usb.Open(m_strUSBSymbolicLinks[0]);
						
						// 0xAB with the segment index selects the bank before any of its pages are
						// sent.
						u8_cmd[0] = 0xAB;
						u8_cmd[1] = idx;
						u8_cmd[2] = 0;
						u8_cmd[3] = 0;
						u8_cmd[4] = 0;
						u8_cmd[5] = 0;
						b_cmdRes = m_usb.CmdWrite(u8_cmd, ref u8_len);
						if (b_cmdRes == false)
						{
							message = String.Format("ELVAVEL OC Panel - Set Bank Failed");
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;
							break;
						}
						// The bar maximum becomes end page + 30 and each page reports its own
						// number, so the bar shows address position, not pages done.
						this.Invoke(new UpBlockProgressDelegate(UpBlockProgressMax), new Object[] { u8_end_page + 30 });
						for (u8_page = u8_start_page; u8_page <= u8_end_page; u8_page++)
						{
							if (u8_page < u16_Cmd_Start_Page || u8_page > u16_Cmd_End_Page) //跳過CMD 那一頁
							{
								// Page 0x41 gives address 0x8200, sent in the 0xAA frame as high
								// byte 0x82 and low byte 0x00.
								u16_addr = (ushort)(u8_page * 0x200);
								Array.Copy(u8_data_buf, u16_addr, buf, 0, 0x200);
								this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { u8_page });

								u8_cmd[0] = 0xAA;
								u8_cmd[1] = (byte)((u16_addr >> 8) & 0xFF);   
								u8_cmd[2] = (byte)(u16_addr >> 0 & 0xFF);   
								u8_cmd[3] = 0;
								u8_cmd[4] = 0;
								u8_cmd[5] = 0;

								b_cmdRes = m_usb.CmdWrite(u8_cmd, ref u8_len);
								if (b_cmdRes == false)
								{
									message = String.Format("ELVAVEL OC Panel - Set Addr Failed ({0:D})", idx + 1);
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
									b_Pass = false;
									break;
								}
								message = String.Format("ELVAVEL OC Panel - Programming Bk:{0:D} Adr:{1:D03}", idx + 1, u16_addr / 0x200);
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
								// WriteBlock sends the 512-byte page just copied from u8_data_buf;
								// ReadBlock then reads the page back into tmpBuf for comparison.
								b_bRes = m_usb.WriteBlock(buf, ref u8_cmd, ref u8_len);
								if (b_bRes == false)
								{
									message = String.Format("ELVAVEL OC Panel - wx Failed - Bk:{0:D} Adr:{1:X4}", idx + 1, idx, u16_addr);
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
									b_Pass = false;
									break;
								}

								b_rRes = m_usb.ReadBlock(ref tmpBuf, ref u8_cmd, ref u8_len);
								if (b_rRes == false)
								{
									message = String.Format("ELVAVEL OC Panel - [{0:D}] RBlock FAIL - B{1:D} Addr 0x{2:X4}", idx + 1, idx, u16_addr);
									this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
									b_Pass = false;
									break;
								}

								// Compares each written byte with the read-back byte one position
								// later in tmpBuf. The first mismatch reports its absolute address
								// and the written and read values.
								for (len = 0; len < 512; len++)
								{
									if (buf[len] != tmpBuf[len + 1])
									{
										message = String.Format("ELVAVEL OC Panel - [{0:D}] VF FAIL - B{1:D} Addr0x{2:X4},W=0x{3:X2} R=0x{4:X2}",
											idx + 1, idx, u16_addr + len, buf[len], tmpBuf[len + 1]);
										this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
										b_Pass = false;
										break;
									}
								}
								// The inner break only leaves the byte loop; this check and the
								// one after the page loop carry the failure out to the bank loop.
								if (b_Pass == false) break;
							}
						}
						if (b_Pass == false) break;
					}
					else
					{
						// A segment missing at this point is only reported; the loop moves on to
						// the next index.
						message = String.Format("ELVAVEL OC Panel - {0} is not exist", strFileName_seg);
						this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
					}

				}
				// Closes the last connection opened, whether or not programming passed.
				m_usb.Close();
				if (b_Pass == true)
				{
					message = String.Format("ELVAVEL OC Panel - Programming Done");
					Thread.Sleep(500);
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });

					this.Invoke(new UpBlockProgressDelegate(UpBlockProgressMax), new Object[] { 300 });
					Progress = 60;
					this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { Progress });

					// EC switch: reopen, send 0xBB 0xEC, wait for re-enumeration the same way as
					// before, then query again and require byte 1 to be 0xEC.
					m_usb = new CUSB();
					m_usb.Open(m_strUSBSymbolicLinks[0]);

					message = String.Format("ELVAVEL OC Panel - Jumping To EC_Mode");
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });

					Thread.Sleep(500);
					u8_cmd[0] = 0xBB;
					u8_cmd[1] = 0xEC;
					u8_cmd[2] = 0x00;
					u8_cmd[3] = 0x00;
					u8_cmd[4] = 0x00;
					u8_cmd[5] = 0x00;

					b_cmdRes = m_usb.CmdWriteEx(u8_cmd);

					if (b_cmdRes == false)
					{
						message = String.Format("ELVAVEL OC Panel - Jumped To EC_Mode Failed");
						this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
					}
					else
					{
						m_usb.Close();
						f_gat_status = false;
						message = String.Format("ELVAVEL OC Panel - Wait For USB Enumeration ");
						Thread.Sleep(1000);
						for (timeout = 0; timeout < m_nEnumTimeout; timeout++)
						{
							message += ".";
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
							Progress += timeout * 2;
							if (Progress > 99) Progress = 99;
							this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { Progress });

							if (f_gat_status)
							{
								break;
							}
							Thread.Sleep(1000);

						}
						if (f_gat_status == false && timeout >= m_nEnumTimeout)
						{
							message = String.Format("ELVAVEL OC Panel - EC_Mode Init Failed");
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
						}
						else
						{
							m_usb = new CUSB();
							m_usb.Open(m_strUSBSymbolicLinks[0]);
							u8_cmd[0] = 0xBB;
							u8_cmd[1] = 0x00;
							u8_cmd[2] = 0x00;
							u8_cmd[3] = 0x00;
							u8_cmd[4] = 0x00;
							u8_cmd[5] = 0x00;
							m_usb.CmdRead(ref u8_cmd);
							if (u8_cmd[1] == 0xEC)
							{
								this.Invoke(new UpBlockProgressDelegate(UpBlockProgressMax), new Object[] { 300 });
								message = String.Format("ELVAVEL OC Panel - EC_Mode Pass !");
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
							}
							else
							{
								message = String.Format("ELVAVEL OC Panel - Not In EC_Mode");
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							}
							m_usb.Close();
						}
					}
				}

				// Ends the start button's busy cursor once the flow returns without an exception.
				BTN_Update_Start.UseWaitCursor = false;
				///////////////catch flow///////////////
			}
			catch (Exception ex)
			{
				// On an exception the update flag is cleared so OnUSBChanged writes device status
				// to the labels again.
				f_updaing = false;
				HandleException(ex.Message, 1);
			}
		}
        
        #region 改版 Update flash

        /// <summary>
        /// Writes the base name's .H03 file in 512-byte pages, only when the mode query returns
        /// 0xEC. After two erase commands, each page goes through set index (0x01), WriteBlock, the
        /// steps labelled WPage (0x02) and RPage (0x03), ReadBlock and a byte compare; 0x0B ends
        /// the run. A command succeeds only when CmdWrite returns true and result is 0xCE; any
        /// failure reports and returns.
        /// </summary>
        public void Update_SPI_Flash()
		{
			try
			{
				int index = 0;
				int seg = 0;
				int PageNum;
				bool b_bRes, b_rRes, b_cmdRes;
				bool b_Pass = true;

				string message;
				string strFileName_ic_download = m_strFilename + ".H03";
				long filelength=0;
				int Progress=0;
				byte result = 0;

				byte[] cmd = new byte[MAX_CMD_FRAME];
				byte[] buf = new byte[512];
				byte[] tmpBuf = new byte[512 + 1];
				m_usb = new CUSB();
				m_usb.Open(m_strUSBSymbolicLinks[0]);
				cmd[0] = 0xBB;
				cmd[1] = 0x00;
				cmd[2] = 0x00;
				cmd[3] = 0x00;
				cmd[4] = 0x00;
				cmd[5] = 0x00;
				// Without mode byte 0xEC nothing is erased or written.
				m_usb.CmdRead(ref cmd);
				//Update firmware前先檢查firmwaremode,mode正確才繼續
				if (cmd[1] != 0xEC)
				{
					message = String.Format("ELVAVEL OC Panel damaged, please update ELVAVEL OC Panel again");
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
					return;
				}

				if (false == System.IO.File.Exists(strFileName_ic_download))
				{
					message = String.Format("Error : {0} is not exist", strFileName_ic_download);
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
					return;
				}

				FileStream file = System.IO.File.OpenRead(strFileName_ic_download);
				filelength = file.Length;

				if (filelength != 0)
				{
					// The buffer is 512 bytes longer than the file, so the last, partial page can
					// still copy a full 512 bytes, with zeros after the data. A 1300-byte file
					// makes 3 pages; the last copy reads up to index 1535 of 1812.
					byte[] SPIdata= new byte[filelength+512];
					  for(long i = 0; i < filelength; i++)
						{
							SPIdata[i] = (byte)file.ReadByte();
						}
					file.Close();

					message = String.Format("ELVAVEL OC Panel update - [5] 000");
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });

					//Erase all APROM
					cmd[0] = 0x0A;
					cmd[1] = 0x01;
					cmd[2] = 0x00;
					cmd[3] = 0x00;
					cmd[4] = 0x00;
					cmd[5] = 0x00;

					// Both erase steps must return 0xCE; a one-second pause separates the first
					// from the second.
					b_cmdRes = m_usb.CmdWrite(cmd, ref result);
					if (b_cmdRes == false || result != 0xCE)
					{
						message = String.Format("ELVAVEL OC Panel update - [5] 000 fail - 0x{0:X2} ", result);
						this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
						return;
					}
					Thread.Sleep(1000);
					message = String.Format("ELVAVEL OC Panel update - [5] 001");
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });

					//Erase all
					cmd[0] = 0x0E;
					cmd[1] = 0x01;
					cmd[2] = 0x00;
					cmd[3] = 0x00;
					cmd[4] = 0x00;
					cmd[5] = 0x00;

					b_cmdRes = m_usb.CmdWrite(cmd, ref result);
					if (b_cmdRes == false || result != 0xCE)
					{
						// Result codes from the second erase step get separate messages, whose
						// wording comes from these strings.
						if (result == 0xCA)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] 001 (0x{0:X2}) - ADV Fail", result);
						}
						else if (result == 0xCC)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] 001 (0x{0:X2}) - Erase Fail (time out)", result);
						}
						else if (result == 0xCF)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] 001 (0x{0:X2}) - Erase Fail", result);
						}
						else if (result == 0xCB)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] 001 (0x{0:X2}) - Flash Busy", result);
						}
						else
						{
							message = String.Format("ELVAVEL OC Panel update - [5] 001 (0x{0:X2}) - Fail", result);
						}
						this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
						return;
					}

					// Page count rounded up: 1300 bytes gives 2 full pages plus 276 bytes, so 3.
					PageNum = (int)(filelength / 512);
					if (filelength % 512 != 0) PageNum++;

					// The maximum is PageNum + 60 and each page shows seg + 50, so values stay
					// within range; the final update sets the bar to its maximum.
					Progress = PageNum + 60;
					this.Invoke(new UpBlockProgressDelegate(UpBlockProgressMax), new Object[] { Progress }); 

					// Start to program page
					for (seg = 0; seg < PageNum; seg++)
					{
						// Set Index
						for (index = 0; index < 512; index++)
						{
							buf[index] = SPIdata[seg * 512 + index];
						}

						cmd[0] = 0x01;
						// Page number split into two bytes, high first: seg 300 (0x012C) sends
						// 0x01 then 0x2C.
						cmd[1] = (byte)(seg >> 8);
						cmd[2] = (byte)seg;
						cmd[3] = 0x00;
						cmd[4] = 0x00;
						cmd[5] = 0x00;

						b_cmdRes = m_usb.CmdWrite(cmd, ref result);
						if (b_cmdRes == false || result != 0xCE)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] SetIndex FAIL - 0x{0:X2} ", result);
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;

							return;
						}

						this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { seg+50 });
						message = String.Format("ELVAVEL OC Panel update - [5] {0:D03}", seg + 1);
						this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });

						b_bRes = m_usb.WriteBlock(buf, ref cmd, ref result); 
						
						if (b_bRes == false)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] WBlock[{0:D4}] FAIL", seg);
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;

							return;
						}

						cmd[0] = 0x02;
						cmd[1] = 0x01;
						cmd[2] = 0x00;
						cmd[3] = 0x00;
						cmd[4] = 0x00;
						cmd[5] = 0x00;

						b_cmdRes = m_usb.CmdWrite(cmd, ref result);
						if (b_cmdRes == false || result != 0xCE)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] WPage[{0:D4}] FAIL", seg);
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;

							return;
						}

						cmd[0] = 0x03;
						cmd[1] = 0x01;
						cmd[2] = 0x00;
						cmd[3] = 0x00;
						cmd[4] = 0x00;
						cmd[5] = 0x00;

						b_cmdRes = m_usb.CmdWrite(cmd, ref result);
						if (b_cmdRes == false || result != 0xCE)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] RPage[{0:D4}] FAIL", seg);
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;

							return;
						}

						// check verification 
						b_rRes = m_usb.ReadBlock(ref tmpBuf, ref cmd, ref result);
						if (b_rRes == false)
						{
							message = String.Format("ELVAVEL OC Panel update - [5] RBlock[{0:D4}] FAIL", seg);
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
							b_Pass = false;

							return;
						}
						for (index = 0; index < 512; index++)
						{
							// Read-back data again starts at index 1 of tmpBuf; the first mismatch
							// ends the update.
							if (buf[index] != tmpBuf[index + 1])
							{
								message = String.Format("ELVAVEL OC Panel update - [5] VF FAIL - [{0:D}][{1:D}] W=0x{2:X2} R=0x{3:X2}",
									seg, index, buf[index], tmpBuf[index + 1]);
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
								b_Pass = false;

								return;
							}
						}
					}

					// Every failure inside the loop returns, so seg equals PageNum whenever this
					// line is reached.
					if (seg == PageNum)
					{
						if (b_Pass == true)
						{

							cmd[0] = 0x0B;
							cmd[1] = 0x01;
							cmd[2] = 0x00;
							cmd[3] = 0x00;
							cmd[4] = 0x00;
							cmd[5] = 0x00;

							b_cmdRes = m_usb.CmdWrite(cmd, ref result);
							if (b_cmdRes == false || result != 0xCE)
							{
								message = String.Format("ELVAVEL OC Panel update - [5] Reset ELVAVEL OC Panel FAIL");
								this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });

								return;
							}
							Thread.Sleep(1000);
							this.Invoke(new UpBlockProgressDelegate(UpBlockProgress), new Object[] { Progress });
							message = String.Format("ELVAVEL OC Panel update finish, please remove USB");
							this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Gray });
							// A completed run clears the update flag so device status messages
							// reach the labels again.
							f_updaing = false;
						}
					}
					m_usb.Close();
				}
				else
				{
					message = String.Format("Error : File is Not Exist");
					this.Invoke(new UpBlockMsgDelegate(UpBlockMsg), new Object[] { message, Color.Red });
				}

				BTN_Update_Start.UseWaitCursor = false;
			}
			catch (Exception ex)
			{
				f_updaing = false;
				HandleException(ex.Message, 1);
			}
		}

		#endregion
		
		//可用滑鼠移動視窗
		private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isMouseDown)
            {

                Point mousePos = Control.MousePosition;
                // Left press at (30, 10) inside the form stores (-30, -10); with the cursor at
                // screen (500, 300) the form moves to (470, 290), keeping the grab point under the
                // cursor. With no border, form and client origins coincide.
                mousePos.Offset(this.mouseOffset.X, this.mouseOffset.Y);
                this.Location = mousePos;
            }
        }
        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = false;
            }
        }
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Negated so that Form1_MouseMove can add it to the cursor position to get the
                // form's top-left corner.
                int mouseX = -e.X;
                int mouseY = -e.Y;
                mouseOffset = new Point(mouseX, mouseY); //current position of the mouse offeset

                isMouseDown = true;
            }
        }
        //視窗左上角FW版號
        public void Load_Hex_Ver()
        {
            // Reads the .H00 file named by BRIVERIA_OSD_File_Name, relative to the working
            // directory. The byte at 0x2000 becomes the last number in the group box title, and up
            // to 15 bytes from 0x2050 (0x2000 + 80) are copied until a zero byte. If the file is
            // missing, the title is left as it was.
            int m_Fw_Ver = 0; //存最後一碼
            byte[] data = new byte[m_nEnumTimeout]; //存string的陣列
            int data_len = 0;
            byte[] u8_data_buf = new byte[0x10000];
            UInt16[] u16_bank_start = new ushort[1];
            UInt16[] u16_bank_end = new ushort[1];
            string strFileName = BRIVERIA_OSD_File_Name + ".H00";

            if (true == System.IO.File.Exists(strFileName))
            {
                IFilePaser file = new HexFile();
                file.read(strFileName, u8_data_buf, ref u16_bank_start[0], ref u16_bank_end[0]);

                m_Fw_Ver = u8_data_buf[0x2000];
                for (data_len = 0; data_len < m_nEnumTimeout; data_len++)
                {
                    if (u8_data_buf[0x2000 + 80 + data_len] == 0) break;
                    data[data_len] = u8_data_buf[0x2000 + 80 + data_len];
                }
                // Decodes the copied bytes with the system's default encoding; data_len stops at
                // the first zero byte or at 15.
                string _str = System.Text.Encoding.Default.GetString(data, 0, data_len);

                // A byte of 7 at 0x2000 gives a title ending in V1.0.0.7.
                this.groupBox1.Text =  string.Format("ELVAVEL OC Panel Firmware update: V1.0.0.{0:D}", m_Fw_Ver);
                this.Update();
            }
        }

        //下方第二個錯誤訊息
        public void UpBlock_ErrorMsg(string message, Color txt_color)
        {
            // txt_color is not applied. Refresh repaints the label at once instead of waiting for
            // the next paint message.
            m_labelMsg.Text = message;
            m_labelMsg.Refresh();
            this.Update();
        }
        public void UpBlock_ErrorMsg_visable(bool b_Visible)
        {
            m_labelMsg.Visible = b_Visible;
            this.Update();
        }

        //warning msg
        public void UpBlockMsg(string message, Color txt_color)
        {
            // Main message line. Red and green messages end the start button's wait cursor; gray
            // ones leave it on.
            label_Update_msg.Text = message;
            label_Update_msg.Refresh();
            if (txt_color == Color.Red) BTN_Update_Start.UseWaitCursor = false;
            if (txt_color == Color.Green) BTN_Update_Start.UseWaitCursor = false;
            this.Update();

        }

        public void UpBlockProgress(int present)
        {
            // ProgressBar rejects a Value outside 0..Maximum, so callers set the range first with
            // UpBlockProgressMax.
            progressBar1.Value = present;
            progressBar1.Refresh();
            this.Update();
        }
        public void UpBlockProgressMax(int present)
        {
            // Value is reset to 0 before the new Maximum, so each phase starts from an empty bar.
            progressBar1.Value = 0;
            progressBar1.Maximum = present;
            progressBar1.Refresh();
            this.Update();
        }




        //FW開舊檔，底下改訊息
        #region 選擇firmware file
        public static void memset(byte[] buf, byte val, int size)
        {
            // Fills the first size bytes; a size larger than buf.Length throws
            // IndexOutOfRangeException.
            int idx;
            for(idx = 0; idx < size; idx++)
            {
                buf[idx] = val;
            }
        }

        private void BTN_OpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog file = new System.Windows.Forms.OpenFileDialog();

                file.Title = "Select File";

                file.Filter = "Hex File(*.h00)|*.h00";
                file.FileName = "*.h00";
                file.DefaultExt = "*.h00";
			
                // The working directory is saved before the dialog and restored afterwards,
                // because relative names such as the one in Load_Hex_Ver resolve against it.
                string current_dir = System.IO.Directory.GetCurrentDirectory();
                if (file.ShowDialog() == DialogResult.OK)
                {
                    System.IO.Directory.SetCurrentDirectory(current_dir);

                    // The last four characters, the ".h00" extension, are cut so suffixes .H00 to
                    // .H03 can be added later: img.h00 in folder fw becomes fw\img.
                    System.IO.FileInfo f = new System.IO.FileInfo(file.FileName);

                    //取得完整檔名
                    m_strFilename = Path.Combine(f.DirectoryName, f.Name.Substring(0, f.Name.Length - 4));
                    // Shows the chosen base name in the message line; exceptions from the dialog
                    // or the path handling are caught and ignored below.
                    label_Update_msg.Text = m_strFilename;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region Windows Form
		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are disposed only on explicit disposal, not when called from a
			// finalizer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows 設計工具產生的程式碼
		/// <summary>
        /// 設計工具支援所需的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容。
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_labelMsg = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.label_Update_msg = new System.Windows.Forms.Label();
            this.pictureBox_Close = new System.Windows.Forms.PictureBox();
            this.pictureBox_mini = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.BTN_OpenFile = new System.Windows.Forms.PictureBox();
            this.BTN_Update_Start = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Close)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_mini)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BTN_OpenFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BTN_Update_Start)).BeginInit();
            this.SuspendLayout();
            // 
            // m_labelMsg
            // 
            resources.ApplyResources(this.m_labelMsg, "m_labelMsg");
            this.m_labelMsg.BackColor = System.Drawing.Color.Transparent;
            this.m_labelMsg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(1)))), ((int)(((byte)(1)))));
            this.m_labelMsg.Name = "m_labelMsg";
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Maximum = 10000;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // openFileDialog1
            // 
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // label_Update_msg
            // 
            resources.ApplyResources(this.label_Update_msg, "label_Update_msg");
            this.label_Update_msg.BackColor = System.Drawing.Color.Transparent;
            this.label_Update_msg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(210)))), ((int)(((byte)(210)))));
            this.label_Update_msg.Name = "label_Update_msg";
            // 
            // pictureBox_Close
            // 
            this.pictureBox_Close.Image = global::ELVAVEL_OC_Panel_FW.Properties.Resources.x_n;
            resources.ApplyResources(this.pictureBox_Close, "pictureBox_Close");
            this.pictureBox_Close.Name = "pictureBox_Close";
            this.pictureBox_Close.TabStop = false;
            this.pictureBox_Close.Click += new System.EventHandler(this.pictureBox_Close_Click);
            this.pictureBox_Close.MouseEnter += new System.EventHandler(this.pictureBox_Close_MouseEnter);
            this.pictureBox_Close.MouseLeave += new System.EventHandler(this.pictureBox_Close_MouseLeave);
            // 
            // pictureBox_mini
            // 
            this.pictureBox_mini.Image = global::ELVAVEL_OC_Panel_FW.Properties.Resources.small_n;
            resources.ApplyResources(this.pictureBox_mini, "pictureBox_mini");
            this.pictureBox_mini.Name = "pictureBox_mini";
            this.pictureBox_mini.TabStop = false;
            this.pictureBox_mini.Click += new System.EventHandler(this.pictureBox_mini_Click);
            this.pictureBox_mini.MouseEnter += new System.EventHandler(this.pictureBox_mini_MouseEnter);
            this.pictureBox_mini.MouseLeave += new System.EventHandler(this.pictureBox_mini_MouseLeave);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.BTN_OpenFile);
            this.groupBox1.Controls.Add(this.BTN_Update_Start);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.label_Update_msg);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.ForeColor = System.Drawing.Color.Silver;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // BTN_OpenFile
            // 
            this.BTN_OpenFile.Image = global::ELVAVEL_OC_Panel_FW.Properties.Resources.OpenFile_Btn;
            resources.ApplyResources(this.BTN_OpenFile, "BTN_OpenFile");
            this.BTN_OpenFile.Name = "BTN_OpenFile";
            this.BTN_OpenFile.TabStop = false;
            this.BTN_OpenFile.Click += new System.EventHandler(this.BTN_OpenFile_Click);
            // 
            // BTN_Update_Start
            // 
            this.BTN_Update_Start.Image = global::ELVAVEL_OC_Panel_FW.Properties.Resources.button_n;
            resources.ApplyResources(this.BTN_Update_Start, "BTN_Update_Start");
            this.BTN_Update_Start.Name = "BTN_Update_Start";
            this.BTN_Update_Start.TabStop = false;
            this.BTN_Update_Start.Click += new System.EventHandler(this.BTN_Update_Start_Click);
            this.BTN_Update_Start.MouseEnter += new System.EventHandler(this.BTN_Update_Start_MouseEnter);
            this.BTN_Update_Start.MouseLeave += new System.EventHandler(this.BTN_Update_Start_MouseLeave);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pictureBox_mini);
            this.Controls.Add(this.pictureBox_Close);
            this.Controls.Add(this.m_labelMsg);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Close)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_mini)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BTN_OpenFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BTN_Update_Start)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
		#endregion
	}
}
