using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace DalriFen.Tests
{
	/// <summary>The upload stand-in stubs/www/adm/scaner_fopen.php, served by PHP's built-in server.</summary>
	public sealed class UploadServer : IDisposable
	{
		public readonly string Host;
		public readonly string Stored = Path.Combine(Path.GetTempPath(), "dalrifen-up-" + Guid.NewGuid().ToString("N"));
		readonly Process php;

		public UploadServer() : this("UPLOAD_PASSWORD_PLACEHOLDER")
		{
		}

		/// <summary>A server that refuses every upload unless password is the program's.</summary>
		internal UploadServer(string password)
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binary's folder to the first folder holding stubs.
			while (!Directory.Exists(Path.Combine(root, "stubs")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			Directory.CreateDirectory(Stored);
			int port = App.FreePort();
			Host = "http://127.0.0.1:" + port;
			ProcessStartInfo start = new ProcessStartInfo("php", "-S 127.0.0.1:" + port + " -t " + Path.Combine(root, "stubs", "www"));
			start.UseShellExecute = false;
			start.EnvironmentVariables["UPLOAD_PASSWORD"] = password;
			start.EnvironmentVariables["UPLOAD_DIR"] = Stored;
			php = Process.Start(start);
			App.Wait(() =>
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}, "php -S");
		}

		public void Dispose()
		{
			// Kill ends the server; Stored stays on disk.
			php.Kill();
		}
	}
}
