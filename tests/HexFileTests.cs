using System;
using System.IO;
using System.Linq;
using EP_USB_TEST;
using Xunit;

namespace ELVAVEL_OC_Panel_FW.Tests
{
	public class HexFileTests
	{
		//one Intel HEX record with its checksum
		internal static string Record(int addr, byte[] data, int type = 0)
		{
			byte[] rec = new byte[] { (byte)data.Length, (byte)(addr >> 8), (byte)addr, (byte)type }.Concat(data).ToArray();
			return ":" + BitConverter.ToString(rec).Replace("-", "") + ((byte)-rec.Sum(b => b)).ToString("X2");
		}

		//data records of 16 bytes
		internal static string[] Records(int addr, byte[] data) =>
			Enumerable.Range(0, (data.Length + 15) / 16).Select(i => Record(addr + i * 16, data.Skip(i * 16).Take(16).ToArray())).ToArray();

		internal static void Write(string path, params string[] records)
		{
			File.WriteAllLines(path, records.Concat(new[] { ":00000001FF" }));
		}

		static byte[] Read(string[] records, ref ushort start, ref ushort end)
		{
			string path = Path.GetTempFileName();
			byte[] buf = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();
			Write(path, records);
			try { new HexFile().read(path, buf, ref start, ref end); }
			finally { File.Delete(path); }
			return buf;
		}

		[Fact]
		public void Read_PlacesDataRecordsAndReportsLowestAndHighestAddress()
		{
			ushort start = 0, end = 0;
			byte[] buf = Read(new[] { Record(0x9000, new byte[] { 7, 8 }), Record(0, new byte[] { 0, 1 }, 4), Record(0x0100, new byte[] { 1, 2, 3 }) },
				ref start, ref end);

			Assert.Equal(new byte[] { 0xFF, 1, 2, 3, 0xFF }, buf.Skip(0xFF).Take(5));
			Assert.Equal(new byte[] { 7, 8, 0xFF }, buf.Skip(0x9000).Take(3));
			Assert.Equal(0xFF, buf[0]);
			Assert.Equal(0x0100, start);
			Assert.Equal(0x9001, end);
		}

		[Fact]
		public void Read_WithoutData_StartIsAboveEnd()
		{
			ushort start = 0, end = 0;
			Read(new string[0], ref start, ref end);
			Assert.True(start > end);
		}

		[Theory]
		[InlineData(":0301000001020300")]          //wrong checksum
		[InlineData(":04010000010203F5")]          //length does not match the count
		[InlineData("0301000001020302")]           //no colon
		[InlineData(":03010000010G0302")]          //not hex
		public void Read_BadLine_Throws(string line)
		{
			ushort start = 0, end = 0;
			Assert.ThrowsAny<Exception>(() => Read(new[] { line }, ref start, ref end));
		}
	}
}
