/*
 * Builds a multipart/form-data body in memory from a dictionary of fields and files, always adding
 * the password as one more field, then POSTs it and returns the server's response. A value that is
 * a FileParameter becomes a file part carrying its raw bytes; any other value is written as text
 * from its string form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace DalriFen
{
	/// <summary>
	/// multipart/form-data 로 필드와 파일을 웹 서버에 POST 합니다.
	/// </summary>
	public static class HttpFormUpload
	{
		public class FileParameter
		{
			public byte[] File;
			public string FileName;
			public string ContentType;

			public FileParameter(byte[] file, string fileName, string contentType)
			{
				File = file;
				FileName = fileName;
				ContentType = contentType;
			}
		}

		public static HttpWebResponse MultipartFormDataPost(string url, string password, Dictionary<string, object> postParameters)
		{
			string boundary = "----------" + Guid.NewGuid().ToString("N");
			// Copying leaves the caller's dictionary unchanged; a "password" key already in it is
			// overwritten.
			Dictionary<string, object> parameters = new Dictionary<string, object>(postParameters);
			parameters["password"] = password;

			MemoryStream body = new MemoryStream();
			foreach (KeyValuePair<string, object> param in parameters)
			{
				FileParameter file = param.Value as FileParameter;
				string header = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + param.Key + "\"";
				// A null field value concatenates as an empty string, giving an empty part.
				header += (file == null)
					? "\r\n\r\n" + param.Value
					: "; filename=\"" + file.FileName + "\"\r\nContent-Type: " + file.ContentType + "\r\n\r\n";
				byte[] bytes = Encoding.UTF8.GetBytes(header);
				body.Write(bytes, 0, bytes.Length);
				if (file != null)
				{
					body.Write(file.File, 0, file.File.Length);
				}
				// Each part ends with CRLF before the next boundary line.
				body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
			}
			byte[] footer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
			body.Write(footer, 0, footer.Length);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			// The length is known only because the whole body was built first.
			request.ContentLength = body.Length;
			using (Stream requestStream = request.GetRequestStream())
			{
				body.WriteTo(requestStream);
			}
			return (HttpWebResponse)request.GetResponse();
		}
	}
}
