/*
 * Parses command-line flags into the public fields, then either compresses a directory or file
 * into an existing destination directory or decompresses one archive file there, through ZipBotLib
 * with replaceDir set to the destination. HandleRequest does all parsing, checking and dispatch. A
 * separate flag writes an encoded value between marker lines to givemeakey.txt using
 * RijndaelEnhanced and the byte, string and Base64 helpers. A failure reported by the library, or
 * any thrown exception, sets the exit code to 1.
 */
using System;
using System.Text;
using System.IO;

using ZipBotDll;
using EncryptionUtils;

namespace ZipBotCmd
{
	class ZipBotCmd
	{
		public bool foundCompress = false;
		public bool foundDecompress = false;
		public bool foundSource = false;
		public bool foundDest = false;
		public string source;
		public string dest;
		public ZipBotLib zlib;

		public ZipBotCmd()
		{

		}

		public void HandleRequest(string[] args)
		{
			try
			{
				if (args.Length == 0)
				{
					Console.WriteLine("USAGE: [-c | -d  (Compress|Decompress] [-s Source zip, target dir or file] [-e Destination dir, destination folder]");
					Console.WriteLine("Example: ZipBotCmd -c  -s \".\\testFolder\\\" -e \".\\completedZips\"");
					return;
				}
				else
				{
					// Resetting first keeps a second call on the same instance from reusing
					// earlier arguments.
					foundCompress = false;
					foundDecompress = false;
					foundSource = false;
					foundDest = false;
					source = "";
					dest = "";
					// Flags match case-insensitively and may repeat, with the last -s or -e value
					// winning. The value after -s or -e is scanned as a flag too, so a path
					// spelled "-d" also sets decompress.
					for (int i = 0; i < args.Length; i++)
					{
						if (args[i].ToLower() == "-c")
						{
							foundCompress = true;
						}
						else if (args[i].ToLower() == "-givemeakey")
						{
							RijndaelEnhanced rijn = new RijndaelEnhanced("PASSPHRASE_PLACEHOLDER", "IV_PLACEHOLDER16", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, 64);
							byte[] temp = rijn.encode(StrToByteArray("V"));
							String ss = ByteArrayToStr(temp);
							// Passing false overwrites the file each time the flag appears; this
							// flag alone does not pass the mode check, so the usage text still
							// prints.
							StreamWriter sw = new StreamWriter("givemeakey.txt",false);
							sw.WriteLine("========");
							sw.WriteLine(base64Encode(ss));
							sw.WriteLine("========");
							sw.Flush();
							sw.Close();
						}
						else if (args[i].ToLower() == "-d")
						{
							foundDecompress = true;
						}
						else if (args[i].ToLower() == "-s")
						{
							// A trailing -s or -e with no value is ignored, which leads to the
							// usage text.
							if (i + 1 < args.Length)
							{
								foundSource = true;
								source = args[i + 1];
							}
						}
						else if (args[i].ToLower() == "-e")
						{
							if (i + 1 < args.Length)
							{
								foundDest = true;
								dest = args[i + 1];
							}
						}
					}
					// && binds tighter than ||, so exactly one of -c and -d is required, plus -s
					// and -e; "-c -d -s a -e b" fails both halves.
					if (foundCompress && foundSource && foundDest && !foundDecompress
						|| !foundCompress && foundSource && foundDest && foundDecompress)
					{
						zlib = new ZipBotLib();
						if (foundCompress)
						{
							if (!Directory.Exists(dest))
							{
								Console.WriteLine("Error: Destination directory does not exist.");
								return;
							}
							// Compression takes a directory or a file as its source, while
							// decompression requires a file.
							if (!Directory.Exists(source) && !File.Exists(source))
							{
								Console.WriteLine("Error: Source directory or file does not exist.");
								return;
							}
							zlib.replaceDir = dest;
							if (zlib.Compress(new String[] { source }) == -1)
							{
								Console.WriteLine("Error encountered during compression operation.");
								Environment.ExitCode = 1;
							}
						}
						else
						{
							if (!File.Exists(source))
							{
								Console.WriteLine("Error: Source file does not exist.");
								return;
							}
							if (!Directory.Exists(dest))
							{
								Console.WriteLine("Error: Destination directory does not exist.");
								return;
							}
							zlib.replaceDir = dest;
							if (zlib.DeCompress(new String[] { source }) == -1)
							{
								Console.WriteLine("Error encountered during decompression operation.");
								Environment.ExitCode = 1;
							}
						}
					}
					else
					{
						Console.WriteLine("USAGE: [-c | -d  (Compress|Decompress] [-s Source zip, target dir or file] [-e Destination folder]");
						Console.WriteLine("Example: ZipBotCmd -c  -s \".\\testFolder\\\" -e \".\\completedZips\"");
					}
				}
			}
			catch (Exception e)
			{
				// Only the message is printed, not the stack trace.
				Console.WriteLine("Unhandled error encountered.  Exiting...");
				Console.WriteLine(e.Message);
				Environment.ExitCode = 1;
			}
		}

		public byte[] StrToByteArray(string str)
		{
			byte[] temp = new byte[str.Length];
			char[] q = str.ToCharArray();

			for (int i = 0; i < temp.Length; i++)
			{
				// Convert.ToByte throws OverflowException for characters above 255: 'é' (233)
				// fits, '€' does not.
				temp[i] += Convert.ToByte(q[i]);
			}
			return temp;
		}

		public string ByteArrayToStr(byte[] b)
		{
			String ss = "";
			for (int i = 0; i < b.Length; i++)
			{
				// Byte 200 becomes U+00C8, which base64Encode turns into two UTF-8 bytes, so its
				// output differs from Base64 of the raw bytes.
				ss += (Convert.ToChar(b[i]));
			}
			return ss;
		}

		public string base64Decode(string data)
		{
			try
			{
				System.Text.UTF8Encoding encoder = new
				   System.Text.UTF8Encoding();
				System.Text.Decoder utf8Decode = encoder.GetDecoder();
				// Invalid Base64 throws here and is rethrown with the message appended to the
				// prefix.
				byte[] todecode_byte = Convert.FromBase64String(data);
				int charCount = utf8Decode.GetCharCount(todecode_byte, 0,
				   todecode_byte.Length);
				char[] decoded_char = new char[charCount];
				utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length,
				   decoded_char, 0);
				string result = new String(decoded_char);
				return result;
			}
			catch (Exception e)
			{
				throw new Exception("Error in base64Decode" + e.Message);
			}
		}

		public string base64Encode(string data)
		{
			try
			{
				byte[] encData_byte = new byte[data.Length];
				encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
				string encodedData = Convert.ToBase64String(encData_byte);
				return encodedData;
			}
			catch (Exception e)
			{
				throw new Exception("Error in base64Encode" + e.Message);
			}
		}

        static void Main(string[] args)
        {
			// The exit code is whatever HandleRequest set, otherwise 0.
			ZipBotCmd zipBotCmd = new ZipBotCmd();
			zipBotCmd.HandleRequest(args);
        }
	}
}
