<%@ Control Language="C#" Inherits="RalroZo.FilesNet.Skins" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 命令</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>命令：<%= Server.HtmlEncode(Request.QueryString["path"]) %></h2>
<form method="get" action="FilesOper.aspx"><input type="hidden" name="act" value="creFile"><input type="hidden" name="path" value="<%= Server.HtmlEncode(Request.QueryString["path"]) %>">
<p>新建文件：<input name="key"> <input type="submit" value="新建"></p></form>
<form method="get" action="FilesOper.aspx"><input type="hidden" name="act" value="creDir"><input type="hidden" name="path" value="<%= Server.HtmlEncode(Request.QueryString["path"]) %>">
<p>新建目录：<input name="key"> <input type="submit" value="新建"></p></form>
<form method="get" action="FilesOper.aspx"><input type="hidden" name="act" value="rar"><input type="hidden" name="path" value="<%= Server.HtmlEncode(Request.QueryString["path"]) %>">
<p>压缩当前目录为：<input name="key" value="archive.rar"> <input type="submit" value="压缩"></p></form>
<p><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(Request.QueryString["path"]) %>">返回目录</a></p>
</div>
</body>
</html>
