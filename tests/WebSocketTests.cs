/*
 * Drives the program end to end over its WebSocket port with Page, uploading to one PHP server
 * that IClassFixture shares across the class. The tests cover the handshake and origin check, and
 * a scan whose two images are uploaded and then removed locally. They also cover a refused upload,
 * wrong commands, two pages at once, reset and close-frame disconnects, and a server restart.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace DalriFen.Tests
{
	public class WebSocketTests : IClassFixture<UploadServer>
	{
		readonly UploadServer upload;

		public WebSocketTests(UploadServer upload)
		{
			this.upload = upload;
		}

		[Fact]
		public void Handshake_AcceptsTheKey_AndClosesOtherRequests()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			{
				using (Page page = new Page(port))
				{
					string answer = page.Handshake();
					Assert.StartsWith("HTTP/1.1 101 Switching Protocols\r\n", answer);
					// This accept value is what the WebSocket standard derives from the fixed key
					// Handshake sends.
					Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", answer);
				}
				using (Page page = new Page(port))
				{
					// A frame without a handshake first gets the connection closed and a log line.
					page.Frame(1, "hello");
					Assert.True(page.Closed());
				}
				app.WaitForLog("잘못된 접속 입니다.");
				using (Page page = new Page(port))
				{
					// An Origin equal to the configured upload host is accepted.
					Assert.StartsWith("HTTP/1.1 101", page.Handshake(upload.Host));
				}
				using (Page page = new Page(port))
				{
					// Any other origin gets no answer at all, so the read returns an empty string.
					Assert.Equal("", page.Handshake("http://other.example"));
				}
			}
		}

		[Fact]
		public void Scan_UploadsBothSides_AndAnswersTheirNames()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			using (Page page = new Page(port))
			{
				page.Handshake();
				// The answer names the face and back images: IMG, 12 digits, then _0 or _1.
				Match answer = Regex.Match(page.Ask("scan_EOF_"),
					"^\\{\"result\":\"true\",\"file_face_name\":\"(IMG\\d{12}_0\\.jpg)\",\"file_back_name\":\"(IMG\\d{12}_1\\.jpg)\"\\}$");
				Assert.True(answer.Success);
				app.WaitForLog("Please insert your ID card");
				string img = Path.Combine(Application.StartupPath, "img");
				foreach (int side in new[] { 1, 2 })
				{
					string name = answer.Groups[side].Value;
					// Each named image must reach the upload folder and be gone from the program's
					// img folder.
					Assert.True(File.Exists(Path.Combine(upload.Stored, name)), name + " uploaded");
					Assert.False(File.Exists(Path.Combine(img, name)), name + " deleted");
				}
				// A third image with the _2 suffix must not be left behind either.
				Assert.False(File.Exists(Path.Combine(img, answer.Groups[1].Value.Replace("_0.", "_2."))), "the third image deleted");
			}
		}

		[Fact]
		public void Scan_WhenTheServerRefusesTheUpload_AnswersFalse()
		{
			int port;
			// This server refuses every upload, so the program answers false and nothing is
			// stored.
			using (UploadServer refusing = new UploadServer("another password"))
			using (App app = App.Listening(refusing.Host, out port))
			using (Page page = new Page(port))
			{
				page.Handshake();
				Assert.StartsWith("{\"result\":\"false\"", page.Ask("scan_EOF_"));
				Assert.Empty(Directory.GetFiles(refusing.Stored));
			}
		}

		[Fact]
		public void WrongCommand_AnswersError_AndTheNextCommandIsRead()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			using (Page page = new Page(port))
			{
				page.Handshake();
				Assert.Equal("{\"result\":\"false\",\"error\":\"파라미터가 잘못되었습니다.\"}", page.Ask("hello"));
				// After an error answer, the same connection still takes a valid command.
				Assert.StartsWith("{\"result\":\"true\"", page.Ask("scan_EOF_"));
				// a command whose length is even
				Assert.StartsWith("{\"result\":\"true\"", page.Ask("scan"));
			}
		}

		[Fact]
		public void TwoPages_EachGetsItsOwnAnswer()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			using (Page first = new Page(port))
			using (Page second = new Page(port))
			{
				first.Handshake();
				second.Handshake();
				// Answers go to the asking page: the first page gets the error, the second the
				// scan result.
				Assert.StartsWith("{\"result\":\"false\"", first.Ask("hello"));
				Assert.StartsWith("{\"result\":\"true\"", second.Ask("scan_EOF_"));
			}
		}

		[Fact]
		public void APageThatResets_LeavesTheProgramRunning()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			{
				Page gone = new Page(port);
				gone.Handshake();
				// The reset page is never disposed; the log line shows the drop was noticed, and
				// the next page must still be served.
				gone.Reset();
				app.WaitForLog("접속이 끊어졌습니다.");
				using (Page page = new Page(port))
				{
					page.Handshake();
					Assert.StartsWith("{\"result\":\"false\"", page.Ask("hello"));
				}
			}
		}

		[Fact]
		public void CloseFrame_ClosesTheConnection_AndANewPageConnects()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			{
				Page.Leave(app, port);
				using (Page page = new Page(port))
				{
					Assert.StartsWith("HTTP/1.1 101", page.Handshake());
				}
			}
		}

		[Fact]
		public void RestartServer_TakesNewPages()
		{
			int port;
			using (App app = App.Listening(upload.Host, out port))
			{
				FrmMain main = (FrmMain)app.Form;
				// restartServer runs on the form's thread through Ui.
				app.Ui(() => { main.restartServer(); return 0; });
				// Retries until a handshake succeeds, since the listener may not be back yet; a
				// refused connection counts as not yet.
				App.Wait(() =>
				{
					try
					{
						using (Page page = new Page(port))
						{
							return page.Handshake().StartsWith("HTTP/1.1 101");
						}
					}
					catch (System.Net.Sockets.SocketException)
					{
						return false;
					}
				}, "a page after the restart");
			}
		}
	}
}
