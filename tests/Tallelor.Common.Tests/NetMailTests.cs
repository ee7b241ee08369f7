/*
 * Starts a Python aiosmtpd server on local port 25 that writes each message into a Maildir under a
 * temp folder, sends HTML mail through NetMail, and checks the headers and the gb2312
 * quoted-printable body. After the server is killed, the same send must return false instead of
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tallelor.Common.Tests
{
	public class NetMailTests
	{
		[Fact]
		public void SendsHtmlMailThroughSmtpServerAndFailsWithoutOne()
		{
			string box = Path.Combine(Path.GetTempPath(), "tallelor-mail-" + Guid.NewGuid().ToString("N"));
			var server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				"-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + box) { UseShellExecute = false });
			try
			{
				WaitForPort(25);
				Assert.True(NetMail.sendMail("hr@example.com", "tom@example.com", "面试通知", "<b>明天九点面试</b>", "127.0.0.1", "hr", "secret"));

				// Maildir puts newly delivered messages in "new"; the test reads the first file it
				// finds there.
				string message = File.ReadAllText(Directory.GetFiles(Path.Combine(box, "new"))[0]);
				Assert.Contains("From: hr@example.com", message);
				Assert.Contains("To: tom@example.com", message);
				string decoded = DecodeGb2312(message);
				Assert.Contains("Subject: 面试通知", decoded);
				Assert.Contains("<b>明天九点面试</b>", decoded);
			}
			finally
			{
				server.Kill();
				server.WaitForExit();
			}
			Assert.False(NetMail.sendMail("hr@example.com", "tom@example.com", "面试通知", "<b>x</b>", "127.0.0.1", "hr", "secret"));
		}

		static void WaitForPort(int port)
		{
			// Makes up to 100 attempts 100 ms apart and then returns without error, so a server
			// that never starts shows up as a failed send.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// 解开quoted-printable与主题中的=?gb2312?Q?...?=编码
		/// </summary>
		static string DecodeGb2312(string message)
		{
			// Drops soft line breaks and encoded-word markers, then turns each upper-case =XX into
			// the char with that code, e.g. "=B1" gives char 0xB1. Code page 28591 maps those
			// chars back to the same bytes before they are decoded as gb2312.
			string bytes = Regex.Replace(message.Replace("=\r\n", "").Replace("=\n", "").Replace("=?gb2312?Q?", "").Replace("?=", ""),
				"=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
			return Encoding.GetEncoding("gb2312").GetString(Encoding.GetEncoding(28591).GetBytes(bytes));
		}
	}
}
