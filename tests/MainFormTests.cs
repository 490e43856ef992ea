using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EP_USB_TEST;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELVAVEL_OC_Panel_FW.Tests
{
	//The form as the user runs it, with the panel stand-in: the file named by PANEL_IMAGE is the panel's memory.
	public class MainFormTests : IDisposable
	{
		static readonly string Panel = Environment.GetEnvironmentVariable("PANEL_IMAGE");
		//a folder name with braces, as a GUID in its usual form
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("B"));
		readonly Random random = new Random(1);
		MainForm form;

		public MainFormTests()
		{
			Directory.CreateDirectory(dir);
			Unplug();
		}

		public void Dispose()
		{
			form?.Dispose();
			Unplug();
			Directory.Delete(dir, true);
		}

		static void Plug() { File.WriteAllBytes(Panel, new byte[0]); }

		//the stand-in looks for the file a few times a second
		static void Unplug() { File.Delete(Panel); Thread.Sleep(300); }

		void Open()
		{
			form = new MainForm();
			form.Show();
		}

		string Text(string name) => form.Controls.Find(name, true)[0].Text;

		//pumps the form's messages until done, or until the time is up
		static void PumpUntil(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		void WaitFor(string name, string text, int seconds = 5)
		{
			PumpUntil(() => Text(name).Contains(text), seconds);
			Assert.Contains(text, Text(name));
		}

		static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		void Call(string method, params object[] args) =>
			typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(form, args);

		void Click(string handler) => Call(handler, null, EventArgs.Empty);

		void UseFirmware(string name) =>
			typeof(MainForm).GetField("m_strFilename", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, Path.Combine(dir, name));

		byte[] Bytes(int count)
		{
			byte[] data = new byte[count];
			random.NextBytes(data);
			return data;
		}

		byte[] Memory(long offset, int count)
		{
			byte[] mem = File.ReadAllBytes(Panel);
			return Enumerable.Range(0, count).Select(i => offset + i < mem.Length ? mem[offset + i] : (byte)0xFF).ToArray();
		}

		[Theory]
		[InlineData(false, "m_labelMsg", "No device")]
		[InlineData(true, "label_Update_msg", "ELVAVEL OC Panel ready")]
		public void Start_ShowsWhetherThePanelIsPlugged(bool plugged, string label, string text)
		{
			if (plugged) Plug();
			Open();
			Assert.Contains(text, Text(label));
		}

		[Fact]
		public void PlugAndUnplug_WhileRunning_StatusFollows()
		{
			Open();
			Plug();
			WaitFor("label_Update_msg", "ELVAVEL OC Panel ready", 2);
			File.Delete(Panel);
			WaitFor("m_labelMsg", CMessages.Get(CMessages._ENU.NO_DEVICE), 2);
		}

		[Fact]
		public void OpenFile_ShowsThePathLessItsExtension()
		{
			string picked = Path.Combine(dir, "NAME.H00");
			File.WriteAllText(picked, "");
			Open();
			//answer the file dialog as a user would: type the name, press Open
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
			timer.Tick += (s, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
				if (dialog == null) return;
				timer.Stop();
				All(dialog).OfType<ComboBox>().First(c => c.Text == "*.h00").Text = picked;
				All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
			};
			timer.Start();
			Click("BTN_OpenFile_Click");
			Assert.Equal(Path.Combine(dir, "NAME"), Text("label_Update_msg"));
		}

		[Fact]
		public void Update_ProgramsTheThreeBanksAndEndsInEcMode()
		{
			byte[] low = Bytes(600), skipped = Bytes(32), bank1 = Bytes(100), bank2 = Bytes(1000);
			HexFileTests.Write(Path.Combine(dir, "NAME.H00"), HexFileTests.Records(0x0100, low).Concat(HexFileTests.Records(0x7100, skipped)).ToArray());
			HexFileTests.Write(Path.Combine(dir, "NAME.H01"), HexFileTests.Records(0x8000, bank1));
			HexFileTests.Write(Path.Combine(dir, "NAME.H02"), HexFileTests.Records(0xC010, bank2));
			Plug();
			Open();
			UseFirmware("NAME");

			Click("BTN_Update_Start_Click");
			WaitFor("label_Update_msg", "ELVAVEL OC Panel - EC_Mode Pass !", 60);

			Assert.Equal(low, Memory(0x0100, low.Length));
			Assert.Equal(Enumerable.Repeat((byte)0xFF, skipped.Length), Memory(0x7100, skipped.Length));
			Assert.Equal(bank1, Memory(0x18000, bank1.Length));
			Assert.Equal(bank2, Memory(0x2C010, bank2.Length));
		}

		[Theory]
		[InlineData(false, null, null, "label_Update_msg", "ELVAVEL OC Panel - Could Not Find USB")]
		[InlineData(true, "NAME.H01", null, "label_Update_msg", "NAME.H01 is not exist")]
		[InlineData(true, null, "NAME.H00", "m_labelMsg", "checksum error")]
		public void Update_ReportsWhatIsWrong(bool plugged, string missing, string corrupt, string label, string text)
		{
			foreach (string name in new[] { "NAME.H00", "NAME.H01", "NAME.H02" })
				HexFileTests.Write(Path.Combine(dir, name), HexFileTests.Record(0x8000, Bytes(16)));
			if (missing != null) File.Delete(Path.Combine(dir, missing));
			if (corrupt != null) File.WriteAllText(Path.Combine(dir, corrupt), ":0301000001020300\n");
			if (plugged) Plug();
			Open();
			UseFirmware("NAME");

			Click("BTN_Update_Start_Click");
			WaitFor(label, text, 10);
		}

		//unplugged during the jump to ICP mode or while programming bank 1: the update stops at that failure
		[Theory]
		[InlineData("Jumping To ICP_Mode")]
		[InlineData("Programming Bk:1")]
		public void Update_Unplugged_StopsAtTheFailure(string unplugAt)
		{
			foreach (string name in new[] { "NAME.H00", "NAME.H01", "NAME.H02" })
				HexFileTests.Write(Path.Combine(dir, name), HexFileTests.Records(0x8000, Bytes(1024)));
			Plug();
			Open();
			UseFirmware("NAME");

			Click("BTN_Update_Start_Click");
			WaitFor("label_Update_msg", unplugAt, 10);
			File.Delete(Panel);
			Thread update = (Thread)typeof(MainForm).GetField("m_thread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			PumpUntil(() => !update.IsAlive, 25);
			Assert.False(update.IsAlive);
			Assert.Contains("Fail", Text("label_Update_msg"), StringComparison.OrdinalIgnoreCase);
			Assert.DoesNotContain("Set Bank", Text("label_Update_msg"));
			Assert.DoesNotContain("Error", Text("m_labelMsg"));
		}

		[Fact]
		public void UpdateSpiFlash_WritesTheBinaryPageByPage()
		{
			byte[] image = Bytes(1300);
			File.WriteAllBytes(Path.Combine(dir, "NAME.H03"), image);
			Plug();
			Open();
			UseFirmware("NAME");

			form.Update_SPI_Flash();

			Assert.Equal("ELVAVEL OC Panel update finish, please remove USB", Text("label_Update_msg"));
			Assert.Equal(image, Memory(0x30000, image.Length));
		}

		[Fact]
		public void UpdateSpiFlash_WithoutTheBinary_SaysItIsMissing()
		{
			Plug();
			Open();
			UseFirmware("NAME");
			form.Update_SPI_Flash();
			Assert.EndsWith("NAME.H03 is not exist", Text("label_Update_msg"));
		}

		[Fact]
		public void LoadHexVer_ShowsTheVersionOfTheOsdFirmware()
		{
			HexFileTests.Write(Path.Combine(dir, "BRIVERIA_OSD.H00"), HexFileTests.Record(0x2000, new byte[] { 7 }));
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				Open();
				form.Load_Hex_Ver();
			}
			finally { Environment.CurrentDirectory = cwd; }
			Assert.Equal("ELVAVEL OC Panel Firmware update: V1.0.0.7", Text("groupBox1"));
		}

		[Fact]
		public void Window_DragsAndCloses()
		{
			Open();
			Call("Form1_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0));
			Call("Form1_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			Assert.Equal(new Point(Control.MousePosition.X - 10, Control.MousePosition.Y - 20), form.Location);

			Click("pictureBox_Close_Click");
			Assert.True(form.IsDisposed);
		}
	}
}
