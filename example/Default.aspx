<%@ Page Language="C#" %>
<%@ Import Namespace="Tallelor.Common" %>
<script runat="server">
	/// <summary>
	/// 上传示例: 只接受本站提交的表单, 按字段设置UpLoadFile后保存
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!WebContext.IsPost())
			return;

		WebContext.SelfPostForm();

		UpLoadFile up = new UpLoadFile();
		up.Upfile = Upfile;
		up.UpType = WebContext.GetString("uptype");
		up.FilePath = "upload/";
		up.UpImage_IsDraw = WebContext.GetInt("draw", 0);
		up.UpImage_DrawText = WebContext.GetString("text");
		up.UpImage_DrawXYType = WebContext.GetInt("place", 0);
		up.UpImage_DrawPicPath = "logo.png";
		up.UpImage_DrawFont = null;
		up.UpImage_DrawFontSize = 0;
		string name = WebContext.GetString("name");
		if (name != "")
			up.FileName = name;
		string replace = WebContext.GetString("replace");
		if (replace != "")
			up.DeleteFilePath = replace;
		up.SaveFile();

		Result.InnerText = up.ErrorMessage != "" ? up.ErrorMessage : up.MaxFileName + " " + up.MinFileName;
	}
</script>
<!DOCTYPE html>
<html>
<head><title>Tallelor.Common 上传示例</title></head>
<body>
	<form runat="server" enctype="multipart/form-data">
		<p>文件: <input type="file" runat="server" id="Upfile" /></p>
		<p>类型: <select name="uptype"><option value="1">文件</option><option value="2">图片</option></select></p>
		<p>水印: <select name="draw"><option value="0">无</option><option value="1">文字</option><option value="2">图标</option></select>
			文字 <input name="text" /> 位置 <input name="place" value="4" size="2" /> (0 左上, 1 左下, 2 居中, 3 右上, 4 右下)</p>
		<p>保存为: <input name="name" placeholder="不含扩展名" /> 替换文件: <input name="replace" placeholder="upload/..." /></p>
		<p><input type="submit" value="上传" /></p>
		<p id="Result" runat="server"></p>
	</form>
</body>
</html>
