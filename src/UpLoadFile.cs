/*
 * Checks a file posted through an HtmlInputFile control and saves it under a mapped server folder.
 * An image can also get a text or logo watermark and a small JPEG thumbnail beside it. Callers set
 * properties such as Upfile, FilePath, UpType, Extension and the watermark settings, then call
 * SaveFile. SaveFile runs Validate, builds the file names, writes the upload through Save or
 * SaveImage, and then removes any older file named by DeleteFilePath. The result is read back
 * through ReturnValidate, ErrorMessage, SucceedUpLoad, MaxFileName and MinFileName.
 */
using System.Data.SqlClient;
using System.Web;
using System;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
namespace Tallelor.Common {
	public class UpLoadFile {
		//文件上传的类型的文件或者图片
		public enum UpFileType {
			/// <summary>
			/// File makes SaveFile write the upload unchanged; Img sends it through SaveImage and,
			/// if enabled, thumbnail creation.
			/// </summary>
			File = 0, //普通文件
			Img = 1 //图片
		}

		//验证状体
		public enum ValidateType {
			/// <summary>
			/// Validate leaves Ok only when the file has a name, a nonzero size within MaxFileSize
			/// and an allowed extension; otherwise it stores the first failing check, taken in the
			/// order name, size, limit, extension.
			/// </summary>
			Ok = 0, //验证成功
			NoUpfile,//在文本框中输入上传文件的路径
			Extension_Error,//上传文件类型不正确
			SpaceFileSiz, //上传文件的大小为零
			OvertopFileSiz, //超出了最大文件大小
			SetWaterMarkText,//水纹标识文本并没有设置
			SetWaterMarkNotIconFile,//水纹的图片文件找不到
			SetWaterMarkIcon//在设置图片水印标识时发生未知的错误
		}
        #region 基本属性
        /// <summary>
        /// Full path of the saved upload, built by SaveFile from FilePath_ and FileName_ and later
        /// compared with the old file before deleting it.
        /// </summary>
        private string SaveFilePath;
        /// <summary>
        /// Set together with the next field by DeleteFilePath; the next one points at the old
        /// thumbnail derived from the same stem.
        /// </summary>
        private string DeleteFilePath_;
        private string DeleteFilePath_Small_;

        //文件类型（包括文件或者图片）
        private UpFileType UpType_;
        /// <summary>
        /// Maps the enum to the strings "1" and "2"; any other assigned string leaves the type
        /// unchanged, and a fresh instance reads as "1" because the enum defaults to File.
        /// </summary>
        public string UpType {
            get {
                string type = "";
                if (UpType_ == UpFileType.File) type = "1";
                if (UpType_ == UpFileType.Img) type = "2";
                return type;
            }
            set {
                if (value == "1") UpType_ = UpFileType.File;
                if (value == "2") UpType_ = UpFileType.Img;
            }
        }
        public string DeleteFilePath {
            get {
                return DeleteFilePath_;
            }
            set {
                DeleteFilePath_ = HttpContext.Current.Server.MapPath(value);
                // The old thumbnail path swaps the extension for the postfix and extension current
                // at this moment, so "/up/a.gif" maps to the disk path of "/up/a_Small.jpg"; a
                // value with no dot makes LastIndexOf return -1 and Substring throw.
                DeleteFilePath_Small_ = HttpContext.Current.Server.MapPath(value.Substring(0, value.LastIndexOf(".")) + SmallImagePostfix_ + SmallImageExtension_);
            }
        }
        //保存到服务器上文件的名称
        private string FileName_;
        public string FileName {
            get {
                return FileName_;
            }
            set {
                FileName_ = value;
            }
        }
        //文件保存的文件夹路径
        private string FilePath_;
        public string FilePath {
            get {
                // An empty folder reads as the current directory ".".
                if (FilePath_ == String.Empty)
                    FilePath_ = ".";
                return FilePath_;
            }
            set {
                FilePath_ = value;
                // A trailing slash is trimmed before MapPath, so "/upload/" becomes "/upload" and
                // then its physical folder, which is created at once if missing; setting this
                // property therefore touches the disk.
                if (FilePath_.EndsWith("/"))
                    FilePath_ = FilePath_.Substring(0, FilePath_.Length - 1);
                FilePath_ = HttpContext.Current.Server.MapPath(FilePath_);
                if (!(Directory.Exists(FilePath_)))
                    Directory.CreateDirectory(FilePath_);
            }
        }
        //得到存在服务器上的最大文件名称
        public string MaxFileName {
            get {
                // Same value as FileName, which after SaveFile includes the extension of the
                // upload.
                return FileName_;
            }
        }

