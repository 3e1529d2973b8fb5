using System.IO;

namespace ConversionUtilities
{
	public class IOHelper
	{
		private IOHelper()
		{
		}

		public static void WriteTextFile (string path, string contents)
		{
			StreamWriter sw = null;

			// an open or write error reaches the caller, which logs the file as not written
			try
			{
				sw = new StreamWriter(path, false);
				sw.Write(contents);
			}
			finally
			{
				if (sw != null)
					sw.Close();
			}
		}


		/// <summary>
		/// returns an empty string when the file is missing or unreadable, same as for an empty
		/// file
		/// </summary>
		public static string ReadTextFile (string path)
		{
			string contents = "";
			StreamReader sr = null;

			try
			{
				sr = new StreamReader(path);
				contents = sr.ReadToEnd();
			}
			catch
			{}
			finally
			{
				if (sr != null)
					sr.Close();
			}

			return contents;

		}

	}
}
