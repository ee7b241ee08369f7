/*
 * Static helpers that read HttpContext.Current: raw and typed values from the query string, form
 * and server variables, the client address, browser and search-engine checks, an origin check for
 * posts, role and identity lookups, and builders that rewrite query strings or URLs. Typed getters
 * pass the raw value and a default to TypeConverter, and the combined Get* methods try the query
 * string before the form. URL builders rebuild the query as ? plus &-joined name=value pairs,
 * concatenating values as given. A few instance members instead read the context captured at
 * construction, so they need an instance made during a request.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Web;
using System.Web.Security;
using System.Security.Permissions;
using System.Web.UI.HtmlControls;

namespace Tallelor.Common
{
	#region WebContext
	/// <summary>
	/// WebContext
	/// </summary>
	public class WebContext
	{
		#region context
		/// <summary>
		/// 当前上下文
		/// </summary>
		private HttpContext context;

		/// <summary>
		/// construct
		/// </summary>
		public WebContext()
		{
			// Captures the request context once; outside a request the field stays null, and the
			// early return adds nothing beyond that. PageName and FullPageName read this field
			// directly, so they need an instance built while a request is running.
			this.context = HttpContext.Current;
			if (this.context == null)
				return;
		}

		/// <summary>
		/// 获取当前实例
		/// </summary>
		public static WebContext Current
		{
			get
			{
				// Builds a new instance on every read, so each one captures whatever
				// HttpContext.Current is at that moment; nothing is cached between calls.
				return new WebContext();
			}
		}

		/// <summary>
		/// 获取当前上下文
		/// </summary>
		public HttpContext Context
		{
			get
			{
				// Only the captured field is checked here; the static helpers below ignore it and
				// read HttpContext.Current themselves.
				if(this.context == null)
					return new HttpContext(null);
				else
					return this.context;
			}
		}

		#endregion

		#region request relevant
		#region IsPost
		/// <summary>
		/// 判断是否使用POST方式提交表单
		/// </summary>
		/// <returns></returns>
		public static bool IsPost()
		{
			// HttpMethod is compared with an ordinal, case-sensitive Equals, so only the exact
			// upper-case verb matches; like most static members here it throws outside a request,
			// because HttpContext.Current is then null.
			return HttpContext.Current.Request.HttpMethod.Equals("POST");
		}
		#endregion

		#region IsGet
		/// <summary>
		/// 判断是否使用GET方式提交表单
		/// </summary>
		/// <returns></returns>
		public static bool IsGet()
		{
			// Same exact-case comparison as IsPost.
			return HttpContext.Current.Request.HttpMethod.Equals("GET");
		}
		#endregion

		#region GetServerString
		/// <summary>
		/// 获取服务器变量
		/// </summary>
		/// <param name="strName">变量名称</param>
		/// <returns>服务器变量</returns>
		public static string GetServerString(string strName)
		{
			// A missing server variable yields an empty string rather than null, so callers can
			// use the result without a null check.
			if(HttpContext.Current.Request.ServerVariables[strName] == null)
				return "";

			return HttpContext.Current.Request.ServerVariables[strName].ToString();
		}
		#endregion

		#region GetUrlReferrer
		/// <summary>
		/// 获取来路
		/// </summary>
		/// <returns></returns>
		public static string GetUrlReferrer()
		{
			string retVal = null;

			// UrlReferrer is null when no Referer header was sent, and calling ToString on it then
			// throws; the empty catch swallows that and any other failure, leaving retVal null so
			// the method returns an empty string.
			try
			{
				retVal = HttpContext.Current.Request.UrlReferrer.ToString();
			}
			catch{}

			if(retVal == null)
				return "";

			return retVal;
		}
		#endregion

		#region GetCurrentFullHost
		/// <summary>
		/// 获取当前请求的主机名(非默认端口时带端口号)
		/// </summary>
		/// <returns>主机名</returns>
		public static string GetCurrentFullHost()
		{
			HttpRequest request=HttpContext.Current.Request;

			if(!request.Url.IsDefaultPort)
				return string.Format("{0}:{1}",request.Url.Host,request.Url.Port.ToString());

			return request.Url.Host;
		}
		#endregion

		#region SelfPost
		/// <summary>
		/// 禁止从本站外部提交数据
		/// </summary>
		public static void SelfPostForm()
		{
			//先验证客户端提交的服务器路径和服务器的路径是不是一致
			string RefererUrl = HttpContext.Current.Request.ServerVariables["HTTP_REFERER"];
			// The referer must be present, parse as an absolute URI and name this server or one of
			// its subdomains; otherwise a fixed message is written and the response ended.
			// Response.End normally stops page processing by throwing ThreadAbortException, so the
			// second check is not reached once the first one fires.
			string ServerName = HttpContext.Current.Request.ServerVariables["SERVER_NAME"];
			if(RefererUrl == string.Empty || RefererUrl == null)
			{
				HttpContext.Current.Response.Write("您不能从外部提交数据！");
				HttpContext.Current.Response.End();
			}

			Uri refererUri;
			if(!Uri.TryCreate(RefererUrl, UriKind.Absolute, out refererUri) || !IsSameHost(refererUri.Host, ServerName))
			{
				HttpContext.Current.Response.Write("您不能从外部提交数据！");
				HttpContext.Current.Response.End();
			}
		}

		/// <summary>
		/// 来路主机是否为本站主机或其子域名
		/// </summary>
		private static bool IsSameHost(string refererHost, string serverName)
		{
			// Empty host names never match, so a missing SERVER_NAME rejects every referer.
			if (string.IsNullOrEmpty(refererHost) || string.IsNullOrEmpty(serverName))
				return false;

			// Case is ignored; the suffix test includes the leading dot, so shop.myhost matches
			// myhost but othermyhost does not.
			return string.Equals(refererHost, serverName, StringComparison.OrdinalIgnoreCase)
				|| refererHost.EndsWith("." + serverName, StringComparison.OrdinalIgnoreCase);
		}
		#endregion

		#region GetHost
		/// <summary>
		/// 当前请求的主机名
		/// </summary>
		public static string GetHost()
		{
			return HttpContext.Current.Request.Url.Host;
		}
		#endregion

		#region GetRawUrl
		/// <summary>
		/// 当前请求的原始URL
		/// </summary>
		/// <returns>当前请求的原始URL</returns>
		public static string GetRawUrl()
		{
			return HttpContext.Current.Request.RawUrl;
		}
		#endregion

		#region IsBrowserGet
		/// <summary>
		/// 是否为网页浏览, 而不是以程序下载
		/// </summary>
		/// <returns></returns>
		public static bool IsBrowserGet()
		{
			// Browser.Type is lowercased and scanned for each name as a substring, so any type
			// containing one of them counts as a browser; for example IE6 becomes ie6, which
			// contains ie.
			string [] BrowserName = { "ie", "opera", "netscape", "mozilla", "konqueror", "firefox" };
			string curBrowser = HttpContext.Current.Request.Browser.Type.ToLower();
			for(int i=0;i<BrowserName.Length;i++)
			{
				if(curBrowser.IndexOf(BrowserName[i]) >= 0)
					return true;
			}
            
			return false;
		}
		#endregion

		#region IsSearchEnginesGet
		/// <summary>
		/// 是否为搜索引擎
		/// </summary>
		/// <returns></returns>
		public static bool IsSearchEnginesGet()
		{
			// No referrer means not a search engine; this check also keeps the ToString call below
			// from running on null.
			if (HttpContext.Current.Request.UrlReferrer == null)
				return false;
			string [] SearchEngine = {"google","yahoo","msn","baidu","sogou","sohu","sina","163", "lycos","tom","yisou","iask","soso","gougou","zhongsou" };
			// The whole referrer URL, not just its host, is lowercased and searched for each
			// token, so a token such as 163 appearing anywhere in the path or query also makes the
			// method return true.
			string tmpReferrer = HttpContext.Current.Request.UrlReferrer.ToString().ToLower();
			for(int i=0;i<SearchEngine.Length;i++)
			{
				if(tmpReferrer.IndexOf(SearchEngine[i])>= 0)
					return true;
			}
			return false;
		}
		#endregion

		#region GetUrl
		/// <summary>
		/// 获取当前访问网页的URL
		/// </summary>
		/// <returns></returns>
		public static string GetUrl()
		{
			return HttpContext.Current.Request.Url.ToString();
		}
		#endregion

		#region GetQueryString
		/// <summary>
		/// GetQueryString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <returns>string</returns>
		public static string GetQueryString(string strName)
		{
			return GetQueryString(strName, false);
		}

		/// <summary>
		/// GetQueryString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="sqlSafeCheck">sqlSafeCheck</param>
		/// <returns>string</returns>
		public static string GetQueryString(string strName, bool sqlSafeCheck)
		{
			// A missing parameter returns an empty string. With sqlSafeCheck on, a value that
			// DataValiCheck.IsSafeSqlString rejects is replaced by the literal text unsafe string
			// rather than null or an exception, so callers must compare against that text.
			if (HttpContext.Current.Request.QueryString[strName] == null)
				return "";

			if (sqlSafeCheck && !DataValiCheck.IsSafeSqlString(HttpContext.Current.Request.QueryString[strName]))
				return "unsafe string";

			return HttpContext.Current.Request.QueryString[strName];
		}
		#endregion

		#region GetPageName
		/// <summary>
		/// GetPageName
		/// </summary>
		/// <returns>string</returns>
		public static string GetPageName()
		{
			string [] urlArr = HttpContext.Current.Request.Url.AbsolutePath.Split('/');
			return urlArr[urlArr.Length - 1].ToLower();
		}
		#endregion

		#region GetParamCount
		/// <summary>
		/// GetParamCount
		/// </summary>
		/// <returns>int</returns>
		public static int GetParamCount()
		{
			return HttpContext.Current.Request.Form.Count + HttpContext.Current.Request.QueryString.Count;
		}
		#endregion

		#region GetFormString
		/// <summary>
		/// GetFormString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <returns>string</returns>
		public static string GetFormString(string strName)
		{
			return GetFormString(strName, false);
		}

		/// <summary>
		/// GetFormString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="sqlSafeCheck">sqlSafeCheck</param>
		/// <returns>string</returns>
		public static string GetFormString(string strName, bool sqlSafeCheck)
		{
			// Same rules as GetQueryString, applied to posted form fields, including the unsafe
			// string result.
			if (HttpContext.Current.Request.Form[strName] == null)
				return "";
			
			if (sqlSafeCheck && !DataValiCheck.IsSafeSqlString(HttpContext.Current.Request.Form[strName]))
				return "unsafe string";

			return HttpContext.Current.Request.Form[strName];
		}
		#endregion

		#region GetString
		/// <summary>
		/// GetString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <returns>string</returns>
		public static string GetString(string strName)
		{
			return GetString(strName, false);
		}

		/// <summary>
		/// GetString
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="sqlSafeCheck">sqlSafeCheck</param>
		/// <returns>string</returns>
		public static string GetString(string strName, bool sqlSafeCheck)
		{
			// The source is picked by an unchecked query lookup: when the query value is missing
			// or empty, the form value is used; otherwise the query value is read again with the
			// requested check. So a request with ?name= that also posts a name field returns the
			// form value.
			if ("".Equals(GetQueryString(strName)))
				return GetFormString(strName, sqlSafeCheck);

			return GetQueryString(strName, sqlSafeCheck);
		}
		#endregion

		#region GetQueryInt
		public static int GetQueryInt(string strName)
		{
			// A missing key passes null to TypeConverter.StrToInt, with 0 as the fallback value.
			return TypeConverter.StrToInt(HttpContext.Current.Request.QueryString[strName], 0);
		}
		#endregion

		#region GetQueryInt
		/// <summary>
		/// GetQueryInt
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>int</returns>
		public static int GetQueryInt(string strName, int defValue)
		{
			return TypeConverter.StrToInt(HttpContext.Current.Request.QueryString[strName], defValue);
		}
		#endregion

		#region GetFormInt
		/// <summary>
		/// GetFormInt
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>int</returns>
		public static int GetFormInt(string strName, int defValue)
		{
			return TypeConverter.StrToInt(HttpContext.Current.Request.Form[strName], defValue);
		}
		#endregion

		#region GetInt
		/// <summary>
		/// GetInt
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>int</returns>
		public static int GetInt(string strName, int defValue)
		{
			// The form is consulted whenever the query result equals defValue, whether the key was
			// missing, rejected by TypeConverter, or really equal to the default. With defValue 0,
			// a request ?id=0 that also posts id=5 returns 5. When the query value wins it is
			// parsed a second time.
			if (GetQueryInt(strName, defValue) == defValue)
				return GetFormInt(strName, defValue);

			return GetQueryInt(strName, defValue);
		}
		#endregion

		#region GetQueryShort
		/// <summary>
		/// GetQueryShort
		/// </summary>
		/// <param name="strName">strName</param>
		/// <returns>short</returns>
		public static short GetQueryShort(string strName)
		{
			return TypeConverter.StrToShort(HttpContext.Current.Request.QueryString[strName], 0);
		}
		#endregion

		#region GetQueryShort
		/// <summary>
		/// GetQueryShort
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>short</returns>
		public static short GetQueryShort(string strName, short defValue)
		{
			return TypeConverter.StrToShort(HttpContext.Current.Request.QueryString[strName], defValue);
		}
		#endregion

		#region GetFormShort
		/// <summary>
		/// GetFormShort
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>short</returns>
		public static short GetFormShort(string strName, short defValue)
		{
			return TypeConverter.StrToShort(HttpContext.Current.Request.Form[strName], defValue);
		}
		#endregion

		#region GetShort
		/// <summary>
		/// GetShort
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>short</returns>
		public static short GetShort(string strName, short defValue)
		{

			// Same query-then-form rule as GetInt: a query result equal to defValue falls through
			// to the form field.
			if (GetQueryShort(strName, defValue) == defValue)
				return GetFormShort(strName, defValue);

			return GetQueryShort(strName, defValue);
		}
		#endregion

		#region GetQueryByte
		/// <summary>
		/// GetQueryByte
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>byte</returns>
		public static byte GetQueryByte(string strName, byte defValue)
		{
			return TypeConverter.StrToByte(HttpContext.Current.Request.QueryString[strName], defValue);
		}
		#endregion

		#region GetFormByte
		/// <summary>
		/// GetFormByte
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>byte</returns>
		public static byte GetFormByte(string strName, byte defValue)
		{
			return TypeConverter.StrToByte(HttpContext.Current.Request.Form[strName], defValue);
		}

		/// <summary>
		/// GetByte
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>byte</returns>
		public static byte GetByte(string strName, byte defValue)
		{

			// Same fallback rule as GetInt, applied to byte values.
			if (GetQueryByte(strName, defValue) == defValue)
				return GetFormByte(strName, defValue);

			return GetQueryByte(strName, defValue);
		}
		#endregion


		#region GetQueryFloat
		/// <summary>
		/// GetQueryFloat
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>float</returns>
		public static float GetQueryFloat(string strName, float defValue)
		{
			return TypeConverter.StrToFloat(HttpContext.Current.Request.QueryString[strName], defValue);
		}
		#endregion

		#region GetFormFloat
		/// <summary>
		/// GetFormFloat
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>float</returns>
		public static float GetFormFloat(string strName, float defValue)
		{
			return TypeConverter.StrToFloat(HttpContext.Current.Request.Form[strName], defValue);
		}
		#endregion

		#region GetFloat
		/// <summary>
		/// GetFloat
		/// </summary>
		/// <param name="strName">strName</param>
		/// <param name="defValue">defValue</param>
		/// <returns>float</returns>
		public static float GetFloat(string strName, float defValue)
		{
			// The float result is compared to defValue with exact equality, so only a query result
			// that is exactly the default falls back to the form field.
			if (GetQueryFloat(strName, defValue) == defValue)
				return GetFormFloat(strName, defValue);

			return GetQueryFloat(strName, defValue);
		}
		#endregion

        #region 获取ip
        #region GetIP
        public static string GetIP()
        {
            string ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

            if (string.IsNullOrEmpty(ip))
                ip = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ip))
                ip = HttpContext.Current.Request.UserHostAddress;

            if (string.IsNullOrEmpty(ip) || !DataValiCheck.IsIP(ip))
                return "127.0.0.1";

            return ip;
        }
        #endregion
        #endregion

		#endregion

		#region Query String Operation

		#region AppendQueryString
		/// <summary>
		/// AppendQueryString
		/// </summary>
		/// <param name="querystring">querystring</param>
        /// <param name="parameter">parameter</param>
        /// <param name="value">parameter</param>
		/// <returns>string</returns>
		public static string AppendQueryString(NameValueCollection querystring, string parameter, string value)
		{
			#region checkself

			// An empty collection produces just ?parameter=value.
			if (querystring.Count == 0)
			{
                return "?" + parameter + "=" + value;
			}
			#endregion

			bool isExists = false;
			string tmp = "";
			// Each existing pair is rewritten in order, with ? before the first and & before the
			// rest; the pair whose key equals parameter (case-sensitive) takes the new value in
			// place. Example: a=1&b=2 with b, 9 gives ?a=1&b=9, and with c, 9 gives ?a=1&b=2&c=9
			// through the append on the return line. The indexer joins repeated values of one key
			// with commas.
			for (int i = 0; i < querystring.Count; ++i)
			{
				tmp += i==0 ? "?" :"&";

				if (querystring.GetKey(i) == parameter)
				{
					tmp += parameter + "=" + value;
					isExists = true;
				}
				else
					tmp += querystring.GetKey(i) + "=" + querystring[i].ToString();
			}
			return isExists ? tmp : tmp + "&" + parameter + "=" + value;
		}

        /// <summary>
        /// AppendQueryString
        /// </summary>
        /// <param name="querystring">querystring</param>
        /// <param name="parameter">parameter</param>
        /// <param name="value">parameter</param>
        /// <returns>string</returns>
        public static string AppendQueryString(NameValueCollection querystring, string[] parameter, string[] value)
        {
            // Mismatched array lengths return querystring.ToString() instead of a built query, so
            // names and values are never paired by index.
            if (parameter.Length != value.Length)
                return querystring.ToString();

            #region checkself
            string tmp = "";
            int k = 0;

            //置换或添加值
            if (querystring.Count > 0)
            {
                // k counts existing keys that matched one of the names; each key takes the value
                // of the first matching name in the array.
                for (int i = 0; i < querystring.Count; ++i)
                {
                    tmp += i == 0 ? "?" : "&";

                    bool isReplace = false;
                    for (int j = 0; j < parameter.Length; j++)
                    {
                        if (querystring.GetKey(i) == parameter[j])
                        {
                            tmp += parameter[j] + "=" + value[j];
                            k++;
                            isReplace = true;
                            break;
                        }
                    }

                    if (!isReplace)
                        tmp += querystring.GetKey(i) + "=" + querystring[i].ToString();
                }

                // Every name replaced an existing key, so nothing remains to append.
                if (k == parameter.Length)
                    return tmp;
            }

            if (k == 0)
            {
                for (int i = 0; i < parameter.Length; ++i)
                {
                    // Reached with no replacements: all pairs are appended, and ? is used only
                    // when the collection was empty and tmp is still blank. An empty collection
                    // with names a, b and values 1, 2 gives ?a=1&b=2.
                    tmp += i == 0 && tmp == "" ? "?" : "&";

                    tmp += parameter[i] + "=" + value[i];
                }

                return tmp;
            }

            //追加
            for (int i = 0; i < parameter.Length; ++i)
            {
                // Mixed case: only names not already present as ?name= or &name= in the built text
                // are added. Example: a=1&b=2 with names b, c and values 9, 3 yields ?a=1&b=9 from
                // the loop (k is 1), then appends &c=3.
                if (tmp.IndexOf("&" + parameter[i] + "=") != -1 || tmp.IndexOf("?" + parameter[i] + "=") != -1)
                    continue;
                tmp += "&" + parameter[i] + "=" + value[i];
            }
            #endregion

            return tmp;
        }
		#endregion

		#region RemoveQueryString
		/// <summary>
		/// RemoveQueryString
		/// </summary>
		/// <param name="querystring">querystring</param>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string RemoveQueryString(NameValueCollection querystring, string[] parameter)
		{
			#region checkself

			// An empty collection gives an empty string, and so does a collection whose keys are
			// all removed.
			if (querystring.Count == 0)
				return "";
			#endregion

			string tmp = string.Empty;
			bool isExists = false;
			for (int i = 0; i < querystring.Count; ++i)
			{
				isExists = false;
				foreach(string str in parameter)
				{
					// Names are matched without regard to case, so removing b also drops B.
					// Example: a=1&B=2 with b gives ?a=1.
					if (str.ToLower() == querystring.GetKey(i).ToLower())
					{
						isExists = true;
						break;
					}
				}
				if (!isExists)
				{
					tmp += tmp == string.Empty ? "?" : "&";
					tmp += string.Format("{0}={1}", querystring.GetKey(i), querystring[i].ToString());
				}
			}

			return tmp;
		}

		/// <summary>
		/// RemoveQueryString
		/// </summary>
		/// <param name="querystring">querystring</param>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string RemoveQueryString(NameValueCollection querystring, string parameter)
		{
			#region checkself

            if (querystring.Count == 0)
            {
                return "";
            }
            #endregion

			string tmp = "";
			for (int i = 0; i < querystring.Count; ++i)
			{
				// Unlike the array overload, this comparison is case-sensitive, so removing b
				// keeps a key named B.
				if (querystring.GetKey(i) != parameter)
				{
					tmp += tmp == "" ? "?" : "&";
					tmp += querystring.GetKey(i) + "=" + querystring[i].ToString();
				}
			}
			return tmp;
		}
		#endregion

		#region PageUrlAppendParams
		/// <summary>
		/// PageUrlAppendParams
		/// </summary>
		/// <param name="url">url</param>
		/// <param name="parameter">parameter</param>
        /// <param name="value">value</param>
		/// <returns>string</returns>
		public static string PageUrlAppendParams(string url, string parameter, string value)
		{
			#region checkself start
			// Without a ? the pair is simply appended: list.aspx with page, 2 gives
			// list.aspx?page=2.
			if (url.IndexOf('?') == -1)
			{
                url += "?" + parameter + "=" + value;
				return url;
			}
			#endregion

			//取得全部请求参数
			string queryString = url.Substring(url.IndexOf('?') + 1);

			//去掉请求参数
			url = url.Substring(0, url.IndexOf('?'));

			// The URL is split at the first ? and its query rebuilt pair by pair. Each pair is cut
			// on every = and only the first two pieces are kept, so x=a=b becomes x=a and a bare
			// flag x becomes x=. Example: list.aspx?page=1&k=v with page, 3 gives
			// list.aspx?page=3&k=v; with sort, 3 it gives list.aspx?page=1&k=v&sort=3.
			string[] urlParams = queryString.Split('&');
			bool isExists = false;
			bool isMore = false;
			foreach (string param in urlParams)
			{
				if (isMore)
					url += "&";
				else
					url += "?";

				string[] paramArr = param.Split('=');
				if (paramArr[0] == parameter)
				{
					url += parameter + "=" + value;
                    isExists = true;
				}
				else
				{
					if (paramArr.Length > 1)
						url += paramArr[0] + "=" + paramArr[1];
					else
						url += paramArr[0] + "=";
				}

				isMore = true;
			}

			if (isExists)
				return url;

            url += "&" + parameter + "=" + value;
			return url;
		}

		/// <summary>
		/// PageUrlAppendParams
		/// </summary>
		/// <param name="parameter">parameter</param>
        /// <param name="value">value</param>
		/// <returns>string</returns>
		public static string PageUrlAppendParams(string parameter, string value)
		{
			// Works on the raw URL of the current request, which carries the application path and
			// the query string.
			return PageUrlAppendParams(GetRawUrl(),parameter, value);
		}

        /// <summary>
        /// PageUrlAppendParams
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="parameter">parameter</param>
        /// <param name="value">value</param>
        /// <returns>string</returns>
        public static string PageUrlAppendParams(string url, string[] parameter, string[] value)
        {
            // Mismatched lengths return the URL unchanged.
            if (parameter.Length != value.Length)
                return url;

            #region checkself start
            if (url.IndexOf('?') == -1)
            {
                // With no query yet, all pairs are appended in order, ? first and & after.
                for (int i = 0; i < parameter.Length; ++i)
                {
                    url += i == 0 ? "?" : "&";

                    url += parameter[i] + "=" + value[i];
                }
                return url;
            }
            #endregion

            int k = 0;
            //取得全部请求参数
            string queryString = url.Substring(url.IndexOf('?') + 1);

            //去掉请求参数
            url = url.Substring(0, url.IndexOf('?'));

            string[] urlParams = queryString.Split('&');
            bool isMore = false;
            // Same pair-by-pair rebuild as the single-name overload; k counts existing pairs that
            // matched one of the names, and isMore picks ? for the first rebuilt pair and & for
            // the rest.
            for (int i = 0; i < urlParams.Length; ++i)
            {
                bool isReplace = false;
                string[] paramArr = urlParams[i].Split('=');
                for (int j = 0; j < parameter.Length; j++)
                {
                    if (paramArr[0] == parameter[j])
                    {
                        if (isMore)
                            url += "&";
                        else
                            url += "?";

                        url += parameter[j] + "=" + value[j];
                        k++;
                        isReplace = true;
                        isMore = true;
                        break;
                    }
                }

                if (!isReplace)
                {
                    if (isMore)
                        url += "&";
                    else
                        url += "?";
                    if (paramArr.Length > 1)
                        url += paramArr[0] + "=" + paramArr[1];
                    else
                        url += paramArr[0] + "=";

                    isMore = true;
                }
            }

            // Every name replaced an existing pair, so the URL is complete.
            if (k == parameter.Length)
                return url;

            // No names matched, so every pair is appended with &, because the rebuild has already
            // written a ?.
            if (k == 0)
            {
                for (int i = 0; i < parameter.Length; ++i)
                {
                    url += "&";

                    url += parameter[i] + "=" + value[i];
                }
                return url;
            }

            // Mixed case: names already present as ?name= or &name= in the rebuilt URL are skipped
            // and the rest appended. Example: p.aspx?a=1 with names a, b and values 2, 3 gives
            // p.aspx?a=2 from the loop, then appends &b=3.
            for (int i = 0; i < parameter.Length; ++i)
            {
                if (url.IndexOf("&" + parameter[i] + "=") != -1 || url.IndexOf("?" + parameter[i] + "=") != -1)
                    continue;
                url += "&" + parameter[i] + "=" + value[i];
            }
           
            return url;
        }

        /// <summary>
        /// PageUrlAppendParams
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <param name="value">value</param>
        /// <returns>string</returns>
        public static string PageUrlAppendParams(string[] parameter, string[] value)
        {
            return PageUrlAppendParams(GetRawUrl(), parameter, value);
        }
		#endregion

		#region PageUrlRemoveParams
		/// <summary>
		/// PageUrlRemoveParams
		/// </summary>
		/// <param name="url">url</param>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string PageUrlRemoveParams(string url, string[] parameter)
		{
			#region checkself start
			// A URL without a query is returned as is.
			if (url.IndexOf('?') == -1)
			{
				return url;
			}
			#endregion

			//取得全部请求参数
			string queryString = url.Substring(url.IndexOf('?') + 1);

			//去掉请求参数
			url = url.Substring(0, url.IndexOf('?'));

			string[] urlParams = queryString.Split('&');
			bool isExists = false;
			bool isAppended = false;
			for (int i = 0; i < urlParams.Length; ++i)
			{
				isExists=false;

				string[] paramArr = urlParams[i].Split('=');
				foreach (string param in parameter)
				{
					// Names are matched case-insensitively; kept pairs are rebuilt as name=value
					// from the first two = pieces. If every pair is removed the result is the bare
					// path with no ?. Example: p.aspx?a=1&B=2 with b gives p.aspx?a=1.
					if (param.ToLower() == paramArr[0].ToLower())
					{
						isExists = true;
						break;
					}
				}
			   
				if (!isExists)
				{
					if (isAppended)
						url += "&";
					else
						url += "?";

					if (paramArr.Length > 1)
						url += string.Format("{0}={1}", paramArr[0], paramArr[1]);
					else
						url += string.Format("{0}={1}", paramArr[0], "");
					
					isAppended = true;		
				}
			}

			return url;
		}

		/// <summary>
		/// PageUrlRemoveParams
		/// </summary>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string PageUrlRemoveParams(string[] parameter)
		{
			return PageUrlRemoveParams(GetRawUrl(),parameter);
		}

		/// <summary>
		/// PageUrlRemoveParams
		/// </summary>
		/// <param name="url">url</param>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string PageUrlRemoveParams(string url, string parameter)
		{
			#region checkself start
			if (url.IndexOf('?') == -1)
			{
				return url;
			}
			#endregion

			//取得全部请求参数
			string queryString = url.Substring(url.IndexOf('?') + 1);

			//去掉请求参数
			url = url.Substring(0, url.IndexOf('?'));

			string[] urlParams = queryString.Split('&');
			bool isAppended = false;
			for (int i = 0; i < urlParams.Length; ++i)
			{
				string[] paramArr = urlParams[i].Split('=');
				// This single-name overload compares case-sensitively, unlike the array overload.
				if (paramArr[0] != parameter)
				{
					url += isAppended ? "&" : "?";

					if (paramArr.Length > 1)
						url += paramArr[0] + "=" + paramArr[1];
					else
						url += paramArr[0] + "=";

					isAppended = true;
				}
			}

			return url;
		}

		/// <summary>
		/// PageUrlRemoveParams
		/// </summary>
		/// <param name="parameter">parameter</param>
		/// <returns>string</returns>
		public static string PageUrlRemoveParams(string parameter)
		{
			return PageUrlRemoveParams(GetRawUrl(),parameter);
		}
		#endregion

		#endregion

		#region IsInRoles
		public static bool IsInRoles(string role)
		{
			// A missing or unauthenticated user is never reported in a role; otherwise the answer
			// comes from the principal's IsInRole.
			if (HttpContext.Current.User != null)
			{
				if (HttpContext.Current.User.Identity.IsAuthenticated)
				{
					return HttpContext.Current.User.IsInRole(role);
				}
			}
			return false;
		}
		#endregion



		#region IsHasRole
		/// <summary>
		/// Example: roles admin,editor with editor gives true, but Editor gives false, and a list
		/// written as admin, editor fails for editor because the split keeps the leading space.
		/// </summary>
		public static bool IsHasRole(string role,string roles)
		{
			// roles is a comma-separated list; role must equal one of its names (case-sensitive).
			if (Array.IndexOf(roles.Split(','), role) != -1)
				return true;
			else
				return false;
		}
		#endregion

		#region GetCurrentUrl
		/// <summary>
		/// Same value as GetRawUrl: the path and query as sent, without scheme or host.
		/// </summary>
		public static string GetCurrentUrl()
		{
			return HttpContext.Current.Request.RawUrl;
		}
		#endregion


		#region GetCurrentUrlType
		public static string GetCurrentUrlType()
		{
			string currentUrl = GetCurrentUrl();

			// The query is dropped first so parameter text cannot affect the match.
			if (currentUrl.IndexOf("?")>-1)
				currentUrl = currentUrl.Substring(0,currentUrl.IndexOf("?"));

			// Checks run in order as case-sensitive substring tests and the first hit wins, so
			// /employer/manage.aspx returns Employer, and a path with none of the three words
			// returns an empty string.
			if (currentUrl.IndexOf("employee")>-1)
			{
				return "Employee";
			}
			else if (currentUrl.IndexOf("employer")>-1)
			{
				return "Employer";
			}
			else if (currentUrl.IndexOf("manage")>-1)
			{
				return "Admin";
			}
			else
			{
				return "";
			}
		}
		#endregion


		#region Common
		#region 获取当前请求应用程序的虚拟应用程序根(用于web.config中defaultRedirect)
		/// <summary>
		/// 获取当前请求应用程序的虚拟应用程序根(用于web.config中defaultRedirect)
		/// </summary>
		/// <value></value>
		/// <returns>string</returns>
		public static string ApplicationPath
		{
			get
			{
				string appPath = HttpContext.Current.Request.ApplicationPath;
				// A root application reports / and becomes an empty string, so callers can write
				// ApplicationPath + /page.aspx without a double slash; a virtual directory such as
				// /app is returned unchanged.
				return appPath=="/"?string.Empty:appPath;
			}

		}
		#endregion
		#region 获取应用程序名
		/// <summary>
		/// 获取应用程序名(主机名加虚拟应用程序根)
		/// </summary>
		/// <returns></returns>
		public static string GetApplicationName()
		{
			return GetApplicationName(HttpContext.Current);
		}
		#endregion
		#region 获取应用程序名
		/// <summary>
		/// 获取应用程序名
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static string GetApplicationName(HttpContext context)
		{
			// A null context gives an empty string.
			if (context==null)
				return "";

			string domain=context.Request.Url.Host;
			string applicationPath=context.Request.ApplicationPath;

			// Uses the raw ApplicationPath, not the ApplicationPath property, so a root
			// application on localhost yields localhost/ and one under /app yields localhost/app;
			// the port is not included.
			return domain+applicationPath;
		}
		#endregion
		#region 获取当前页面名
		/// <summary>
		/// 获取当前页面名
		/// </summary>
		/// <returns>string</returns>
		public string PageName
		{
			get
			{
				string url=context.Request.Url.ToString();
				string pageName="";
				if (url.IndexOf("?")>-1)
				{
					pageName=url.Substring(0,url.IndexOf("?"));
				}
				else
				{
					pageName=url;
				}
				if (pageName.IndexOf("/")>-1)
				{
					pageName=pageName.Substring(pageName.LastIndexOf("/")+1);
				}
				if (pageName.LastIndexOf(".")>-1)
				{
					pageName=pageName.Substring(0,
						pageName.LastIndexOf("."));
				}
				return pageName.ToLower();
			}
		}
		#endregion
		#region 完整请求文件名ModuleName-FunctionName
		/// <summary>
		/// 获取当前页面名
		/// </summary>
		/// <returns>string</returns>
		public string FullPageName
		{
			get
			{
				string url=context.Request.Url.ToString();
				string pageName="";
				if (url.IndexOf("?")>-1)
				{
					pageName=url.Substring(0,url.IndexOf("?"));
				}
				else
				{
					pageName=url;
				}
				if (pageName.IndexOf("//")>-1)
				{
					pageName=pageName.Substring(pageName.IndexOf("//") + 2);
				}
				if (pageName.IndexOf("/")>-1)
				{
					pageName=pageName.Substring(pageName.IndexOf("/")+1);
				}
				if (pageName.LastIndexOf(".")>-1)
				{
					pageName=pageName.Substring(0,
						pageName.LastIndexOf("."));
				}
				return pageName.Replace("/","-").ToLower();
			}
		}
		#endregion
		#region 获取当前用户名
		/// <summary>
		/// 获取当前用户Id|Name
		/// </summary>
		/// <returns></returns>
		public string UserName
		{
			get
			{
				if (HttpContext.Current.User!=null)
				{
					if (HttpContext.Current.User.Identity.IsAuthenticated)
					{
						string currentUser=HttpContext.Current.User.Identity.Name;
						// Identity.Name is expected as id|name with exactly one |; no | or more
						// than one gives an empty string. Example: 15|guest returns guest.
						if (currentUser.IndexOf("|")==-1 || currentUser.IndexOf("|")!= currentUser.LastIndexOf("|"))
						{
							return "";
						}
						return currentUser.Substring(currentUser.IndexOf("|") + 1);
					}
				}
				return "";
			}
		}
		#endregion
		#region  获取当前用户标识
		/// <summary>
		/// 获取当前用户标识
		/// </summary>
		/// <returns></returns>
		public int UserId
		{
			get
			{
				if (HttpContext.Current.User!=null)
				{
					if (HttpContext.Current.User.Identity.IsAuthenticated)
					{
						string currentUser=HttpContext.Current.User.Identity.Name;
						// Same id|name rule as UserName, returning 0 when it fails. Example:
						// 15|guest returns 15, while a non-numeric prefix such as x|guest makes
						// Convert.ToInt32 throw FormatException.
						if (currentUser.IndexOf("|")==-1 || currentUser.IndexOf("|")!= currentUser.LastIndexOf("|"))
						{
							return 0;
						}
						return Convert.ToInt32(currentUser.Substring(0,currentUser.IndexOf("|")));
					}
				}
				return 0;
			}
		}
		#endregion
		#region 获取当前用户身份
		/// <summary>
		/// 获取当前用户身份(2雇主,4雇员,其他为0)
		/// </summary>
		/// <returns>string</returns>
		public short UserType
		{
			get
			{
				// The employee role is tested first, so a user in both EmployeeMembers and
				// EmployerMembers gets 4.
				if (IsInRoles("EmployeeMembers"))
					return 4;
				else if (IsInRoles("EmployerMembers"))
					return 2;
				else 
					return 0;
			}
		}
		#endregion
		#endregion
	}
	#endregion
}