        //得到存在服务器上的最小文件名称
        public string MinFileName {
            get {
                // Stays empty until SaveFile names the thumbnail.
                return SmallImageFileName_;
            }
        }

        //文件的扩展名称
        private string FileNameExtension_;
        private string FileNameExtension {
            get {
                return FileNameExtension_;
            }
            set {
                FileNameExtension_ = value;
            }
        }

        //上传文件的大小
        private int FileSize_;
        /// <summary>
        /// Filled by Validate in whole kilobytes rounded down, so a 1,500-byte upload gives 1.
        /// </summary>
        public int FileSize {
            get {
                return FileSize_;
            }
            set {
                FileSize_ = value;
            }
        }

        //允许上传的文件的字尾名称
        private string Extension_ = "jpg|png|bmp|rar|zip";
        /// <summary>
        /// Pipe-separated list without dots, compared without case against the text after the last
        /// dot of the posted name.
        /// </summary>
        public string Extension {
            get {
                return Extension_;
            }
            set {
                Extension_ = value;
            }
        }

        //允许上传文件的大小
        private int MaxFileSize_ = 300;
        /// <summary>
        /// In kilobytes, compared with the rounded-down FileSize using '&gt;': with 300, a
        /// 308,223-byte file rounds to 300 and passes, while 308,224 bytes gives 301 and fails.
        /// </summary>
        public int MaxFileSize {
            get {
                return MaxFileSize_;
            }
            set {
                MaxFileSize_ = value;
            }
        }

        //上传文件控件
        private HtmlInputFile Upfile_;
        /// <summary>
        /// Must be set before SaveFile, since Validate and the save methods read its PostedFile.
        /// </summary>
        public HtmlInputFile Upfile {
            get {
                return Upfile_;
            }
            set {
                Upfile_ = value;
            }
        }

        //验证状态的返回值
        private ValidateType ReturnValidate_;
        public ValidateType ReturnValidate {
            get {
                return ReturnValidate_;
            }
        }

        //是否对图片进行水印标识(theDrawPath)
        private bool ImageIsDraw_ = false;
        public bool ImageIsDraw {
            get {
                return ImageIsDraw_;
            }
            set {
                ImageIsDraw_ = value;
            }
        }

        //是否上传成功
        private bool SucceedUpLoad_;
        public bool SucceedUpLoad {
            get {
                return SucceedUpLoad_;
            }
        }

        //得到错误讯息
        public string ErrorMessage {
            get {
                string ErrMessage = "";
                // Ok, and any state without a case here, yields an empty message; OvertopFileSiz
                // quotes the current MaxFileSize.
                switch (ReturnValidate_) {
                    case ValidateType.NoUpfile:
                        ErrMessage = "请选择要上传的文件！";
                        break;
                    case ValidateType.Extension_Error:
                        ErrMessage = "错误：上传文件格式不正确！";
                        break;
                    case ValidateType.SpaceFileSiz:
                        ErrMessage = "错误：上传文件为零字节文件！";
                        break;
                    case ValidateType.OvertopFileSiz:
                        ErrMessage = string.Format("错误：上传文件超出最大“{0}K”限定！", MaxFileSize_.ToString());
                        break;
                    case ValidateType.SetWaterMarkNotIconFile:
                        ErrMessage = "在设置图片水印时发生错误,系统找不到相关水印图标文件,请联系管理员修改水印图标文件的路径!";
                        break;
                    case ValidateType.SetWaterMarkIcon:
                        ErrMessage = "在设置图片水印时发生未知名的错误,请联系管理员检查水印图标相关配置参数!";
                        break;
                }
                return ErrMessage;
            }
        }


