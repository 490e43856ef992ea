/*
 * Reads Intel HEX text into a caller's buffer at each record's address, checking every record's
 * length and checksum and stopping at the end-of-file record.
 */
using System;
using System.IO;

namespace EP_USB_TEST
{
	public interface IFilePaser
	{
		void read(string strFileName, byte[] buf, ref UInt16 u16_start, ref UInt16 u16_end);
	}

	//Intel HEX 檔: data record 放到其位址, start / end 為寫入的最低與最高位址
	public class HexFile : IFilePaser
	{
		public void read(string strFileName, byte[] buf, ref UInt16 u16_start, ref UInt16 u16_end)
		{
			int start = 0xFFFF + 1, end = -1;
			string[] lines = File.ReadAllLines(strFileName);

			for (int line = 0; line < lines.Length; line++)
			{
				string text = lines[line].Trim();
				if (text.Length == 0)
					continue;
				// A valid line is ':' followed by at least ten hex digits, an even count, so the
				// length is odd.
				if (text[0] != ':' || text.Length < 11 || text.Length % 2 == 0)
					throw new FormatException(String.Format("{0} line {1:D}: not an Intel HEX record", strFileName, line + 1));

				byte[] record = new byte[(text.Length - 1) / 2];
				byte sum = 0;
				for (int idx = 0; idx < record.Length; idx++)
				{
					record[idx] = Convert.ToByte(text.Substring(1 + idx * 2, 2), 16);
					sum += record[idx];
				}
				// Byte 0 is the data count; 16 data bytes plus count, two address, type and
				// checksum bytes give 21.
				if (record[0] + 5 != record.Length)
					throw new FormatException(String.Format("{0} line {1:D}: wrong record length", strFileName, line + 1));
				// Byte addition wraps, so all bytes must total zero modulo 256.
				if (sum != 0)
					throw new FormatException(String.Format("{0} line {1:D}: checksum error", strFileName, line + 1));

				int addr = (record[1] << 8) | record[2];
				if (record[3] == 0x01)
					break;
				// Only non-empty type 0x00 records are stored.
				if (record[3] != 0x00 || record[0] == 0)
					continue;

				Array.Copy(record, 4, buf, addr, record[0]);
				start = Math.Min(start, addr);
				end = Math.Max(end, addr + record[0] - 1);
			}
			// With no data records, start becomes 0xFFFF and end becomes 0.
			u16_start = (UInt16)Math.Min(start, 0xFFFF);
			u16_end = (UInt16)Math.Max(end, 0);
		}
	}
}
