/*
 * Drives the settings dialog and the main window through their controls on the UI thread. The
 * settings tests cover default and saved values and key filtering in the port box. The main window
 * tests cover hide-on-close, the tray menu's open and exit, and the version label's log-panel
 * toggle.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DalriFen.Tests
{
	public class WindowTests
	{
		/// <summary>
		/// Non-public instance members reach the protected On* event raisers and the designer's
		/// private menu field.
		/// </summary>
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>Raises a control's event as a user's key or double-click does, so the designer's handler runs.</summary>
		static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, Hidden).Invoke(control, new object[] { e });
		}

		[Fact]
		public void Settings_ShowTheDefaults_WhenTheFileOrItsValuesAreMissing()
		{
			// null writes no setting.ini; the second text has both keys with empty values, and
			// both cases must show the defaults.
			foreach (string setting in new[] { null, "[server]\nhost=\n[client]\nport=\n" })
			{
				App.Folder(setting);
				using (App dialog = new App(() => new frmSettings()))
				{
					Assert.Equal("http://demo.mibelor.example", dialog["txtServer"]);
					Assert.Equal("18081", dialog["txtPort"]);
				}
			}
		}

		[Fact]
		public void Settings_ShowTheFile_AndSaveIt_ForTheNextStart()
		{
			// A free port is picked before saving, so the next start can be checked to listen on
			// it.
			int port = App.FreePort();
			string dir = App.Folder("[server]\nhost=http://127.0.0.1:1\n[client]\nport=1234\n");
			using (App dialog = new App(() => new frmSettings()))
			{
				Assert.Equal("http://127.0.0.1:1", dialog["txtServer"]);
				Assert.Equal("1234", dialog["txtPort"]);
				Assert.Equal(DialogResult.OK, dialog.Ui(() =>
				{
					dialog.Form.Controls["txtServer"].Text = "http://127.0.0.1:2";
					dialog.Form.Controls["txtPort"].Text = port.ToString();
					((Button)dialog.Form.Controls["btnSave"]).PerformClick();
					return dialog.Form.DialogResult;
				}));
				// The file is read only after the dialog's loop has ended.
				App.Wait(() => !dialog.Running, "the dialog to close");
			}
			IniFile ini = new IniFile();
			ini.Load(Path.Combine(dir, "setting.ini"), false);
			Assert.Equal("http://127.0.0.1:2", ini["server"]["host"].ToString());
			// A new FrmMain in the same folder must listen on the saved port.
			using (App app = new App())
			{
				app.WaitForLog("(127.0.0.1:" + port + ")");
				new TcpClient("127.0.0.1", port).Close();
			}
		}

		[Fact]
		public void PortBox_TakesDigitsOnly()
		{
			App.Folder(null);
			using (App dialog = new App(() => new frmSettings()))
			{
				// Letters and '-' must be refused (Handled true), while digits and backspace pass.
				foreach (char key in "a7\b-")
				{
					KeyPressEventArgs e = new KeyPressEventArgs(key);
					dialog.Ui(() => { Raise(dialog.Form.Controls["txtPort"], "OnKeyPress", e); return 0; });
					Assert.Equal(key == 'a' || key == '-', e.Handled);
				}
			}
		}

		[Fact]
		public void Tray_ClosingHides_OpenShows_ExitStops()
		{
			int port;
			using (App app = App.Listening("http://127.0.0.1:1", out port))
			{
				// The tray menu is a private field, read by reflection on the UI thread.
				ToolStripItemCollection menu = app.Ui(() => ((ContextMenuStrip)typeof(FrmMain).GetField("contextMenuStrip1", Hidden).GetValue(app.Form)).Items);
				// Closing the form only hides it; the message loop keeps running.
				app.Ui(() => { app.Form.Close(); return 0; });
				Assert.False(app.Ui(() => app.Form.Visible));
				Assert.True(app.Running);

				app.Ui(() => { menu["toolStripMenuItemOpen"].PerformClick(); return 0; });
				Assert.True(app.Ui(() => app.Form.Visible));

				Page.Leave(app, port);
				// Queued with BeginInvoke, so the test thread does not wait on a call that ends
				// the form's message loop.
				app.Form.BeginInvoke(new MethodInvoker(menu["toolStripMenuItemClose"].PerformClick));
				App.Wait(() => !app.Running, "the program to end");
				// After exit nothing listens on the port, so connecting throws.
				Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
			}
		}

		[Fact]
		public void VersionLabel_DoubleClick_TogglesTheLogPanel()
		{
			int port;
			using (App app = App.Listening("http://127.0.0.1:1", out port))
			{
				Assert.Equal("1.0", app["labelhidden"]);
				// Each double-click flips the height, first to 560 and then back to 180, while the
				// width stays 466.
				foreach (int height in new[] { 560, 180 })
				{
					Assert.Equal(new System.Drawing.Size(466, height), app.Ui(() =>
					{
						Raise(app.Form.Controls["labelhidden"], "OnDoubleClick", EventArgs.Empty);
						return app.Form.Size;
					}));
				}
			}
		}
	}
}
