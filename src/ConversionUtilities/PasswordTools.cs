using System;
using System.Text;
using Microsoft.Win32;

namespace ConversionUtilities
{
	public class PasswordTools
	{
		private PasswordTools()
		{
		}

		/// <summary>
		/// IMail keeps a user's password as hex digit pairs; each pair's value less the code of
		/// the user name's character at the same position (the name repeating) is one character
		/// of the password
		/// </summary>
		public static string DecryptPassword (string domain, string user)
		{
			RegistryKey rkUser = Registry.LocalMachine.OpenSubKey(@"software\ipswitch\imail\domains\" + domain + @"\users\" + user);
			string encoded = rkUser.GetValue("Password", "").ToString();
			StringBuilder password = new StringBuilder();

			for (int i = 0; i + 1 < encoded.Length; i += 2)
			{
				int val = Convert.ToInt32(encoded.Substring(i, 2), 16);
				password.Append((char)(val - user[(i / 2) % user.Length]));
			}

			return password.ToString();
		}
	}
}
