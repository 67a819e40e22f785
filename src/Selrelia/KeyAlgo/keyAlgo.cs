using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace Selrelia.KeyAlgo
{
	/// <summary>
	/// Creates and checks licence keys.
	/// </summary>
	internal class keyAlgo
	{
		public keyAlgo()
		{
			
		}
		
		/// <summary>
		/// Creates a trial key
		/// </summary>
		public static void CreateTrialKey()
		{
			// CreateFullKey uses the same file name, and FileMode.Create truncates it, so a full
			// key replaces a trial key.
			string file = Path.Combine(Directory.GetCurrentDirectory(), "GeneratePropertyClass.CreateField.lic");
			
			DateTime now = DateTime.Now;
			
			// open the file for writing
			Stream sw = new FileStream(file,FileMode.Create);
			StreamWriter w = new StreamWriter(sw);
			
			// write the trial + todays date + the key

			// NOTE: the date is stored in M.D.YYYY format; IsKeyValid parses it
			// with the en-US culture so it does not depend on the regional settings.

			w.Write("trial:" + now.Month + "." + now.Day + "." + now.Year + ":" + CreateKey("trial",now) );
			
			// The writer is disposed first so its buffered text is flushed into the stream.
			w.Dispose();
			sw.Dispose();
		}
		
		/// <summary>
		/// Creates a key from a string, we also include today's date.
		/// </summary>
		/// <param name="login"></param>
		/// <param name="dateNow"></param>
		/// <returns></returns>
		public static string CreateKey(string login, DateTime dateNow)
		{
			// Example for 3 March 2024 with login "trial": dayPart = 21, datePart = (3 + 2024) *
			// 11 = 22297, and concat = "21trial22297t". The time of day is ignored, so the key
			// stays the same all day.
			int dayPart = dateNow.Day * 7;
			int monthPart = dateNow.Month;
			int yearPart = dateNow.Year;
			int datePart = (monthPart + yearPart) * 11;

			// login must be non-empty, because login[0] throws on an empty string. Changing the
			// order of these pieces changes every key already issued.
			string concat = dayPart.ToString() + login + datePart.ToString() + login[0];
			// UnicodeEncoding yields UTF-16 little-endian bytes, and a different encoding would
			// give different hashes.
			UnicodeEncoding encoding = new UnicodeEncoding();
			byte[] hashBytes = encoding.GetBytes(concat);
			System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
			byte[] result = md5.ComputeHash(hashBytes);
			string key = Convert.ToBase64String(result);
			return key;
		}
		
		
		/// <summary>
		/// Returns true if the specified key is valid
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool IsKeyValid(string key)
		{
			// check the number of delimiters in the key
			// we should have 2 ":" in a correct key
			if (CountOfDV(key) == 2)
			{
				char [] myDelimiter = new char[1];
				myDelimiter = (":").ToCharArray();
				// CountOfDV has already ensured exactly two colons, so this always gives three
				// parts.
				string [] items = key.Split(myDelimiter,3);
			
				string login = items[0];
				string dateVal = items[1];
				string givenKey = items[2];
				
				DateTimeFormatInfo provider = new CultureInfo("en-US", false).DateTimeFormat;

				// use the en-US culture so it works in all systems whatever the regional
				// settings.
				DateTime date;
				// The empty login check keeps CreateKey from throwing. The date must be in the
				// M.D.YYYY form written by CreateTrialKey.
				if (login.Length == 0 || !DateTime.TryParse(items[1], provider, DateTimeStyles.None, out date)) return false;
								
				// verify that the keys are same
				if (CreateKey(login, date) == givenKey) return true;
				else return false;
			}
			else return false;
		}

		/// <summary>
		/// Creates a full key
		/// </summary>
		/// <param name="key"></param>
		public static void CreateFullKey(string key)
		{
			string file = Path.Combine(Directory.GetCurrentDirectory(), "GeneratePropertyClass.CreateField.lic");
			// open lic-file in write mode
			Stream sw = new FileStream(file,FileMode.Create);
			StreamWriter w = new StreamWriter(sw);
			// write the key
			w.Write(key);
			w.Dispose();
			sw.Dispose();
		}

		/// <summary>
		/// Counts the ':' characters; null or empty input gives 0, which IsKeyValid rejects.
		/// </summary>
		public static int CountOfDV(string str)
		{
			int result = 0;
			if(str != null && str != string.Empty)
				foreach(char c in str.ToCharArray())
					if(c == ':')
						result++;
			return result;
		}
	}
}
