/*
 * Exercises WebContext's static helpers and its Current instance against fake requests from
 * Requests. They cover reading query values as text (with an optional SQL-character check) or as
 * numbers with defaults, and facts about the request and client. They also cover building and
 * trimming query strings and URLs, reading the signed-in user's id, name and type, and naming the
 * page, application and site area. Each test opens its own request first, because the helpers read
 * HttpContext.Current.
 */
using System;
using System.Security.Principal;
using System.Web;
using Xunit;

namespace Tallelor.Common.Tests
{
	public class WebContextTests
	{
		const string OldBrowser = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";

		[Fact]
		public void ReadsQueryTextAndRefusesSqlUnsafeText()
		{
			Requests.Open("http://example.com/jobs/list.aspx", "name=tom&q=1';drop table jobs--");

			Assert.Equal("tom", WebContext.GetQueryString("name", true));
			// With the check on, a value holding a quote, semicolon or comment marker is replaced
			// by "unsafe string"; without it the raw text comes back.
			Assert.Equal("unsafe string", WebContext.GetQueryString("q", true));
			Assert.Equal("1';drop table jobs--", WebContext.GetQueryString("q"));
			Assert.Equal("", WebContext.GetQueryString("missing", true));
			Assert.Equal("tom", WebContext.GetString("name"));
			Assert.Equal("unsafe string", WebContext.GetString("q", true));
		}

		[Fact]
		public void SqlCheckRefusesQuoteSemicolonAndComments()
		{
			Requests.Open("http://example.com/jobs/list.aspx", "a=it's&b=1;2&c=1--&d=/*x&e=a-b/c*d");

			foreach (string name in new[] { "a", "b", "c", "d" })
				Assert.Equal("unsafe string", WebContext.GetQueryString(name, true));
			Assert.Equal("a-b/c*d", WebContext.GetQueryString("e", true));
		}

		[Fact]
		public void ReadsTypedQueryValuesWithDefaults()
		{
			Requests.Open("http://example.com/jobs/list.aspx", "id=7&size=x&b=300&f=2.5&s=12");

			Assert.Equal(7, WebContext.GetQueryInt("id", 0));
			// "x" cannot be parsed, so the default 3 is returned; a missing name also gives its
			// default.
			Assert.Equal(3, WebContext.GetQueryInt("size", 3));
			Assert.Equal(9, WebContext.GetQueryInt("missing", 9));
			Assert.Equal(7, WebContext.GetInt("id", 0));
			// 300 is above byte's 255 limit, so parsing fails and the default 1 comes back.
			Assert.Equal((byte)1, WebContext.GetQueryByte("b", 1));
			Assert.Equal(2.5f, WebContext.GetQueryFloat("f", 0));
			Assert.Equal((short)12, WebContext.GetQueryShort("s", 0));
			Assert.Equal((short)4, WebContext.GetQueryShort("size", 4));
		}

		[Fact]
		public void TellsAboutTheRequestAndTheClient()
		{
			// The referer is a search engine's query URL and the user agent an old browser's, so
			// both the search-engine and browser checks must be true.
			Requests.Open("employer/list.aspx", "a=1&b=2", "http://www.baidu.com/s?wd=jobs", OldBrowser, "10.1.2.3");

			Assert.False(WebContext.IsPost());
			Assert.True(WebContext.IsGet());
			Assert.Equal("http://www.baidu.com/s?wd=jobs", WebContext.GetUrlReferrer());
			Assert.True(WebContext.IsSearchEnginesGet());
			Assert.True(WebContext.IsBrowserGet());
			Assert.Equal("www.example.com:8080", WebContext.GetCurrentFullHost());
			Assert.Equal("www.example.com", WebContext.GetHost());
			Assert.Equal(OldBrowser, WebContext.GetServerString("HTTP_USER_AGENT"));
			Assert.Equal("", WebContext.GetServerString("NO_SUCH_VARIABLE"));
			Assert.Equal(2, WebContext.GetParamCount());
			Assert.Equal("list.aspx", WebContext.GetPageName());
			// The full URL is built from host, port, the /jobs application path, the page path and
			// the query.
			Assert.Equal("http://www.example.com:8080/jobs/employer/list.aspx?a=1&b=2", WebContext.GetUrl());
			Assert.EndsWith("list.aspx?a=1&b=2", WebContext.GetRawUrl());
			Assert.Equal("10.1.2.3", WebContext.GetIP());

			// Without a referer the referrer reads as "", and a command-line agent is neither a
			// search engine nor a browser.
			Requests.Open("list.aspx", "", null, "curl/8.5.0", "10.1.2.3");
			Assert.Equal("", WebContext.GetUrlReferrer());
			Assert.False(WebContext.IsSearchEnginesGet());
			Assert.False(WebContext.IsBrowserGet());
		}

		[Fact]
		public void MalformedClientAddressGivesLoopback()
		{
			// Each address fails the IP format check (three parts, 256 above 255, letters, five
			// parts), so GetIP falls back to loopback.
			foreach (string address in new[] { "1.2.3", "256.1.1.1", "a.b.c.d", "1.2.3.4.5" })
			{
				Requests.Open("list.aspx", "", null, OldBrowser, address);
				Assert.Equal("127.0.0.1", WebContext.GetIP());
			}
		}

