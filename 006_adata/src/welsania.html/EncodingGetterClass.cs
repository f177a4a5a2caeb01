/*
 * Guesses a file's text encoding from its byte-order mark. When no mark is recognized, it falls
 * back to a caller-given default, or to Encoding.Default.
 */
using System;
using System.Text;
using System.IO;

namespace welsania.html
{
	public class EncodingGetterClass
	{
		public EncodingGetterClass()
		{

		}

		public static System.Text.Encoding GetEncoding( string  fileName)
		{
			return GetEncoding(fileName, Encoding.Default);
		}

		public static System.Text.Encoding GetEncoding(FileStream stream)
		{
			return GetEncoding(stream, Encoding.Default);
		}


		public static System.Text.Encoding GetEncoding(string fileName,
			System.Text.Encoding defaultEncoding)
		{
			// FileShare.ReadWrite lets the file be inspected while another process has it open for
			// writing.
			FileStream fs =new  FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			Encoding targetEncoding = GetEncoding(fs, defaultEncoding);
			fs.Close();
			return targetEncoding;
		}

		public static System.Text.Encoding GetEncoding(FileStream stream,
			System.Text.Encoding defaultEncoding)
		{
			Encoding targetEncoding = defaultEncoding;
			// Streams shorter than 2 bytes return the default without being read.
			if (stream != null && stream.Length >= 2)
			{
				//保存文件流的前4个字节
				byte byte1 = 0;
				byte byte2 = 0;
				byte byte3 = 0;
				byte byte4 = 0;
				//保存当前Seek位置
				long origPos = stream.Seek(0, SeekOrigin.Current);
				stream.Seek(0, SeekOrigin.Begin);

				int nByte = stream.ReadByte();
				byte1 = Convert.ToByte(nByte);
				byte2 = Convert.ToByte(stream.ReadByte());
				if (stream.Length >= 3)
				{
					byte3 = Convert.ToByte(stream.ReadByte());
				}
				if (stream.Length >= 4)
				{
					byte4 = Convert.ToByte(stream.ReadByte());
				}
				//根据文件流的前4个字节判断Encoding
				//Unicode {0xFF, 0xFE};
				//BE-Unicode {0xFE, 0xFF};
				//UTF8 = {0xEF, 0xBB, 0xBF};
				if (byte1 == 0xFE && byte2 == 0xFF)//UnicodeBe
				{
					targetEncoding = Encoding.BigEndianUnicode;
				}
				// Bytes 3 and 4 stay 0 when the file is too short, so a two-byte file FF FE counts
				// as UTF-16 little-endian. FF FE followed by FF does not.
				if (byte1 == 0xFF && byte2 == 0xFE  && byte3 != 0xFF)//Unicode
				{
					targetEncoding = Encoding.Unicode;
				}
				if (byte1 == 0xEF && byte2 == 0xBB && byte3 == 0xBF)//UTF8
				{
					targetEncoding = Encoding.UTF8;
				}

				//恢复Seek位置
				stream.Seek(origPos, SeekOrigin.Begin);
			}
			return targetEncoding;
		}	
	}
}
