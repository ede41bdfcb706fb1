/*
 * Runs a tray-resident WinForms host that connects a local WebSocket client to a scanner driven
 * through wsdef. On load it reads setting.ini and wsdef.ini, opens the device, and starts a TCP
 * listener on a background thread. Each accepted socket gets its own buffer. It passes through an
 * HTTP upgrade handshake in onAcceptReader, then loops through onEchoReader, which reads one frame
 * at a time. A "scan" frame stores that connection in the client, clientStream and readBuffer
 * fields and sends the device command. The device's StateChange event later saves and uploads the
 * images, replies on those fields with a JSON text frame, and resumes reading.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace DalriFen
{
	/// <summary>
	/// Summary description for FrmMain.
	/// </summary>
	/// 
	public class FrmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// IP the listener binds to; StartServer parses it again each time it runs.
		/// </summary>
		public string addr = "127.0.0.1";
		/// <summary>
		/// Listening port. FrmMain_Load replaces it with the client port from setting.ini, or
		/// writes it there as the default when the file is absent.
		/// </summary>
		public int port = 18081;

		/// <summary>
		/// Stream of the connection that last asked for a scan. m_ws_StateChange writes the scan
		/// result here, so it must be set before the scan command is sent.
		/// </summary>
		NetworkStream clientStream;

		/// <summary>
		/// Buffer of that same connection. It is handed back to BeginRead after a result is sent,
		/// so the frame loop continues with it.
		/// </summary>
		byte[] readBuffer;
		private System.Windows.Forms.TextBox textBox1;
		TcpListener listner;
		/// <summary>
		/// Most recently accepted client, also replaced by the scanning connection; restartServer
		/// and the tray Close item close it.
		/// </summary>
		TcpClient client;
		Thread ListenThread;
		delegate void AddTextDelegate(String strText);
		delegate void ClearTextDelegate();
		
		

		#region 스캐너관련 전역 변수선언 및 DllImport ---------------------------

		/// <summary>
		/// Scanner device wrapper, created in FrmMain_Load; its events drive logging and the
		/// scan-result reply.
		/// </summary>
		wsdef m_ws;
		/// <summary>
		/// Device configuration file, resolved relative to the working directory.
		/// </summary>
		string WS_CFG = ".\\wsdef.ini";

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		private string m_product = "";    //*!!!* Load from configuration file (wsdef.ini) by calling product method.

		/// <summary>
		/// Per-product options read from the product's section of WS_CFG; the defaults given in
		/// FrmMain_Load apply when a key is absent.
		/// </summary>
		private string support_dpis = "";
		private bool support_gray = true;
		private int support_side = 0x3;
		private string entern_image = "";

		#endregion

		/// <summary>
		/// Base URL of the web server. It is the prefix of the upload target and also the only
		/// Origin a browser handshake may carry.
		/// </summary>
		private string _serverHost = "http://demo.mibelor.example";
		private string _serverUploadRouter = "/adm/scaner_fopen.php";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpen;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClose;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelhidden;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnSettings;


		public FrmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public void fileTest()
		{
		}

		/// <summary>
		/// Order matters here: settings are read first so port is known, and the device is opened
		/// before the listener thread starts. Any device failure exits before a socket is opened.
		/// </summary>
		private void FrmMain_Load(object sender, System.EventArgs e)
		{
			IniFile ini = new IniFile();
			string configPath = "setting.ini";
			if (File.Exists(configPath))
			{
				ini.Load(configPath, false);
				// When the file exists its values replace the defaults; when it is missing the
				// defaults are written out, so the settings dialog finds them later.
				_serverHost = ini["server"]["host"].ToString();
				port = ini["client"]["port"].ToInt(0);
			}
			else { 
				ini["server"]["host"] = _serverHost;
				ini["client"]["port"] = port;
				ini.Save(configPath, FileMode.Create);
			}

			#region 스캐너 초기화 및 여러 부분 초기화
			//#1. Read information of device from configuration file by using product method.
			m_product = Win32.GetIniString("INIT", "PRODUCT", WS_CFG, "");
			// An empty PRODUCT means WS_CFG or its INIT/PRODUCT key could not be read. Every later
			// key comes from that product's section, so the app warns and exits.
			if (m_product == "")
			{
				string Str_EMsg;
				Str_EMsg = String.Format("not found configuration information.\n{0}", WS_CFG);
                System.Windows.Forms.MessageBox.Show(this, Str_EMsg, "Execution error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Application.Exit();
                return;
			}
			support_dpis = Win32.GetIniString(m_product, "SUPPORT_DPI", WS_CFG, "");
			// Gray support stays on unless the key is exactly "0"; scan sides default to 3 when
			// the key is absent.
			support_gray = (Win32.GetIniString(m_product, "SUPPORT_GRAY", WS_CFG, "1") != "0");
			support_side = (int) Win32.GetPrivateProfileInt(m_product, "SCANSIDES", 3, WS_CFG);
			entern_image = Win32.GetIniString(m_product, "OTHER_IMAGE", WS_CFG, "NONE");

			//#2. Select product to need main device.
			m_ws = new wsdef(".", "wsdef.ini");
			// StateChange is the handler that answers the WebSocket client; DeviceChanged only
			// logs the device's online state.
			m_ws.DeviceChanged += new System.EventHandler<DeviceChangeArgs>(Meta_DeviceChange);
			m_ws.StateChange += new System.EventHandler<StateChangeArgs>(m_ws_StateChange);

			#endregion

			#region 스캐너 연결
			//#3. Initialize WSDEF.DLL
			int watiResult = m_ws.WsOpen(this.Handle);
			// A nonzero WsOpen result is shown as a driver load error, and the app exits.
			if (watiResult != 0)
			{
				MessageBox.Show(string.Format("Driver Load Error ({0})", watiResult), "WsDef Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Application.Exit();
				return;
			}
			#endregion

			// The listener runs on its own thread, and StartServer returns once the first accept
			// is queued.
			ListenThread = new Thread(new ThreadStart(StartServer));
			ListenThread.Start();

		}

		/// <summary>
		/// Tears down the listen thread, the listener and the current client, then starts a fresh
		/// StartServer thread that reads addr and port again.
		/// </summary>
		public void restartServer()
		{
			if (ListenThread != null)
			{
				ListenThread.Abort();
			}
			if (listner != null)
			{
				listner.Stop();
				listner = null;
			}
			if (client != null)
			{
				client.Close();
				client = null;
			}

			ListenThread = new Thread(new ThreadStart(StartServer));
			ListenThread.Start();

		}

		public void StartServer()
		{


			// Invoke marshals log text onto the UI thread, because this method runs on
			// ListenThread.
			AddTextDelegate textBoxEventTest = new AddTextDelegate(textBox1.AppendText);

			try
			{
				// A bind failure, such as a port already in use, surfaces as SocketException and
				// is only logged; no accept is queued then.
				listner = new TcpListener(IPAddress.Parse(addr), port);
				listner.Start();

				this.Invoke(textBoxEventTest, new object[] { "웹소켓 서버를 오픈하도록 합니다(" + IPAddress.Parse(addr) + ":" + port.ToString() +")." + Environment.NewLine });
				// The accept completes on a thread-pool callback, and OnServerConnect re-arms it
				// for each later client.
				listner.BeginAcceptTcpClient(new AsyncCallback(OnServerConnect), null);
				this.Invoke(textBoxEventTest, new object[] { "클라이언트와의 접속을 기다립니다." + Environment.NewLine });
			}
			catch (System.Net.Sockets.SocketException se)
			{
				this.Invoke(textBoxEventTest, new object[] { "StartServer::SocketException: " + se });
			}
			catch (Exception ex)
			{
				this.Invoke(textBoxEventTest, new object[] { "StartServer::Exception: " + ex });
			}

		}

		/// <summary>
		/// Handles one accepted socket. It clears the log, records the socket as client, and queues
		/// the next accept before reading, so other sockets are not held up. The first read's state
		/// is a (client, buffer) Tuple that each later callback unpacks through EndRead.
		/// </summary>
		private void OnServerConnect(IAsyncResult ar)
		{
			AddTextDelegate textBoxEventTest = new AddTextDelegate(textBox1.AppendText);

			try
			{
				ClearTextDelegate dg = new ClearTextDelegate(textBox1.Clear);
				this.Invoke(dg);

				TcpClient client = this.client = listner.EndAcceptTcpClient(ar);

				this.Invoke(textBoxEventTest, new object[] { "한 클라이언트가 접속했습니다." + Environment.NewLine });

				//무한응답대기. 일해야 한다. 몇개가 몰리건 일하리라.- 퇴근?
				listner.BeginAcceptTcpClient(new AsyncCallback(OnServerConnect), null);

				// 접속마다 자신의 client와 버퍼를 씀
				byte[] readBuffer = new byte[500000];
				// onAcceptReader parses only what this first read returns as the upgrade request;
				// one read takes at most 500000 bytes.
				client.GetStream().BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(onAcceptReader), Tuple.Create(client, readBuffer));
			}
			catch (Exception ex)
			{
				this.Invoke(textBoxEventTest, new object[] { "OnServerConnect::Exception: " + ex });
			}

		}

		/// <summary>
		/// Completes the HTTP upgrade. It checks the request line and Origin, derives
		/// Sec-WebSocket-Accept, writes the 101 response synchronously, then hands the same state
		/// to onEchoReader for framed messages.
		/// </summary>
		private void onAcceptReader(IAsyncResult ar)
		{
			AddTextDelegate textBoxEventTest = new AddTextDelegate(textBox1.AppendText);

			int readBytes = EndRead(ar, out TcpClient client, out NetworkStream clientStream, out byte[] readBuffer);

			// Zero means the peer closed; -1 comes from EndRead when the socket is already
			// unusable.
			if (readBytes <= 0)
			{
				this.Invoke(textBoxEventTest, new object[] { "접속이 끊어졌습니다." + Environment.NewLine });
				client.Close();
				return;
			}

			string acceptedText = Encoding.UTF8.GetString(readBuffer, 0, readBytes);

			this.Invoke(textBoxEventTest, new object[] { string.Format("받은 메시지:{0}", acceptedText + Environment.NewLine) });

			// 브라우저가 보낸 Origin은 설정된 서버(host)의 페이지만 받음
			string origin = new Regex("\r\nOrigin: (.*)", RegexOptions.IgnoreCase).Match(acceptedText).Groups[1].Value.Trim();
			// Rejects a request that does not start with GET, OPTIONS or POST. It also rejects any
			// Origin that differs, ignoring case, from _serverHost with trailing slashes removed,
			// so a host saved with a trailing slash still matches. A request with no Origin header
			// passes.
			if ((new Regex("^GET").IsMatch(acceptedText) || new Regex("^OPTIONS").IsMatch(acceptedText) || new Regex("^POST").IsMatch(acceptedText)) == false
				|| (origin != "" && string.Compare(origin, _serverHost.TrimEnd('/'), true) != 0))
			{
				this.Invoke(textBoxEventTest, new object[] { "잘못된 접속 입니다." + Environment.NewLine });
				client.Close();
				return;
			}
			//받은 개행 문자를 모두 제거 한 문자를 가져 옴
			string input = new Regex("Sec-WebSocket-Key: (.*)").Match(acceptedText).Groups[1].Value.Trim();

			var SHA = SHA1.Create();

			// The accept value is Base64 of SHA-1 over the client key joined to the protocol's
			// fixed GUID; the browser recomputes it and drops the connection on mismatch.
			byte[] sha1Code = SHA.ComputeHash(Encoding.UTF8.GetBytes(input + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"));

			string msg = "HTTP/1.1 101 Switching Protocols\r\n" +
			"Connection: Upgrade\r\n" +
			"Upgrade: websocket\r\n" +
			"Sec-WebSocket-Accept: " + Convert.ToBase64String(sha1Code) + "\r\n\r\n";

			this.Invoke(textBoxEventTest, new object[] { string.Format("보낸 메시지:{0}", msg + Environment.NewLine) });

			byte[] sendBuffer = Encoding.UTF8.GetBytes(msg);

			clientStream.Write(sendBuffer, 0, sendBuffer.Length);

			// ar.AsyncState is passed on unchanged, so the same client and buffer Tuple follows
			// the connection.
			clientStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(onEchoReader), ar.AsyncState);

		}

		/// <summary>
		/// Reads one client frame per call. It either starts a scan or answers with an error frame
		/// and reads again. After a scan, reading resumes from m_ws_StateChange instead.
		/// </summary>
		private void onEchoReader(IAsyncResult ar)
		{
			AddTextDelegate textBoxEventTest = new AddTextDelegate(textBox1.AppendText);

			int readBytes = EndRead(ar, out TcpClient client, out NetworkStream clientStream, out byte[] readBuffer);

			// A 6-byte read, which is 2 header bytes plus 4 mask bytes with no payload, is taken
			// as a close request.
			if (readBytes == 6)
			{
				this.Invoke(textBoxEventTest, new object[] { "접속 해제 요청이 와 접속을 종료합니다." + Environment.NewLine });
				client.Close();
				return;
			}
			if (readBytes <= 0)
			{
				this.Invoke(textBoxEventTest, new object[] { "접속이 끊어졌습니다." + Environment.NewLine });
				client.Close();
				return;
			}

			// BitArray index 7 of a single byte is its high bit, the mask flag, and the rest of
			// the byte is the length. Example: 0x84 is 132, masked, so the length is 132 - 128 =
			// 4.
			BitArray SecByte = new BitArray(new byte[] { readBuffer[1] });

			int length = readBuffer[1];

			// Bytes 2 to 5 are the mask key, and the payload starts at offset 6.
			byte[] key = new byte[] { readBuffer[2], readBuffer[3], readBuffer[4], readBuffer[5] };

			if (SecByte.Get(7))
			{
				this.Invoke(textBoxEventTest, new object[] { "마스킹 되어 있습니다." + Environment.NewLine });
				length -= 128;
			}
			else
			{
				this.Invoke(textBoxEventTest, new object[] { "마스킹 되어 있지 않습니다." + Environment.NewLine });
			}

			this.Invoke(textBoxEventTest, new object[] { string.Format("받은 데이터 길이 비트 : {0}", length + Environment.NewLine) });
			this.Invoke(textBoxEventTest, new object[] { string.Format("받은 데이터 길이 : {0}", readBytes + Environment.NewLine) });

			byte[] recvCode = new byte[length];
			for (int i = 0; i < length; i++)
			{
				// Unmasking XORs each payload byte with key byte i % 4, so payload byte 4 reuses
				// key[0].
				recvCode[i] = (byte)(readBuffer[i + 6] ^ key[i % 4]);
			}

			string received_message = Encoding.UTF8.GetString(recvCode, 0, length);


			this.Invoke(textBoxEventTest, new object[] { string.Format("받은 메시지:{0}", received_message + Environment.NewLine) });

			// 마스킹을 풉니다.

			string command = "";
			// The command is the text before the first _EOF_ marker: "scan_EOF_x" yields "scan",
			// and an empty message leaves command empty.
			if (received_message.Length > 0)
			{
				command = received_message.Split(new string[] { "_EOF_" }, StringSplitOptions.None)[0];
			}
			//받은 메세지가 scan이면 
			if (command == "scan")
			{
				// 스캔 결과는 스캔을 요청한 접속으로 보냄
				this.client = client;
				// These fields route the asynchronous scan result back to this connection. They
				// must be assigned before SendCommand, because the StateChange reply reads them.
				this.clientStream = clientStream;
				this.readBuffer = readBuffer;
				// No read is queued here; m_ws_StateChange queues the next one once the scan ends.
				SendCommand("#AA");
			}
			else
			{
				this.Invoke(textBoxEventTest, new object[] { "else 메시지 보내기" });

				// Any other command gets a JSON failure reply, and the connection keeps reading.
				string jsMsg = "{\"result\":\"false\",\"error\":\"파라미터가 잘못되었습니다.\"}";
				byte[] bytes = Encoding.UTF8.GetBytes(jsMsg);

				List<byte> sendbuffer = new List<byte>();
				// BitArray bit 0 is the lowest bit, so setting bits 0 and 7 gives 0x81, the
				// final-frame flag plus the text opcode. The next byte is the unmasked payload
				// length, written as a single byte.
				var myArray = new BitArray(new bool[] { true, false, false, false, false, false, false, true });
				var myByte = new Byte[1];
				myArray.CopyTo(myByte, 0);
				sendbuffer.Add(myByte[0]);
				sendbuffer.Add((byte)bytes.Length);
				sendbuffer.AddRange(bytes);
				this.Invoke(textBoxEventTest, new object[] { string.Format("보낸 메시지:\n{0}", jsMsg) });
				clientStream.Write(sendbuffer.ToArray(), 0, sendbuffer.Count);
				this.Invoke(textBoxEventTest, new object[] { string.Format("보낸 메시지 길이:{0}            ", sendbuffer.Count) });
				clientStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(onEchoReader), ar.AsyncState);
			}
		}

		// 접속의 client, stream, 버퍼를 꺼내고 읽기를 끝냄. 접속이 끊기거나 닫혀 읽지 못하면 -1
		private int EndRead(IAsyncResult ar, out TcpClient client, out NetworkStream clientStream, out byte[] readBuffer)
		{
			// AsyncState must be the (client, buffer) Tuple built in OnServerConnect or
			// m_ws_StateChange; the cast runs outside the try.
			Tuple<TcpClient, byte[]> connection = (Tuple<TcpClient, byte[]>)ar.AsyncState;
			client = connection.Item1;
			readBuffer = connection.Item2;
			clientStream = null;
			try
			{
				// clientStream stays null if GetStream itself throws, so callers use it only after
				// checking readBytes.
				clientStream = client.GetStream();
				return clientStream.EndRead(ar);
			}
			catch (Exception)
			{
				return -1;
			}
		}



		/// <summary>
		/// Only a user close hides the window to the tray and cancels the close; Application.Exit
		/// and other reasons close normally.
		/// </summary>
		private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				notifyIcon.Visible = true;
				this.Hide();
				e.Cancel = true;
			}

		}

		private void notifyIcon_DoubleClick(object sender, EventArgs e)
		{
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}

		private void toolStripMenuItemOpen_Click(object sender, EventArgs e)
		{
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}

		/// <summary>
		/// Stops the listener, closes the last client and aborts the listen thread before exiting;
		/// failures are shown in a message box.
		/// </summary>
		private void toolStripMenuItemClose_Click(object sender, EventArgs e)
		{
			try
			{
				if (listner != null)
				{
					listner.Stop();
				}
				if (client != null)
				{
					client.Close();
				}
				if (ListenThread != null)
				{
					ListenThread.Abort();
				}
				Application.Exit();
			}
			catch (ObjectDisposedException om)
			{
				MessageBox.Show(om.ToString());
			}
			catch (Exception es)
			{
				MessageBox.Show(es.ToString());
			}
		}

		#region 스캔/전역 함수 ---------------------------



		/// <summary>
		/// When the device comes online, sends #GV and shows its response, minus the 4-character
		/// prefix, in place of the log text.
		/// </summary>
		private void Meta_DeviceChange(Object sender, DeviceChangeArgs e)
		{
			if (e.IsOnline == true)
			{
				string strResp;

				//Get Manufacturer
				string Command = "#GV";
				SendCommand(Command, out strResp);
				textBox1.Text = GetResponseData(strResp);
				
				DisplayResponse("Connection", 0);
			}
			else
			{
				DisplayResponse("Disconnection", 0);
			}
		}

		/// <summary>
		/// Raised by the device. The body runs on the UI thread through BeginInvoke, so it can
		/// touch textBox1 and the shared connection fields directly. SS_SCANED saves, uploads,
		/// replies and resumes reading. Cancel, timeout and error reply false and also resume
		/// reading.
		/// </summary>
		private void m_ws_StateChange(Object sender, StateChangeArgs e)
		{

			this.BeginInvoke(new MethodInvoker(() =>
			{
				DisplayResponse(Enum.GetName(typeof(ScanScate), e.State), 0);
				switch (e.State)
				{
					case ScanScate.SS_READY:
						{
							textBox1.AppendText("Please insert your ID card" + Environment.NewLine);

						}
						break;
					case ScanScate.SS_SCANED:
						{
							textBox1.AppendText("Scan Success" + Environment.NewLine);

							string filedir = string.Format("{0}\\img", System.Windows.Forms.Application.StartupPath);
							// The name is IMG plus a 12-digit yyMMddHHmmss stamp, and SaveImage
							// appends _0, _1 and _2 with .jpg.
							string filename = string.Format("IMG{0:yyMMddHHmmss}", DateTime.Now);
							string filenamepath = string.Format("{0}\\{1}", filedir, filename);
							// 그래서 이미지 파일을 저장하는 코드
							SaveImage("#FS", filedir, filename);
							// 위에 보시면 0 1 2만 저장됨. 0이 앞면인듯
							textBox1.AppendText("Save Image");

							textBox1.AppendText("웹 서버로 파일업로드(" + _serverHost + _serverUploadRouter + ")" + Environment.NewLine);
							// 서버에 파일 저장처리.					
							WebClient wc = new WebClient();
							string uploadHost = _serverHost + _serverUploadRouter;
								
							// 파일 0번과 1번을 읽어 완전한 이미비로 form으로 변환해서 웹호출
							textBox1.AppendText("파라미터생성"  + Environment.NewLine);
							Dictionary<string, object> postParameters = new Dictionary<string, object>();
							// 앞면이미지
							byte[] fileoutput = wc.DownloadData(filenamepath + "_0.jpg");
							// WebClient reads the saved local files as bytes. Side 0 goes up as
							// file_face and side 1 as file_back, while side 2 is saved but not
							// uploaded.
							postParameters.Add("file_face_name", filename + "_0.jpg");
							postParameters.Add("file_face", new HttpFormUpload.FileParameter(fileoutput, Path.GetFileName(filenamepath + "_0.jpg"), "image/jpeg"));
							// 반대면 이미지
							fileoutput = wc.DownloadData(filenamepath + "_1.jpg");
							postParameters.Add("file_back_name", filename + "_1.jpg");
							postParameters.Add("file_back", new HttpFormUpload.FileParameter(fileoutput, Path.GetFileName(filenamepath + "_1.jpg"), "image/jpeg"));
							string password = "UPLOAD_PASSWORD_PLACEHOLDER";

							// 서버가 실패로 답하거나 닿지 않으면 실패를 알림
							bool uploaded;
							try
							{
								// Any response without a "result" of false counts as success; a
								// WebException counts as failure and is logged.
								HttpWebResponse sendResponse = HttpFormUpload.MultipartFormDataPost(uploadHost, password, postParameters);
								StreamReader stream = new StreamReader(sendResponse.GetResponseStream());
								string responseJson = stream.ReadToEnd();
								sendResponse.Close();
								uploaded = !new Regex("\"result\"\\s*:\\s*\"?false").IsMatch(responseJson);
							}
							catch (WebException we)
							{
								textBox1.AppendText(we.Message + Environment.NewLine);
								uploaded = false;
							}

							// The success reply echoes both uploaded file names; the failure reply
							// carries an error message.
							string jsMsg = uploaded ? "{\"result\":\"true\",\"file_face_name\":\"" + filename + "_0.jpg\",\"file_back_name\":\"" + filename + "_1.jpg\"}"
								: "{\"result\":\"false\",\"error\":\"파일 업로드에 실패했습니다.\"}";
							byte[] bytes = Encoding.UTF8.GetBytes(jsMsg);

							List<byte> sendbuffer = new List<byte>();
							var myArray = new BitArray(new bool[] { true, false, false, false, false, false, false, true });
							var myByte = new Byte[1];
							myArray.CopyTo(myByte, 0);
							sendbuffer.Add(myByte[0]);
							sendbuffer.Add((byte)bytes.Length);
							sendbuffer.AddRange(bytes);

							textBox1.AppendText(string.Format("보낸 메시지:\n{0}" , jsMsg));
							// Written to the stored scanning stream rather than to the socket of
							// the last accept.
							clientStream.Write(sendbuffer.ToArray(), 0, sendbuffer.Count);
							textBox1.AppendText(string.Format("보낸 메시지 길이:{0}            ", sendbuffer.Count));
							// All three images are deleted after the reply, whether or not the
							// upload succeeded.
							FileInfo fi = new FileInfo(filenamepath + "_0.jpg");
							if (fi.Exists)
							{
								fi.Delete();
							}
							fi = new FileInfo(filenamepath + "_1.jpg");
							if (fi.Exists)
							{
								fi.Delete();
							}
							fi = new FileInfo(filenamepath + "_2.jpg");
							if (fi.Exists)
							{
								fi.Delete();
							}

							// Restarts onEchoReader with a Tuple built from the stored client and
							// buffer fields.
							clientStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(onEchoReader), Tuple.Create(client, readBuffer));
						}
						break;
					case ScanScate.SS_CANCEL:
					case ScanScate.SS_TIMEOUT:
					case ScanScate.SS_ERROR:
						{
							// 스캔이 끝나지 못해도 실패를 알리고 다음 명령을 읽음
							byte[] bytes = Encoding.UTF8.GetBytes("{\"result\":\"false\",\"error\":\"" + e.State + "\"}");
							// 0x81 is the same final text-frame header built bit by bit above, and
							// e.State formats as its enum name.
							List<byte> sendbuffer = new List<byte> { 0x81, (byte)bytes.Length };
							sendbuffer.AddRange(bytes);
							clientStream.Write(sendbuffer.ToArray(), 0, sendbuffer.Count);
							clientStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(onEchoReader), Tuple.Create(client, readBuffer));
						}
						break;
				}
			}));
		}

		/// <summary>
		/// Toggles the height between 560, which shows textBox1 placed at y 170, and 180, which
		/// cuts it off.
		/// </summary>
		private void labelhidden_DoubleClick(object sender, EventArgs e)
		{
			if (this.Size.Height < 560)
			{
				this.Size = new System.Drawing.Size(466, 560);
			}
			else
			{
				this.Size = new System.Drawing.Size(466, 180);
			}


		}

		/// <summary>
		/// Settings are read only in FrmMain_Load, so after a save the message loop ends and the
		/// app must be started again.
		/// </summary>
		private void btnSettings_Click(object sender, EventArgs e)
		{
			frmSettings frmSettings = new frmSettings();
			frmSettings.StartPosition = FormStartPosition.CenterParent;

			if (frmSettings.ShowDialog(this) == DialogResult.OK) {
				System.Windows.Forms.MessageBox.Show("서버주소가 변경되었습니다.\r프로그램을 다시 실행시켜 주세요");
				Application.ExitThread();
			}

		}

		#endregion
		#region 스캐너 명령어

		/// <summary>
		/// Drops the first four characters of a device response; a string shorter than that throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private string GetResponseData(string resp)
		{
			return resp.Substring(4);
		}

		private int SendCommand(string command)
		{
			string strResp;
			return SendCommand(command, out strResp);
		}

		/// <summary>
		/// Sends one device command and logs both the command and its response. The return is
		/// WsCommand's code, and callers treat 0 as success.
		/// </summary>
		private int SendCommand(string command, out string response)
		{
			int readBytes = 0;

			DisplayResponse(command, 1);

			int ReturnValue = m_ws.WsCommand(command, out response, out readBytes);

			DisplayResponse("    " + response, ((ReturnValue == 0) ? 2 : 3), ReturnValue);

			DisplayResultMeta(command, response, readBytes);

			return ReturnValue;
		}

		/// <summary>
		/// Appends one line through Invoke, so device and socket threads can call it as well as the
		/// UI thread.
		/// </summary>
		private void DisplayResponse(string response, int mode, int returnvalue = 0)
		{
			AddTextDelegate textBoxEventTest = new AddTextDelegate(textBox1.AppendText);
			
			this.Invoke(textBoxEventTest, new object[] { response + Environment.NewLine });
		}

		private void DisplayResultMeta(string command, string rsp, int readbytes)
		{
			if (rsp.StartsWith("#PGB"))
			{
			}

		}

		/// <summary>
		/// Creates the folder if needed, then sends cmd with a side index and full path for each
		/// side. For #FS and the name N this gives #FS0,dir\N_0.jpg, then the same for sides 1 and
		/// 2.
		/// </summary>
		private void SaveImage(string cmd, string directoryname, string filename)
		{

			if (!Directory.Exists(directoryname))
			{
				Directory.CreateDirectory(directoryname);
			}


			SendCommand(cmd + "0," + directoryname + "\\" + filename + "_0.jpg");
			SendCommand(cmd + "1," + directoryname + "\\" + filename + "_1.jpg");
			SendCommand(cmd + "2," + directoryname + "\\" + filename + "_2.jpg");
		}
		#endregion

		#region Clean up any resources being used.
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion


		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemClose = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelhidden = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.btnSettings = new System.Windows.Forms.Button();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(12, 170);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(424, 348);
			this.textBox1.TabIndex = 0;
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "새봄 신분증 스캔 드라이버 V1.0";
			this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpen,
            this.toolStripMenuItemClose});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(99, 48);
			// 
			// toolStripMenuItemOpen
			// 
			this.toolStripMenuItemOpen.Name = "toolStripMenuItemOpen";
			this.toolStripMenuItemOpen.Size = new System.Drawing.Size(98, 22);
			this.toolStripMenuItemOpen.Text = "열기";
			this.toolStripMenuItemOpen.Click += new System.EventHandler(this.toolStripMenuItemOpen_Click);
			// 
			// toolStripMenuItemClose
			// 
			this.toolStripMenuItemClose.Name = "toolStripMenuItemClose";
			this.toolStripMenuItemClose.Size = new System.Drawing.Size(98, 22);
			this.toolStripMenuItemClose.Text = "종료";
			this.toolStripMenuItemClose.Click += new System.EventHandler(this.toolStripMenuItemClose_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("굴림", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
			this.label1.Location = new System.Drawing.Point(103, 29);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(237, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "새봄 신분증 스캔 드라이버";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
			this.label3.Location = new System.Drawing.Point(67, 99);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(335, 29);
			this.label3.TabIndex = 3;
			this.label3.Text = "Copyright 2020. valnerex all rights reserved.";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelhidden
			// 
			this.labelhidden.Font = new System.Drawing.Font("굴림", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
			this.labelhidden.Location = new System.Drawing.Point(225, 69);
			this.labelhidden.Name = "labelhidden";
			this.labelhidden.Size = new System.Drawing.Size(37, 19);
			this.labelhidden.TabIndex = 4;
			this.labelhidden.Text = "1.0";
			this.labelhidden.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelhidden.DoubleClick += new System.EventHandler(this.labelhidden_DoubleClick);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("굴림", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
			this.label5.Location = new System.Drawing.Point(69, 69);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(157, 19);
			this.label5.TabIndex = 5;
			this.label5.Text = "버전";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnSettings
			// 
			this.btnSettings.Location = new System.Drawing.Point(387, 8);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(55, 30);
			this.btnSettings.TabIndex = 6;
			this.btnSettings.Text = "설정";
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// FrmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.ClientSize = new System.Drawing.Size(450, 141);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.labelhidden);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FrmMain";
			this.Text = "새봄 신분증 스캔 드라이버 V1.0";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
			this.Load += new System.EventHandler(this.FrmMain_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}


}
