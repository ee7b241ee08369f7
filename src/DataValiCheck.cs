using System;
using System.Text.RegularExpressions;

namespace Tallelor.Common
{
	/// <summary>
	/// DataValiCheck 数据验证
	/// </summary>
	public class DataValiCheck
	{
		#region IsSafeSqlString
		/// <summary>
		/// 检测是否有Sql危险字符(单引号、分号、--、/*)
		/// </summary>
		/// <param name="str">要判断字符串</param>
		/// <returns>判断结果</returns>
		public static bool IsSafeSqlString(string str)
		{
			return !Regex.IsMatch(str, @"'|;|--|/\*");
		}
		#endregion

		#region IsIP
		/// <summary>
		/// 是否为ip(四段, 每段0到255)
		/// </summary>
		/// <param name="ip">ip</param>
		/// <returns>判断结果</returns>
		public static bool IsIP(string ip)
		{
			return Regex.IsMatch(ip, @"^((25[0-5]|2[0-4]\d|[01]?\d?\d)\.){3}(25[0-5]|2[0-4]\d|[01]?\d?\d)$");
		}
		#endregion
	}
}
