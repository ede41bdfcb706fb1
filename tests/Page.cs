/*
 * Plays a browser page against the program's WebSocket port over raw TCP. Handshake sends an
 * upgrade request and returns what one read yields. Frame writes one masked client frame, and Ask
 * sends a text frame and reads back one short server frame. Closed and Reset observe and cause the
 * two ways a connection ends.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DalriFen.Tests
{
	/// <summary>A web page's side of the WebSocket: masked client frames, as a browser sends them.</summary>
	public sealed class Page : IDisposable
	{
		readonly TcpClient tcp;
		readonly NetworkStream stream;

		public Page(int port)
		{
			tcp = new TcpClient("127.0.0.1", port);
			stream = tcp.GetStream();
			// Reads block at most 20 seconds, so a missing answer fails with an IOException
			// instead of hanging.
			stream.ReadTimeout = 20000;
		}

		/// <summary>A page connects, then leaves with a close frame; the program closes the connection.</summary>
		public static void Leave(App app, int port)
		{
			using (Page page = new Page(port))
			{
				page.Handshake();
				page.Frame(8, "");
				Xunit.Assert.True(page.Closed());
			}
			app.WaitForLog("접속 해제 요청이 와 접속을 종료합니다.");
		}

		public string Request(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			byte[] buffer = new byte[4096];
			// Takes only what one Read returns; 0 bytes gives an empty string, as when the peer
			// closed.
			return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
		}

		public string Handshake(string origin = null)
		{
			return Request("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
				(origin == null ? "" : "Origin: " + origin + "\r\n") +
				"Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
		}

		public void Frame(int opcode, string text)
		{
			byte[] payload = Encoding.UTF8.GetBytes(text);
			// Four bytes of a new GUID serve as the masking key.
			byte[] mask = Guid.NewGuid().ToByteArray();
			MemoryStream frame = new MemoryStream();
			frame.WriteByte((byte)(0x80 | opcode));
			// The length goes in the 7-bit field, so this form holds payloads of at most 125
			// bytes.
			frame.WriteByte((byte)(0x80 | payload.Length));
			frame.Write(mask, 0, 4);
			for (int i = 0; i < payload.Length; i++)
			{
				frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
			}
			frame.WriteTo(stream);
		}

		public string Ask(string text)
		{
			Frame(1, text);
			// The second header byte is used as the length, which holds for unmasked server frames
			// up to 125 bytes: header 0x81 0x20 reads 32 more bytes.
			byte[] payload = ReadExactly(ReadExactly(2)[1]);
			return Encoding.UTF8.GetString(payload);
		}

		byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			for (int read = 0; read < count; )
			{
				int n = stream.Read(buffer, read, count - read);
				if (n == 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
			return buffer;
		}

		public bool Closed()
		{
			try
			{
				// Zero bytes read and an IOException such as a reset both count as closed.
				return stream.Read(new byte[1], 0, 1) == 0;
			}
			catch (IOException)
			{
				return true;
			}
		}

		/// <summary>Drops the connection with a reset, as a crashed browser or a broken network does.</summary>
		public void Reset()
		{
			// Lingering with a zero timeout makes Close send a TCP reset instead of a normal
			// close.
			tcp.Client.LingerState = new LingerOption(true, 0);
			tcp.Client.Close();
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}
}
