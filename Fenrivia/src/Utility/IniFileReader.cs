/*
 * Reads single values from an ini-style file in two ways: with a section, through the Windows
 * GetPrivateProfileString call, or by scanning lines for a key with no notion of sections.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


namespace Fenrivia.Utility
{
    public class IniFileReader
    {
        public string FileName;
		[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
		
		public IniFileReader(string fileName)
		{
			FileName = fileName;
		}

		public string GetValue(string sectionName, string keyName, string defaultValue)
		{
			// Values are capped at 255 characters including the terminator. An empty result,
			// whether the key is missing or set blank, returns defaultValue.
			StringBuilder temp = new StringBuilder(255);
			GetPrivateProfileString(sectionName, keyName, defaultValue, temp, 255, FileName);
			string value = temp.ToString();
			if (value.Length == 0)
				return defaultValue;
			return value;
		}

		public string GetValue(string keyName, string defaultValue)
		{
			FileStream f = null;
			StreamReader reader = null;
			try
			{
				f = new FileStream(FileName, FileMode.Open, FileAccess.Read);
				reader = new StreamReader(f);
				string line = null;
				while ((line=reader.ReadLine())!=null)
				{
					// Matches by prefix and the first matching line wins, so key "Journal" would
					// also match a "Journal_File" line. A matching line with no "=" or with more
					// than one returns null instead of the default.
					if (line.StartsWith(keyName))
					{
						string[] vals = line.Split('=');
						if (vals.Length != 2)
							return null;
						else
							return vals[1].Trim();
					}
				}
				return defaultValue;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
				if (f != null)
				{
					f.Close();
				}
			}
		}
	}
}