        //在对图片进行处理的过程中是否生成小图片
        private bool IsMakeSmallImage_ = true;
        //生成小图片的宽度
        private int SmallImageWidth_ = 70;
        //生成小图片的高度
        private int SmallImageHeight_ = 50;
        //生成小图片的前缀
        private string SmallImagePostfix_ = "_Small";
        //生成小图片的后缀
        private string SmallImageExtension_ = ".jpg";
        //小图片文件的名称
        private string SmallImageFileName_ = "";

        //是否生成小图片
        public bool IsMakeSmallImage {
            get {
                return IsMakeSmallImage_;
            }
            set {
                IsMakeSmallImage_ = value;
            }
        }

        //生成的小图片的宽度
        public int SmallImageWidth {
            get {
                return SmallImageWidth_;
            }
            set {
                SmallImageWidth_ = value;
            }
        }
        //生成的小图片的高度
        public int SmallImageHeight {
            get {
                return SmallImageHeight_;
            }
            set {
                SmallImageHeight_ = value;
            }
        }
        //小图片的名称的前缀
        public string SmallImagePostfix {
            get {
                return SmallImagePostfix_;
            }
            set {
                SmallImagePostfix_ = value;
            }
        }
        //小图片的扩展名称
        public string SmallImageExtension {
            // Has no setter and the field is only initialized, so thumbnail names end in ".jpg",
            // which matches the JPEG that GetThumbnailImage writes.
            get {
                return SmallImageExtension_;
            }
        }
        #endregion

        #region 图片水印参数
        //是否对上传的图片进行加水印标识
        private int UpImage_IsDraw_;
        //0:表示无需画水印
        //1:表示加文字描述
        //2:表示加图片描述

        //水印位置
        private int UpImage_Draw_Mode_;

        /// <summary>
        /// Chooses the path in SaveImage: 0 saves the upload unchanged, 1 draws UpImage_DrawText, 2
        /// draws the logo at UpImage_DrawPicPath; any other value writes no file.
        /// </summary>
        public int UpImage_IsDraw {
            get {
                return UpImage_IsDraw_;
            }
            set {
                UpImage_IsDraw_ = value;
            }
        }

        //加水印的模式
        public int UpImage_Draw_Mode {
            get {
                return UpImage_Draw_Mode_;
            }
            set {
                UpImage_Draw_Mode_ = value;
            }
        }

        //离边间距
        private int WaterMark_Margin_ = 8;
        /// <summary>
        /// Pixels between the watermark and the nearest edges in GetIconDrawStation; the centered
        /// placement ignores it.
        /// </summary>
        public int WaterMark_Margin {
            get {
                return WaterMark_Margin_;
            }
            set {
                WaterMark_Margin_=value;
            }
        }
        //标识的文字
        private string UpImage_DrawText_;
        public string UpImage_DrawText {
            get {
                return UpImage_DrawText_;
            }
            set {
                // The fallback applies only when null is assigned; the field itself starts as
                // null.
                UpImage_DrawText_ = value == null ? "水印文字" : value;
            }
        }

        //字号
        private int UpImage_DrawFontSize_;
        public int UpImage_DrawFontSize {
            get {
                return UpImage_DrawFontSize_;
            }
            set {
                // Assigning 0 gives 10 points; the field stays 0 until the setter runs.
                UpImage_DrawFontSize_ = value == 0 ? 10 : value;
            }
        }

