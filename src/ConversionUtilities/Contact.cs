/*
 * Holds a contact's first name, last name and email, built either from the given parts or by
 * splitting one name string.
 */
using System;

namespace ConversionUtilities
{
	public class Contact
	{
		public Contact (string Name, string Email)
		{
			// split up the name first
			string[] NameArr = Name.Split(' ');
			if (NameArr.Length == 2)
			{
				// "Smith, Jo" sets LastName "Smith" and FirstName "Jo"; any other word count keeps
				// the whole string in FirstName and leaves LastName empty.
				if (NameArr[0].EndsWith(","))
				{
					LastName = NameArr[0].Substring(0, NameArr[0].Length - 1);
					FirstName = NameArr[1];
				}
				else
				{
					FirstName = NameArr[0];
					LastName = NameArr[1];
				}
			}
			else
			{
				FirstName = Name;
			}

			this.Email = Email;
		}

		public Contact (string FirstName, string LastName, string Email)
		{
			this.FirstName = FirstName;
			this.LastName = LastName;
			this.Email = Email;
		}

		public string FirstName = "";

		public string LastName = "";

		public string Email = "";
	}
}
