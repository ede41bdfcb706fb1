/*
 * Checks that ini reads fall back to the default when the file, section or key is missing, that
 * section and key names match case-insensitively, and that values saved by IniFile load back as
 * text and numbers.
 */
using System.IO;
using Xunit;

namespace DalriFen.Tests
{
	public class IniTests
	{
		[Fact]
		public void MissingFileSectionOrKey_GivesTheDefault()
		{
			string dir = App.Folder(null);
			string wsdef = Path.Combine(dir, "wsdef.ini");
			Assert.Equal("x", Win32.GetIniString("INIT", "PRODUCT", Path.Combine(dir, "none.ini"), "x"));
			Assert.Equal("x", Win32.GetIniString("NONE", "PRODUCT", wsdef, "x"));
			Assert.Equal("x", Win32.GetIniString("INIT", "NONE", wsdef, "x"));
			// The default 7 travels as text through GetIniString and is parsed back by ToInt.
			Assert.Equal(7u, Win32.GetPrivateProfileInt("INIT", "NONE", 7, wsdef));
			Assert.Equal("WS-ID", Win32.GetIniString("init", "product", wsdef, "x"));

			IniFile ini = new IniFile();
			// An empty IniFile answers any section and key with an empty value.
			Assert.Equal("", ini["server"]["host"].ToString());
			Assert.Equal(5, ini["client"]["port"].ToInt(5));
		}

		[Fact]
		public void SavedValues_ReadBack()
		{
			string path = Path.Combine(App.Folder(null), "setting.ini");
			IniFile ini = new IniFile();
			ini["server"]["host"] = "http://127.0.0.1:1/?a=b";
			ini["client"]["port"] = 18082;
			ini.Save(path, FileMode.Create);

			IniFile back = new IniFile();
			back.Load(path, false);
			Assert.Equal("http://127.0.0.1:1/?a=b", back["server"]["host"].ToString());
			Assert.Equal(18082, back["client"]["port"].ToInt(0));
			Assert.Equal(18082u, Win32.GetPrivateProfileInt("client", "port", 0, path));
		}
	}
}
