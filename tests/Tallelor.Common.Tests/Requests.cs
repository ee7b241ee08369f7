/*
 * Sets HttpContext.Current to a hand-built request, so WebContext's static members read it as the
 * current request. One overload gives only a URL and query; the other goes through a
 * SimpleWorkerRequest subclass that adds headers, a client address and the /jobs application.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Tallelor.Common.Tests
{
	/// <summary>
	/// 测试用的当前请求: 只有地址与查询串的请求, 或带请求头与客户端地址的请求
	/// </summary>
	static class Requests
	{
		/// <summary>
		/// 只有地址与查询串的请求(没有表单、请求头和应用程序路径)
		/// </summary>
		public static void Open(string url, string query)
		{
			// The page is the text after the last slash, so a URL ending in "/" gives an empty
			// page name.
			string page = url.Substring(url.LastIndexOf('/') + 1);
			HttpContext.Current = new HttpContext(new HttpRequest(page, url, query), new HttpResponse(new StringWriter()));
		}

		/// <summary>
		/// 应用程序 /jobs 下带请求头的GET请求, 主机 www.example.com:8080
		/// </summary>
		public static void Open(string page, string query, string referer, string userAgent, string remoteAddress)
		{
			// Each call replaces the current context, so the tests that call it affect only what
			// runs after it.
			HttpContext.Current = new HttpContext(new HeaderRequest(page, query, referer, userAgent, remoteAddress));
		}

		class HeaderRequest : SimpleWorkerRequest
		{
			readonly string referer, userAgent, remoteAddress;

			public HeaderRequest(string page, string query, string referer, string userAgent, string remoteAddress)
				: base("/jobs", Path.GetTempPath(), page, query, new StringWriter())
			{
				this.referer = referer;
				this.userAgent = userAgent;
				this.remoteAddress = remoteAddress;
			}

			public override string GetHttpVerbName() { return "GET"; }
			public override string GetRemoteAddress() { return remoteAddress; }
			public override string GetServerName() { return "www.example.com"; }
			public override int GetLocalPort() { return 8080; }

			/// <summary>
			/// Only the Referer, User-Agent and Host headers get answers; every other known header
			/// reads as null, which is absent.
			/// </summary>
			public override string GetKnownRequestHeader(int index)
			{
				if (index == HeaderReferer)
					return referer;
				if (index == HeaderUserAgent)
					return userAgent;
				if (index == HeaderHost)
					return "www.example.com:8080";
				return null;
			}
		}
	}
}
