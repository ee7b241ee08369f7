using System;
using System.Globalization;

namespace Tallelor.Common
{
	/// <summary>
	/// TypeConverter 类型转换
	/// </summary>
	public class TypeConverter
	{
		#region StrToInt
		/// <summary>
		/// 将字符串转换为Int32类型, 不能转换或超出范围时返回缺省值
		/// </summary>
		/// <param name="str">要转换的字符串</param>
		/// <param name="defValue">缺省值</param>
		/// <returns>转换后的int类型结果</returns>
		public static int StrToInt(string str, int defValue)
		{
			int rv;
			return int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out rv) ? rv : defValue;
		}
		#endregion

		#region StrToShort
		/// <summary>
		/// 将字符串转换为Int16类型, 不能转换或超出范围时返回缺省值
		/// </summary>
		/// <param name="str">要转换的字符串</param>
		/// <param name="defValue">缺省值</param>
		/// <returns>转换后的short类型结果</returns>
		public static short StrToShort(string str, short defValue)
		{
			short rv;
			return short.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out rv) ? rv : defValue;
		}
		#endregion

		#region StrToByte
		/// <summary>
		/// 将字符串转换为Byte类型, 不能转换或超出范围时返回缺省值
		/// </summary>
		/// <param name="str">要转换的字符串</param>
		/// <param name="defValue">缺省值</param>
		/// <returns>转换后的byte类型结果</returns>
		public static byte StrToByte(string str, byte defValue)
		{
			byte rv;
			return byte.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out rv) ? rv : defValue;
		}
		#endregion

		#region StrToFloat
		/// <summary>
		/// 将字符串转换为float类型, 不能转换或超出范围时返回缺省值
		/// </summary>
		/// <param name="str">要转换的字符串</param>
		/// <param name="defValue">缺省值</param>
		/// <returns>转换后的float类型结果</returns>
		public static float StrToFloat(string str, float defValue)
		{
			float rv;
			if (!float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out rv) || float.IsInfinity(rv))
				return defValue;
			return rv;
		}
		#endregion
	}
}
