/*
 * Entry point: runs FrmMain's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace DalriFen
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new FrmMain());
		}
	}
}
