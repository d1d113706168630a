/*
 * Files are kept in encoded form through the single static cipher field. SaveXmlFile writes an
 * XmlDocument to a string, encodes its UTF-8 bytes and passes them to b.AppLog.SaveBytes.
 * OpenStream reads the whole file, decodes it and serves the bytes from a MemoryStream. Encode and
 * Decode both pass offset 0 to the cipher. WriteFileBytes writes its data unchanged.
 */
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

		public static Stream OpenStream(string fileName)
		{
			return new MemoryStream(ReadDecoded(new FileInfo(fileName)));
		}
		
		public static byte[] Decode(byte[] data) { return cipher.Decode(data, 0); }
		public static void SaveXmlFile(XmlDocument document, string fileName)
		{
			var builder = new StringBuilder();
			var writer = new StringWriter(builder);
			document.Save(writer);
			writer.Close();

			EncodeAndWrite(new UTF8Encoding().GetBytes(builder.ToString()), new FileInfo(fileName));
		}

		private static byte[] ReadDecoded(FileInfo file)
		{
			var bytes = ReadFileBytes(file);
			b.AppLog.Assert(bytes !=  null);
			return Decode(bytes);
		}

		/// <summary>
		/// encodes and writes a file
		/// </summary>
		private static void EncodeAndWrite(byte[] data, FileInfo file)
		{
			b.AppLog.SaveBytes(file.FullName, Encode(data));
		}

		private static byte[] Encode(byte[] data) { return cipher.Encode(data, 0); }

		private static byte[] ReadFileBytes(FileInfo file)
		{
			FileStream s = null;
			byte[] buffer;
			try
			{
				s = File.OpenRead(file.FullName);
				buffer = new byte[s.Length];

				var offset = 0;
				var size = buffer.Length;
				// Read may return fewer bytes than asked, so this loops until the buffer is full;
				// if the file ends early, the unread tail stays zero.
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

		internal static void WriteFileBytes(FileInfo file, byte[] data)
		{
			FileStream s = null;
			try
			{
				// File.Create truncates an existing file before writing.
				s = File.Create(file.FullName);
				s.Write(data, 0, data.Length);
			}
			finally
			{
				if(s != null)
					s.Close();
			}
		}
	}
}
