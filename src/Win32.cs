using System;
using System.IO;

namespace DalriFen
{
	/// <summary>
	/// Windows 의 프로파일(ini) 함수와 같은 뜻으로 ini 파일을 읽습니다: 파일, section, key 가 없으면 기본값.
	/// kernel32 대신 IniFile 로 읽으므로 Windows 밖에서도 같습니다.
	/// </summary>
	public static class Win32
	{
		public static string GetIniString(string section, string key, string file, string def)
		{
			IniSection s;
			IniValue value;
			if (!File.Exists(file))
			{
				return def;
			}
			IniFile ini = new IniFile();
			ini.Load(file, false);
			if (ini.TryGetValue(section, out s) && s.TryGetValue(key, out value))
			{
				return value.ToString();
			}
			return def;
		}

		public static uint GetPrivateProfileInt(string section, string key, int def, string file)
		{
			IniValue value = GetIniString(section, key, file, def.ToString());
			return (uint)Math.Max(0, value.ToInt(0));
		}
	}
}
