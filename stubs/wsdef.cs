// Stand-in for the ID card scanner and its driver wrapper (wsdef): a device, which can't be had here.
// It only lets FrmMain run: the device is always online, and every #AA "scans" a blank card at once.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace DalriFen
{
	public enum ScanScate { SS_READY, SS_SCANED, SS_CANCEL, SS_TIMEOUT, SS_ERROR }

	public class DeviceChangeArgs : EventArgs
	{
		public bool IsOnline;
	}

	public class StateChangeArgs : EventArgs
	{
		public ScanScate State;
	}

	public class wsdef
	{
		public event EventHandler<DeviceChangeArgs> DeviceChanged;
		public event EventHandler<StateChangeArgs> StateChange;

		private string iniPath;

		public wsdef(string folder, string iniName)
		{
			iniPath = Path.Combine(folder, iniName);
		}

		public int WsOpen(IntPtr hwnd)
		{
			DeviceChanged?.Invoke(this, new DeviceChangeArgs { IsOnline = true });
			return 0;
		}

		public int WsCommand(string command, out string response, out int readBytes)
		{
			response = command;
			if (command == "#GV")
			{
				response = "#GV " + Win32.GetIniString("INIT", "PRODUCT", iniPath, "");
			}
			else if (command == "#AA")
			{
				ThreadPool.QueueUserWorkItem(delegate
				{
					StateChange?.Invoke(this, new StateChangeArgs { State = ScanScate.SS_READY });
					StateChange?.Invoke(this, new StateChangeArgs { State = ScanScate.SS_SCANED });
				});
			}
			else if (command.StartsWith("#FS"))
			{
				using (Bitmap card = new Bitmap(86, 54))
				using (FileStream file = new FileStream(command.Substring(command.IndexOf(',') + 1), FileMode.Create))
				{
					card.Save(file, ImageFormat.Jpeg);
				}
			}
			else
			{
				response = "";
				readBytes = 0;
				return 1;
			}
			readBytes = response.Length;
			return 0;
		}
	}
}