        //字体
        private string UpImage_DrawFont_;
        public string UpImage_DrawFont {
            get {
                return UpImage_DrawFont_;
            }
            set {
                UpImage_DrawFont_ = value == null ? "宋体" : value;
            }
        }

        //是否粗体
        private bool UpImage_DrawFontBold_;
        public bool UpImage_DrawFontBold {
            get {
                return UpImage_DrawFontBold_;
            }
            set {
                UpImage_DrawFontBold_ = value;
            }
        }

        //水印文字或图片
        private string UpImage_DrawPicPath_;
        /// <summary>
        /// Site-relative path without a leading slash, since WaterMark_Pic puts "/" in front of it
        /// before MapPath.
        /// </summary>
        public string UpImage_DrawPicPath {
            get {
                return UpImage_DrawPicPath_;
            }
            set {
                UpImage_DrawPicPath_ = value;
            }
        }

        //标识的自标
        private int UpImage_DrawXYType_;
        /// <summary>
        /// Placement read by GetIconDrawStation: 0 top left, 1 bottom left, 2 center, 3 top right,
        /// 4 bottom right; any other value puts the mark at 0,0.
        /// </summary>
        public int UpImage_DrawXYType {
            get {
                return UpImage_DrawXYType_;
            }
            set {
                UpImage_DrawXYType_ = value;
            }
        }
        #endregion


