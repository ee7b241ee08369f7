/*
 * Tests drive the example upload page over HTTP and check the files it leaves in the upload folder
 * on disk. Post builds a multipart form that carries the page's cached view state, any extra
 * name/value fields and one file. Result pulls the message text out of the returned page, and
 * Saved lists the folder so a test can show that a refused upload wrote nothing. Png and Differs
 * make solid-colour images and look for changed pixels, which is how watermarks are detected.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tallelor.Common.Tests
{
	/// <summary>
	/// Uploads through example/Default.aspx while example/start serves it on 127.0.0.1:8080 (tests/run starts it).
	/// </summary>
	public class ExampleSiteTests
	{
		const string Page = "http://127.0.0.1:8080/Default.aspx";
		const string Refused = "您不能从外部提交数据！";
		/// <summary>
		/// Climbs five directory levels from the test binary folder to reach the example site's
		/// upload folder; this must be the folder the page saves into, or every file check fails.
		/// </summary>
		static readonly string Upload = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example/upload"));
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
		/// <summary>
		/// Fetched once by ViewState and then reused by every Post in every test, so the page must
		/// accept the same view state on all later posts.
		/// </summary>
		static string viewState;

		[Fact]
		public void SavesAFileAndDeletesTheOneItReplaces()
		{
			// 3000 bytes of i*7 truncated to a byte (i=37 gives 259, kept as 3), so the data is
			// not uniform and its reverse, posted next, has different content.
			byte[] zip = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
			// The result text holds saved names separated by spaces; the first token is the file
			// name inside the upload folder.
			string first = Result(Post(Page, "cv.zip", zip, "uptype", "1")).Split(' ')[0];
			Assert.EndsWith(".zip", first);
			Assert.Equal(zip, File.ReadAllBytes(Path.Combine(Upload, first)));

			// The replace field holds the earlier file's path relative to the site, and the test
			// expects that file to be deleted while the new name keeps the upper-case extension.
			string second = Result(Post(Page, "CV2.ZIP", zip.Reverse().ToArray(), "uptype", "1", "replace", "upload/" + first)).Split(' ')[0];
			Assert.EndsWith(".ZIP", second);
			Assert.True(File.Exists(Path.Combine(Upload, second)));
			Assert.False(File.Exists(Path.Combine(Upload, first)));
		}

		[Fact]
		public void RefusesBadUploadsWithTheirMessagesAndSavesNothing()
		{
			string[] before = Saved();
			Assert.Equal("错误：上传文件格式不正确！", Result(Post(Page, "cv.txt", new byte[] { 1, 2, 3 }, "uptype", "1")));
			Assert.Equal("错误：上传文件为零字节文件！", Result(Post(Page, "cv.zip", new byte[0], "uptype", "1")));
			// 301*1024 = 308224 bytes, one kilobyte over the 300K limit named in the message.
			Assert.Equal("错误：上传文件超出最大“300K”限定！", Result(Post(Page, "cv.zip", new byte[301 * 1024], "uptype", "1")));
			Assert.Equal("请选择要上传的文件！", Result(Post(Page, "", new byte[0], "uptype", "1")));
			// Saved sorts the file names, so an equal array before and after shows that none of
			// the four refusals wrote a file.
			Assert.Equal(before, Saved());
		}

		[Fact]
		public void SavesImagesWithWatermarksAndThumbnails()
		{
			byte[] png = Png();
			// With draw 0 the saved image must match the upload byte for byte, and the second
			// token names a thumbnail that must be 70x50.
			string[] plain = Result(Post(Page, "photo.png", png, "uptype", "2", "draw", "0")).Split(' ');
			Assert.Equal(png, File.ReadAllBytes(Path.Combine(Upload, plain[0])));
			using (var thumbnail = new Bitmap(Path.Combine(Upload, plain[1])))
				Assert.Equal(new Size(70, 50), thumbnail.Size);

			// 右下角的文字水印, 替换上一张图片及其缩略图
			string[] text = Result(Post(Page, "photo.png", png, "uptype", "2", "draw", "1", "text", "Tallelor", "place", "4", "replace", "upload/" + plain[0])).Split(' ');
			// The text watermark at place 4 must change pixels in the lower-right box from
			// (100,100) to (200,150) and leave the upper-left quarter unchanged, and the replaced
			// image and its thumbnail must both be gone.
			Assert.True(File.Exists(Path.Combine(Upload, text[1])));
			Assert.False(File.Exists(Path.Combine(Upload, plain[0])));
			Assert.False(File.Exists(Path.Combine(Upload, plain[1])));
			Assert.True(Differs(text[0], 100, 100, 200, 150));
			Assert.False(Differs(text[0], 0, 0, 100, 75));

			// 调色板(8位索引)图片的文字水印
			byte[] indexed = Png(new Bitmap(200, 150, PixelFormat.Format8bppIndexed));
			// An 8-bit palette image gets the same text watermark; the test checks only that the
			// saved bytes differ from the upload and that a thumbnail exists.
			string[] drawn = Result(Post(Page, "photo.png", indexed, "uptype", "2", "draw", "1", "text", "Tallelor")).Split(' ');
			Assert.NotEqual(indexed, File.ReadAllBytes(Path.Combine(Upload, drawn[0])));
			Assert.True(File.Exists(Path.Combine(Upload, drawn[1])));

			// 左上角的图标水印(example/logo.png, 40x20)
			string[] logo = Result(Post(Page, "photo.png", png, "uptype", "2", "draw", "2", "place", "0")).Split(' ');
			// The logo at place 0 must change pixels in the 40x20 box that starts at (8,8), while
			// the area right of and below that box stays the plain fill colour.
			Assert.True(Differs(logo[0], 8, 8, 48, 28));
			Assert.False(Differs(logo[0], 48, 28, 200, 150));

			// 以同一文件名替换: 新保存的图片及其缩略图留下
			Post(Page, "photo.png", png, "uptype", "2", "name", "avatar");
			// The first post already saved avatar.png, so replacing it under the same name must
			// not delete the file that was just written or its thumbnail.
			Assert.Equal("avatar.png avatar_Small.jpg", Result(Post(Page, "photo.png", png, "uptype", "2", "name", "avatar", "replace", "upload/avatar.png")));
			Assert.Equal(png, File.ReadAllBytes(Path.Combine(Upload, "avatar.png")));
			Assert.True(File.Exists(Path.Combine(Upload, "avatar_Small.jpg")));
		}

		[Fact]
		public void RefusesFormsPostedFromAnotherSite()
		{
			string[] before = Saved();
			// A missing Referer header and a foreign one both get the refusal text as the whole
			// response body, not inside the Result paragraph.
			Assert.Equal(Refused, Post(null, "cv.zip", new byte[] { 1 }, "uptype", "1"));
			Assert.Equal(Refused, Post("http://jobs.example.net/Default.aspx", "cv.zip", new byte[] { 1 }, "uptype", "1"));
			Assert.Equal(before, Saved());
		}

		/// <summary>
		/// fields are read as name/value pairs, so an odd count throws at fields[i + 1]; every post
		/// goes to Page, and referer only sets the header.
		/// </summary>
		static string Post(string referer, string fileName, byte[] content, params string[] fields)
		{
			var form = new MultipartFormDataContent();
			form.Add(new StringContent(ViewState()), "__VIEWSTATE");
			for (int i = 0; i < fields.Length; i += 2)
				form.Add(new StringContent(fields[i + 1]), fields[i]);
			// The quoted file name ends up in the part's Content-Disposition; an empty name is
			// what the page reports as no file chosen.
			form.Add(new ByteArrayContent(content), "Upfile", "\"" + fileName + "\"");
			var request = new HttpRequestMessage(HttpMethod.Post, Page) { Content = form };
			if (referer != null)
				request.Headers.Referrer = new Uri(referer);
			// Blocks on the task and returns the body whatever the status code, so tests compare
			// message text rather than status.
			return Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		/// 页面的__VIEWSTATE; 第一次请求等待主机启动并编译页面
		/// </summary>
		static string ViewState()
		{
			// Each failed GET surfaces as AggregateException from .Result and is retried after a
			// one-second sleep; once i reaches 180 the filter no longer matches and the exception
			// escapes. A page without the field gives "" rather than null, which also ends the
			// loop.
			for (int i = 0; viewState == null; i++)
			{
				try
				{
					string html = Client.GetStringAsync(Page).Result;
					viewState = Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
				}
				catch (AggregateException) when (i < 180)
				{
					Thread.Sleep(1000);
				}
			}
			return viewState;
		}

		static string Result(string html)
		{
			// Lazy match of the first Result paragraph; a page without one gives "".
			return Regex.Match(html, "<p id=\"Result\">(.*?)</p>").Groups[1].Value;
		}

		static string[] Saved()
		{
			// A missing folder counts as empty, so a before/after check still works ahead of the
			// first upload.
			return Directory.Exists(Upload) ? Directory.GetFiles(Upload).OrderBy(f => f).ToArray() : new string[0];
		}

		static byte[] Png()
		{
			// The fill colour must equal the reference colour in Differs, or every region would
			// count as changed.
			var image = new Bitmap(200, 150);
			using (var g = Graphics.FromImage(image))
				g.Clear(Color.FromArgb(40, 160, 90));
			return Png(image);
		}

		static byte[] Png(Bitmap image)
		{
			// Disposes the bitmap it is given, so callers must not use that bitmap afterwards.
			using (image)
			using (var stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// 保存的图片在该区域内是否有像素不同于上传的纯色图片
		/// </summary>
		static bool Differs(string saved, int left, int top, int right, int bottom)
		{
			// Bounds are exclusive on the right and bottom; any pixel whose ARGB value differs
			// from the fill colour returns true, and coordinates outside the image make GetPixel
			// throw.
			using (var image = new Bitmap(Path.Combine(Upload, saved)))
			{
				for (int x = left; x < right; x++)
					for (int y = top; y < bottom; y++)
						if (image.GetPixel(x, y).ToArgb() != Color.FromArgb(40, 160, 90).ToArgb())
							return true;
			}
			return false;
		}
	}
}
