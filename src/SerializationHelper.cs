using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;



namespace Tallelor.Common
{
	/// <summary>
	/// SerializationHelper 串行化工具,也可以串行化到文件，也可以加载序列化数据
	/// </summary>
	public class SerializationHelper
	{
		private SerializationHelper() { }

		/// <summary>
		/// 获取该类型的序列化实例
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static XmlSerializer GetSerializer( Type t )
		{
			// Serializers are cached per type so repeated calls reuse one instance; the key is the
			// type's hash code, so two types with equal hash codes would share an entry. The
			// dictionary is locked, so concurrent first calls for a type make one serializer.
			int hc = t.GetHashCode();
			lock ( serializer_dict )
			{
				if ( serializer_dict.ContainsKey( hc ) == false )
					serializer_dict.Add( hc, new XmlSerializer( t ) );
				return serializer_dict[hc];
			}
		}

		/// <summary>
		/// 加载序列化数据
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static Object Load( Type type, String filename )
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
				// Builds a new serializer on every call rather than using the cache in
				// GetSerializer.
				XmlSerializer xs = new XmlSerializer( type );
				return xs.Deserialize( fs );
			}
			catch ( Exception ex )
			{
				throw ex;
			}
			finally
			{
				if ( fs != null )
					fs.Close();
			}
		}

		/// <summary>
		/// 序列化到文件
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static bool Save( Object obj, String filename )
		{
			bool issuccess = false;
			FileStream fs = null;
			try
			{
				// The object is serialized into memory first, so a failed Serialize leaves an
				// existing file as it was; FileMode.Create truncates it only after that.
				XmlSerializer xs = new XmlSerializer( obj.GetType() );
				MemoryStream ms = new MemoryStream();
				xs.Serialize( ms, obj );
				fs = new FileStream( filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite );
				ms.WriteTo( fs );
				issuccess = true;
			}
			catch ( Exception ex )
			{
				throw ex;
			}
			finally
			{
				if ( fs != null )
					fs.Close();
			}
			return issuccess;
		}

		/// <summary>
		/// 单体序列化成string
		/// </summary>
		/// <param name="obj"></param>
		public static String Serialize( Object obj )
		{
			String rs = "";
			XmlSerializer xs = GetSerializer( obj.GetType() );

			MemoryStream stream = new MemoryStream();
			XmlTextWriter writer = null;
			StreamReader sr = null;
			try
			{
				writer = new XmlTextWriter( stream, Encoding.UTF8 );
				writer.Formatting = Formatting.Indented;
				xs.Serialize( writer, obj );
				// The writer has flushed into the stream before this point, so rewinding lets the
				// reader return the whole document, including the UTF-8 declaration and any byte
				// order mark.
				stream.Seek( 0, SeekOrigin.Begin );
				sr = new StreamReader( stream );
				rs = sr.ReadToEnd();
			}
			catch ( Exception ex )
			{
				throw ex;
			}
			finally
			{
				if ( writer != null )
					writer.Close();
				if ( sr != null )
					sr.Close();
				stream.Close();
			}
			return rs;
		}

		/// <summary>
		/// 单体反序列化
		/// </summary>
		/// <param name="type"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		public static Object DeSerialize( Type type, String s )
		{
			// The string is re-encoded as UTF-8 bytes, so the XML declaration inside it should
			// name UTF-8 or agree with it.
			byte[] bytes = Encoding.UTF8.GetBytes( s );
			try
			{
				XmlSerializer xs = GetSerializer( type );
				return xs.Deserialize( new MemoryStream( bytes ) );
			}
			catch ( Exception ex )
			{
				throw ex;
			}
		}

		static Dictionary<int, XmlSerializer> serializer_dict = new Dictionary<int, XmlSerializer>();
	}

}