        //验证函数（私有）
        private void Validate() {
            // Starts from Ok so each call reports only on the current upload.
            ReturnValidate_ = ValidateType.Ok;
            if (Upfile_.PostedFile.FileName == null || Upfile_.PostedFile.FileName == String.Empty) {
                ReturnValidate_ = ValidateType.NoUpfile;
            } else {
                if (Upfile.PostedFile.ContentLength <= 0) {
                    ReturnValidate_ = ValidateType.SpaceFileSiz;
                } else {
                    FileSize_ = Upfile.PostedFile.ContentLength / 1024;
                    // Whole kilobytes compared with '>', so a file rounding to exactly the limit
                    // passes.
                    if (FileSize_ > MaxFileSize_) {
                        ReturnValidate_ = ValidateType.OvertopFileSiz;
                    } else {
                        // Takes the text after the last '.', or the whole name if there is none.
                        // The comparison below ignores case, so "JPG" matches "jpg".
                        FileNameExtension_ = Upfile.PostedFile.FileName.Substring(Upfile.PostedFile.FileName.LastIndexOf(".") + 1);
                        bool IsSucceed = false;
                        // An empty entry, such as one made by a trailing '|', would match a posted
                        // name that ends in a dot.
                        string[] tempExtension_ = Extension_.Split('|');
                        for (int i = 0; i < tempExtension_.Length; i++) {
                            if (String.Equals(tempExtension_[i], FileNameExtension_, StringComparison.OrdinalIgnoreCase)) {
                                IsSucceed = true;
                                break;
                            }
                        }
                        if (!IsSucceed) {
                            ReturnValidate_ = ValidateType.Extension_Error;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the posted bytes as they are, with no image decoding.
        /// </summary>
        private void Save(string FilePath) {
            Upfile_.PostedFile.SaveAs(FilePath);
            SucceedUpLoad_ = true;
        }

        private void SaveImage(string FilePath) {

            // Cases 1 and 2 decode and re-encode the upload, so the saved bytes differ from the
            // posted ones even though the format is kept.
            switch (UpImage_IsDraw_) {
                case 0:
                    Upfile_.PostedFile.SaveAs(FilePath);
                    SucceedUpLoad_ = true;
                    break;
                case 1:
                    WaterMark_Text(FilePath);
                    break;
                case 2:
                    WaterMark_Pic(FilePath);
                    break;
            }
            SucceedUpLoad_ = true;
        }
        //文本水印标识
        private void WaterMark_Text(string SavePath) {
            Stream theImgStream = Upfile_.PostedFile.InputStream;
            // GDI+ cannot draw onto indexed-pixel images, so such an upload is drawn on a 32-bit
            // copy, which is saved in the upload's format.
            Image theUpImg = Image.FromStream(theImgStream);
            Image theImg = (theUpImg.PixelFormat & PixelFormat.Indexed) != 0 ? new Bitmap(theUpImg) : theUpImg;
            Graphics g = Graphics.FromImage(theImg);

            Font theFont = new Font(UpImage_DrawFont, UpImage_DrawFontSize, UpImage_DrawFontBold ? FontStyle.Bold : FontStyle.Regular);
            // Measured on the image's own Graphics; the size sets the text box that
            // GetIconDrawStation places.
            SizeF fontSize = g.MeasureString(UpImage_DrawText, theFont);


            // The text is drawn on a transparent 32-bit layer the size of the image, and that
            // layer is laid over the image with one DrawImage.
            Bitmap newbmp = new Bitmap(theImg.Width, theImg.Height, PixelFormat.Format32bppArgb);
            int XWidth = theImg.Width; //主图的宽
            int XHeight = theImg.Height; //主图的高
            // 3 pixels are added to the box because the shadow copies are drawn up to 2 pixels
            // right and down of the text.
            int IWidth = (int)fontSize.Width + 3; //图标水印的宽
            int IHeight = (int)fontSize.Height + 3; //图标水印的高

            PointF DrawStation = GetIconDrawStation(XWidth, XHeight, IWidth, IHeight);

            Graphics ng = Graphics.FromImage(newbmp);
            ng.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // Four dark passes at alpha 80, offset by 0 or 1 pixel, and three lighter passes at
            // alpha 52, offset up to 2 pixels, build a soft shadow; the white text is drawn last
            // at DrawStation so it sits on top.
            Brush darkBrush = new SolidBrush(Color.FromArgb(80, Color.Black));
            Brush lightBrush = new SolidBrush(Color.FromArgb(52, Color.Black));
            ng.DrawString(UpImage_DrawText, theFont, darkBrush, DrawStation.X, DrawStation.Y);
            ng.DrawString(UpImage_DrawText, theFont, darkBrush, DrawStation.X + 1, DrawStation.Y + 1);
            ng.DrawString(UpImage_DrawText, theFont, darkBrush, DrawStation.X, DrawStation.Y + 1);
            ng.DrawString(UpImage_DrawText, theFont, darkBrush, DrawStation.X + 1, DrawStation.Y);

            ng.DrawString(UpImage_DrawText, theFont, lightBrush, DrawStation.X + 1, DrawStation.Y + 1);
            ng.DrawString(UpImage_DrawText, theFont, lightBrush, DrawStation.X, DrawStation.Y + 2);
            ng.DrawString(UpImage_DrawText, theFont, lightBrush, DrawStation.X + 2, DrawStation.Y);

            ng.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            ng.DrawString(UpImage_DrawText, theFont, Brushes.White, DrawStation.X, DrawStation.Y, StringFormat.GenericDefault);
            darkBrush.Dispose();
            lightBrush.Dispose();
            ng.Dispose();

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // newbmp must stay undisposed until this call has copied it onto the image.
            g.DrawImage(newbmp, new Rectangle(0, 0, newbmp.Width, newbmp.Height), 0, 0, newbmp.Width, newbmp.Height, GraphicsUnit.Pixel);
            g.Dispose();
            newbmp.Dispose();
            theFont.Dispose();
            // Encoded with the posted image's RawFormat; for an indexed upload it is the 32-bit
            // copy that is encoded.
            theImg.Save(SavePath, theUpImg.RawFormat);
            theImgStream.Close();
            theImg.Dispose();
            theUpImg.Dispose();
            SucceedUpLoad_ = true;
        }
        //图片水印标识
        private void WaterMark_Pic(string SavePath) {
            // An indexed-pixel upload is drawn on a 32-bit copy, as in WaterMark_Text.
            Image theUpImg = Image.FromStream(Upfile_.PostedFile.InputStream);
            Image theImg = (theUpImg.PixelFormat & PixelFormat.Indexed) != 0 ? new Bitmap(theUpImg) : theUpImg;
            // The logo is read from disk on each call, and a missing file makes Image.FromFile
            // throw out of SaveFile.
            Image theLogo = Image.FromFile(HttpContext.Current.Server.MapPath("/" + UpImage_DrawPicPath_));
            Graphics g = Graphics.FromImage(theImg);

            // Unlike the text mark, the logo is placed using its exact pixel size with no padding.
            PointF DrawStation = GetIconDrawStation(theImg.Width, theImg.Height, theLogo.Width, theLogo.Height);

            // Identity matrix except the alpha row, which scales alpha by 0.3, so a logo pixel of
            // alpha 255 is drawn at about 76, a faint overlay.
            float[][] matrixItems ={ 
							new float[] {1, 0, 0, 0, 0},
							new float[] {0, 1, 0, 0, 0},
							new float[] {0, 0, 1, 0, 0},
							new float[] {0, 0, 0, 0.3F, 0},
							new float[] {0, 0, 0, 0, 1}}; //透明水印
            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);


            ImageAttributes imgAttributes = new ImageAttributes();
            imgAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Default);


            // The logo is drawn at its own size with no scaling, at the placement truncated to
            // whole pixels.
            g.DrawImage(theLogo, new Rectangle((int)(DrawStation.X), (int)(DrawStation.Y), theLogo.Width, theLogo.Height), 0, 0, theLogo.Width, theLogo.Height, GraphicsUnit.Pixel, imgAttributes);
            g.Dispose();
            theLogo.Dispose();

            theImg.Save(SavePath, theUpImg.RawFormat);
            theImg.Dispose();
            theUpImg.Dispose();
        }

        /// <summary>
        /// Returns the top-left corner for an IWidth by IHeight mark inside a UWidth by UHeight
        /// image. For example, an 800 by 600 image with a 100 by 40 mark, margin 8 and type 4 gives
        /// X = 800 − 100 − 8 = 692 and Y = 600 − 40 − 8 = 552. Type 2 uses integer division and
        /// gives (350, 280). A mark larger than the image gets negative coordinates and lies partly
        /// off it.
        /// </summary>
        private PointF GetIconDrawStation(int UWidth, int UHeight, int IWidth, int IHeight) {
            PointF DrawStation = new PointF(0, 0);
            switch (UpImage_DrawXYType_) {
                case 0:
                    DrawStation.X = WaterMark_Margin_;
                    DrawStation.Y = WaterMark_Margin_;
                    break;
                case 1:
                    DrawStation.X = WaterMark_Margin_;
                    DrawStation.Y = UHeight - IHeight - WaterMark_Margin_;
                    break;
                case 2:
                    DrawStation.X = (UWidth - IWidth) / 2;
                    DrawStation.Y = (UHeight - IHeight) / 2;
                    break;
                case 3:
                    DrawStation.X = (UWidth - IWidth) - WaterMark_Margin_;
                    DrawStation.Y = WaterMark_Margin_;
                    break;
                case 4:
                    DrawStation.X = (UWidth - IWidth) - WaterMark_Margin_;
                    DrawStation.Y = (UHeight - IHeight) - WaterMark_Margin_;
                    break;
            }
            return DrawStation;
        }

        //压缩
        public void GetThumbnailImage(string oldimagestr, string newimagestr, int width, int height) {
            try {
                Image oldimage = Image.FromFile(oldimagestr);
                Image newimage = oldimage.GetThumbnailImage(width, height, new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
                newimage.Save(newimagestr, ImageFormat.Jpeg);
                oldimage.Dispose();
                newimage.Dispose();
            }
            catch { }
        }
        //压缩图片失败时执行的动作
        private bool ThumbnailCallback() {
            // Passed only because GetThumbnailImage takes an abort delegate.
            return true;
        }

        //判断路径是否位于文件保存的文件夹之内
        private bool IsInFolder(string path) {
            // The separator is appended before GetFullPath, so a sibling such as "upload2" does
            // not count as inside "upload", and GetFullPath resolves ".." so a name such as "..\x"
            // is rejected; case is ignored.
            string folder = Path.GetFullPath(FilePath_ + Path.DirectorySeparatorChar);
            return Path.GetFullPath(path).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        //保存文件
        public void SaveFile() {
            // Nothing is written unless validation passes; callers read ReturnValidate or
            // ErrorMessage afterwards.
            Validate();
            string SmallImageFilePath;
            if (ReturnValidate_ != ValidateType.Ok)
                return;
            if (FileName_ == null) {
                // The format "ssmsfff" repeats seconds and milliseconds. One time stamp names both
                // files, so the thumbnail shares the file's stem, as DeleteFilePath expects.
                string Stamp = DateTime.Now.ToString("yyyyMMddHHmmssmsfff");
                FileName_ = Stamp + "." + FileNameExtension_;
                SmallImageFileName_ = Stamp + SmallImagePostfix_ + SmallImageExtension_;

            } else {
                // With a caller-chosen FileName, the upload's extension is appended and the
                // thumbnail is named FileName plus postfix plus ".jpg", so "photo" with "a.png"
                // gives "photo.png" and "photo_Small.jpg"; SmallImageFileName_ is put in front, so
                // each call builds on the names of an earlier call.
                SmallImageFileName_ = SmallImageFileName_ + FileName_ + SmallImagePostfix_ + SmallImageExtension_;
                FileName_ = FileName_ + "." + FileNameExtension_;
            }
            // Uses FilePath_ as mapped by FilePath, so FilePath must be set before SaveFile.
            SaveFilePath = Path.Combine(FilePath_, FileName_);
            SmallImageFilePath = Path.Combine(FilePath_, SmallImageFileName_);
            // A rooted FileName, which Path.Combine returns unchanged, or one climbing out with
            // "..", stops here without writing, and SucceedUpLoad is not set.
            if (!IsInFolder(SaveFilePath))
                return;

            if (File.Exists(SaveFilePath))
                File.Delete(SaveFilePath);

            if (UpType_ == UpFileType.File) {
                Save(SaveFilePath);
            } else if (UpType_ == UpFileType.Img) {
                SaveImage(SaveFilePath);
                // The thumbnail is made from the saved file, so it carries any watermark; its own
                // path is checked against the folder separately.
                if (IsMakeSmallImage_ && IsInFolder(SmallImageFilePath)) {
                    if (File.Exists(SmallImageFilePath))
                        File.Delete(SmallImageFilePath);
                    GetThumbnailImage(SaveFilePath, SmallImageFilePath, SmallImageWidth_, SmallImageHeight_);
                }
            }
            // The old file is deleted only after the new one is saved, so a replacement never
            // leaves the user with no file. This runs even when no image was made. With
            // DeleteFilePath unset, File.Exists(null) is false. An old file with the new file's
            // name was overwritten by the save and is kept.
            if (File.Exists(DeleteFilePath_) && !String.Equals(Path.GetFullPath(DeleteFilePath_), Path.GetFullPath(SaveFilePath), StringComparison.OrdinalIgnoreCase)) {
                File.Delete(DeleteFilePath_);
            }
            // The old thumbnail is compared with the new thumbnail path rather than the main file,
            // so a thumbnail of the same name is kept.
            if (File.Exists(DeleteFilePath_Small_) && !String.Equals(Path.GetFullPath(DeleteFilePath_Small_), Path.GetFullPath(SmallImageFilePath), StringComparison.OrdinalIgnoreCase)) {
                File.Delete(DeleteFilePath_Small_);
            }
        }
    }
}