		[Fact]
		public void BuildsAndTrimsQueryStringsAndUrls()
		{
			Requests.Open("http://example.com/jobs/list.aspx", "a=1&page=3");
			var query = HttpContext.Current.Request.QueryString;

			// A new key goes at the end, while an existing key such as page keeps its place and
			// takes the new value.
			Assert.Equal("?a=1&page=3&b=2", WebContext.AppendQueryString(query, "b", "2"));
			Assert.Equal("?a=1&page=4", WebContext.AppendQueryString(query, "page", "4"));
			Assert.Equal("?a=1&page=5&c=3", WebContext.AppendQueryString(query, new[] { "page", "c" }, new[] { "5", "3" }));
			Assert.Equal("?a=1", WebContext.RemoveQueryString(query, "page"));
			// Key matching ignores case ("A" removes "a"), and removing every key gives "" rather
			// than a lone "?".
			Assert.Equal("", WebContext.RemoveQueryString(query, new[] { "A", "page" }));

			// A key with no value, such as k, comes back as "k=".
			Assert.Equal("list.aspx?p=2&k=", WebContext.PageUrlAppendParams("list.aspx?p=1&k", "p", "2"));
			Assert.Equal("list.aspx?p=1&q=x&r=y", WebContext.PageUrlAppendParams("list.aspx?p=1", new[] { "q", "r" }, new[] { "x", "y" }));
			Assert.Equal("list.aspx?k=2", WebContext.PageUrlRemoveParams("list.aspx?p=1&k=2", new[] { "P" }));
			// These overloads work on the current request, so the result starts with the /jobs
			// path and keeps a=1 or page=3.
			Assert.Equal("/jobs/list.aspx?a=1&page=9", WebContext.PageUrlAppendParams("page", "9"));
			Assert.Equal("/jobs/list.aspx?page=3", WebContext.PageUrlRemoveParams("a"));
		}

		[Fact]
		public void KnowsTheSignedInUserAndRoles()
		{
			Requests.Open("http://example.com/jobs/list.aspx", "");
			var web = WebContext.Current;

			// The identity name "15|tom" splits into id 15 and name tom, and the EmployerMembers
			// role gives user type 2.
			HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("15|tom"), new[] { "EmployerMembers" });
			Assert.Equal(15, web.UserId);
			Assert.Equal("tom", web.UserName);
			Assert.Equal(2, web.UserType);
			Assert.True(WebContext.IsInRoles("EmployerMembers"));
			Assert.True(WebContext.IsHasRole("Admins", "EmployerMembers,Admins"));
			Assert.False(WebContext.IsHasRole("Employer", "EmployerMembers,Admins"));

			// An empty name gives id 0 and name "", and the role check fails even though the
			// principal holds the role.
			HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new[] { "EmployerMembers" });
			Assert.Equal(0, web.UserId);
			Assert.Equal("", web.UserName);
			Assert.Equal(0, web.UserType);
			Assert.False(WebContext.IsInRoles("EmployerMembers"));

			// A name with no "|" gives id 0 and an empty name, yet the EmployeeMembers role still
			// sets user type 4.
			HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("tom"), new[] { "EmployeeMembers" });
			Assert.Equal(0, web.UserId);
			Assert.Equal("", web.UserName);
			Assert.Equal(4, web.UserType);
		}

		[Fact]
		public void NamesThePageTheApplicationAndTheSiteArea()
		{
			// Each folder under the application maps to the area name that GetCurrentUrlType must
			// return.
			string[][] areas = { new[] { "employer", "Employer" }, new[] { "employee", "Employee" }, new[] { "manage", "Admin" } };
			foreach (string[] area in areas)
			{
				Requests.Open(area[0] + "/list.aspx", "id=1", null, OldBrowser, "10.1.2.3");
				var web = WebContext.Current;

				Assert.Same(HttpContext.Current, web.Context);
				Assert.Equal(area[1], WebContext.GetCurrentUrlType());
				Assert.Equal("list", web.PageName);
				// The full page name joins the path segments with hyphens and drops the extension,
				// so /jobs/employer/list.aspx gives jobs-employer-list.
				Assert.Equal("jobs-" + area[0] + "-list", web.FullPageName);
				Assert.Equal("/jobs", WebContext.ApplicationPath);
				Assert.Equal("www.example.com/jobs", WebContext.GetApplicationName());
			}
			Requests.Open("list.aspx", "", null, OldBrowser, "10.1.2.3");
			// A page at the application root belongs to no area, so the type is "".
			Assert.Equal("", WebContext.GetCurrentUrlType());

			// 站点根与没有扩展名的路径
			Requests.Open("http://example.com/", "");
			// The site root has no page segment, so both names are empty.
			Assert.Equal("", WebContext.Current.PageName);
			Assert.Equal("", WebContext.Current.FullPageName);
			Requests.Open("http://example.com/jobs/List", "");
			// A path with no extension still gives a lower-cased page name.
			Assert.Equal("list", WebContext.Current.PageName);
			Assert.Equal("jobs-list", WebContext.Current.FullPageName);
		}
	}
}
