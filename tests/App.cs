using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalriFen.Tests
{
	/// <summary>A form run as Program runs FrmMain: Application.Run on an STA thread. All forms take turns
	/// on one such thread: under Mono, a UI thread for each form failed far more often.</summary>
	public sealed class App : IDisposable
	{
		static readonly BlockingCollection<App> turns = new BlockingCollection<App>();
		public Form Form;
		readonly Func<Form> create;
		readonly ManualResetEvent shown = new ManualResetEvent(false);
		readonly ManualResetEvent ended = new ManualResetEvent(false);

		static App()
		{
			Thread ui = new Thread(() =>
			{
				foreach (App app in turns.GetConsumingEnumerable())
				{
					app.Form = app.create();
					// Mono raises Load while it creates the handle of a shown form, and until the handle stands, an Invoke from
					// another thread (StartServer's log lines) runs on that thread, racing the window's text layout
					IntPtr handle = app.Form.Handle;
					app.Form.Shown += delegate { app.shown.Set(); };
					Application.Run(app.Form);
					app.ended.Set();
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
		}

		public App(Func<Form> create)
		{
			this.create = create;
			turns.Add(this);
			Assert.True(shown.WaitOne(30000), "the form was not shown");
		}

		public App() : this(() => new FrmMain())
		{
		}

		public bool Running { get { return !ended.WaitOne(0); } }

		public T Ui<T>(Func<T> f)
		{
			return (T)Form.Invoke(f);
		}

		/// <summary>The text of the form's control of that name.</summary>
		public string this[string name]
		{
			get { return Ui(() => Form.Controls[name].Text); }
		}

		public string Log
		{
			get { return this["textBox1"]; }
		}

		public void WaitForLog(string text)
		{
			Wait(() => Log.Contains(text), "log: " + text);
		}

		public static void Wait(Func<bool> done, string what)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 20000)
			{
				Thread.Sleep(50);
			}
			Assert.True(done(), "timed out waiting for " + what);
		}

		public void Dispose()
		{
			if (Running)
			{
				Form.BeginInvoke(new MethodInvoker(Form.Dispose));
			}
			ended.WaitOne(10000);
		}

		/// <summary>A new working folder holding wsdef.ini and, unless null, this setting.ini.</summary>
		public static string Folder(string setting)
		{
			string dir = Path.Combine(Path.GetTempPath(), "dalrifen-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsdef.ini"), Path.Combine(dir, "wsdef.ini"));
			if (setting != null)
			{
				File.WriteAllText(Path.Combine(dir, "setting.ini"), setting);
			}
			Environment.CurrentDirectory = dir;
			return dir;
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Starts FrmMain listening on a free port, uploading to host, and waits until it listens.</summary>
		public static App Listening(string host, out int port)
		{
			port = FreePort();
			Folder("[server]\nhost=" + host + "\n[client]\nport=" + port + "\n");
			App app = new App();
			app.WaitForLog("클라이언트와의 접속을 기다립니다.");
			return app;
		}
	}
}
