/*
 * Rebuilds a Hashtable from a byte array with BinaryFormatter, while the nested binder limits
 * every type named in the stream to a short list of core-library types: primitives, string,
 * decimal, DateTime, TimeSpan, Guid, DBNull, Hashtable, ArrayList, object and arrays of these.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;

namespace Tallelor.Common
{
	/// <summary>
	///DisFormatBinaryData 的摘要说明
	/// </summary>
	public class DisFormatBinaryData
	{
		public static Hashtable DisFormatBinaryDataFromString(object str)
		{
			BinaryFormatter serializer = new BinaryFormatter();
			// The binder must be set before Deserialize; a single type it refuses aborts the whole
			// call with SerializationException.
			serializer.Binder = new HashtableOnlyBinder();
			MemoryStream ms = new MemoryStream();
			//得到整个二进制流
			byte[] buffer = (byte[])str;
			//将整个二进制流全部写入流对象中
			ms.Write(buffer, 0, buffer.Length);
			//将数据流指针设置为起始处，没有这句会出错的～
			ms.Position = 0;
			//返还反序列化后的哈希表对象

			return (Hashtable)serializer.Deserialize(ms);
		}

		/// <summary>
		/// 只允许反序列化哈希表及基础类型
		/// </summary>
		private sealed class HashtableOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = null;
				// Types from other assemblies, and names the core library cannot resolve, leave
				// type null and reach the throw below.
				if (assemblyName != null && assemblyName.StartsWith("mscorlib", StringComparison.OrdinalIgnoreCase))
					type = typeof(object).Assembly.GetType(typeName, false);

				if (type != null && IsAllowed(type))
					return type;

				throw new SerializationException("不允许反序列化的类型: " + typeName);
			}

			private static bool IsAllowed(Type type)
			{
				if (type.IsArray)
					return IsAllowed(type.GetElementType());

				return type.IsPrimitive
					|| type == typeof(object)
					|| type == typeof(string)
					|| type == typeof(decimal)
					|| type == typeof(DateTime)
					|| type == typeof(TimeSpan)
					|| type == typeof(Guid)
					|| type == typeof(DBNull)
					|| type == typeof(Hashtable)
					|| type == typeof(ArrayList);
			}
		}
	}
}
