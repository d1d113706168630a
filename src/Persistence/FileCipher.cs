using Persistence;
using System.IO;
using System.Text;
using System.Xml;

namespace Persistence
{
	/// <summary>
	/// Stupid file encoder
	/// </summary>
	internal class FileCipher
	{
		static b.TripleDesCipher cipher = new b.TripleDesCipher(new byte[]{0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00});

		public static Stream OpenStream(string f)
		{
			var g1 = ReadDecoded(new FileInfo(f));
			return new MemoryStream(g1);
		}
		
		public static byte[] Decode(byte[] f) { return cipher.Decode(f, 0); }
		public static void SaveXmlFile(XmlDocument f, string g)
		{
			var h2 = new StringBuilder();
			var i3 = new StringWriter(h2);
			f.Save(i3);
			i3.Close();

			var j1 = h2.ToString();
			var k1 = new UTF8Encoding();
			var l1 = k1.GetBytes(j1);

			EncodeAndWrite(l1, new FileInfo(g));
		}

		private static byte[] ReadDecoded(FileInfo f)
		{
			var g = ReadFileBytes(f);
			b.AppLog.Assert(g !=  null);
			return Decode(g);
		}

		/// <summary>
		/// encodes and writes a file
		/// </summary>
		private static void EncodeAndWrite(byte[] f, FileInfo g)
		{
			var h = Encode(f);
			b.AppLog.SaveBytes(g.FullName, h);
		}

		private static byte[] Encode(byte[] f) { return cipher.Encode(f, 0); }

		private static byte[] ReadFileBytes(FileInfo f)
		{
			FileStream s = null;
			byte[] buffer;
			try
			{
				s = File.OpenRead(f.FullName);
				buffer = new byte[s.Length];

				var offset = 0;
				var size = buffer.Length;
				while(size > 0)
				{
					var readed = s.Read(buffer, offset, size);
					if(readed <= 0)
						break;

					size -= readed;
					offset += readed;
				}
			}
			finally
			{
				if(s != null)
					s.Close();
			}
			return buffer;
		}

		internal static void WriteFileBytes(FileInfo f, byte[] g)
		{
			FileStream s = null;
			try
			{
				s = File.Create(f.FullName);
				s.Write(g, 0, g.Length);
			}
			finally
			{
				if(s != null)
					s.Close();
			}
		}
	}
}
