/*
 * Checks start-up: without setting.ini the program writes the default host and port into it, and
 * with settings it shows its title and log lines and accepts TCP connections on the set port.
 */
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace DalriFen.Tests
{
	public class StartTests
	{
		[Fact]
		public void Start_WithoutSettingFile_WritesTheDefaults()
		{
			string dir = App.Folder(null);
			using (App app = new App())
			{
				app.WaitForLog("Connection");
			}
			IniFile ini = new IniFile();
			ini.Load(Path.Combine(dir, "setting.ini"), false);
			Assert.Equal("http://demo.mibelor.example", ini["server"]["host"].ToString());
			Assert.Equal(18081, ini["client"]["port"].ToInt(0));
		}

		[Fact]
		public void Start_ListensOnTheSetPort_AndShowsTheScanner()
		{
			int port;
			using (App app = App.Listening("http://127.0.0.1:1", out port))
			{
				Assert.Equal("새봄 신분증 스캔 드라이버 V1.0", app.Ui(() => app.Form.Text));
				string log = app.Log;
				Assert.Contains("WS-ID", log);
				Assert.Contains("Connection", log);
				Assert.Contains("(127.0.0.1:" + port + ")", log);
				// This connection throws SocketException if nothing listens on the port.
				new TcpClient("127.0.0.1", port).Close();
			}
		}
	}
}
