/*
 * Job and Resume are plain public-field types for XmlSerializer. The tests round-trip a Job
 * through SerializationHelper both as text and through a file, and check that GetSerializer caches
 * one instance per type, including when eight threads ask for it at once. They also check that
 * DisFormatBinaryData restores a Hashtable of basic values and throws SerializationException for
 * other types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;

namespace Tallelor.Common.Tests
{
	public class Job
	{
		public int Id;
		public string Title;
		public DateTime Posted;
	}

	public class Resume
	{
		public string Name;
	}

	public class SerializationTests
	{
		[Fact]
		public void RoundTripsThroughXmlTextAndFile()
		{
			// The title holds &, < and >, so it must be escaped and restored, and the DateTime
			// must survive to the exact second.
			var job = new Job { Id = 7, Title = "会计 & <助理>", Posted = new DateTime(2026, 12, 1, 9, 30, 0) };

			var fromText = (Job)SerializationHelper.DeSerialize(typeof(Job), SerializationHelper.Serialize(job));
			Assert.Equal(job.Id, fromText.Id);
			Assert.Equal(job.Title, fromText.Title);
			Assert.Equal(job.Posted, fromText.Posted);

			string file = Path.GetTempFileName();
			try
			{
				Assert.True(SerializationHelper.Save(job, file));
				var fromFile = (Job)SerializationHelper.Load(typeof(Job), file);
				Assert.Equal(job.Title, fromFile.Title);
				Assert.Equal(job.Posted, fromFile.Posted);
			}
			finally
			{
				File.Delete(file);
			}

			// The same instance for two calls shows the serializer is cached per type and not
			// rebuilt.
			Assert.Same(SerializationHelper.GetSerializer(typeof(Job)), SerializationHelper.GetSerializer(typeof(Job)));
		}

		[Fact]
		public void ConcurrentFirstCallsShareOneSerializer()
		{
			// 多个请求同时第一次序列化同一类型
			var barrier = new Barrier(8);
			var serializers = new XmlSerializer[8];
			// LongRunning gives each task its own thread, so all eight can wait at the barrier
			// together and then race on the first GetSerializer call for Resume.
			Task.WaitAll(Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() =>
			{
				barrier.SignalAndWait();
				serializers[i] = SerializationHelper.GetSerializer(typeof(Resume));
			}, TaskCreationOptions.LongRunning)).ToArray());
			Assert.All(serializers, s => Assert.Same(serializers[0], s));
		}

		[Fact]
		public void RestoresHashtableOfBasicTypesAndRefusesOthers()
		{
			var table = new Hashtable
			{
				{ "title", "会计" },
				{ "salary", 5000 },
				{ "rate", 1.5m },
				{ "posted", new DateTime(2026, 12, 1) },
				{ "tags", new ArrayList { "全职", 3 } }
			};

			// The table holds a string, an int, a decimal, a DateTime and an ArrayList holding a
			// string and an int, and each must come back with its type and value unchanged.
			Hashtable back = DisFormatBinaryData.DisFormatBinaryDataFromString(Format(table));
			Assert.Equal("会计", back["title"]);
			Assert.Equal(5000, back["salary"]);
			Assert.Equal(1.5m, back["rate"]);
			Assert.Equal(new DateTime(2026, 12, 1), back["posted"]);
			Assert.Equal(new ArrayList { "全职", 3 }, (ArrayList)back["tags"]);

			// Both a Uri and a generic List<int> must be refused with SerializationException
			// rather than restored.
			Assert.Throws<SerializationException>(() => DisFormatBinaryData.DisFormatBinaryDataFromString(Format(new Hashtable { { "site", new Uri("http://example.com/") } })));
			Assert.Throws<SerializationException>(() => DisFormatBinaryData.DisFormatBinaryDataFromString(Format(new Hashtable { { "ids", new List<int> { 1 } } })));
		}

		/// <summary>
		/// Makes the binary payload with BinaryFormatter, which is what the restore side is given
		/// to read.
		/// </summary>
		static byte[] Format(Hashtable table)
		{
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, table);
			return stream.ToArray();
		}
	}
}
