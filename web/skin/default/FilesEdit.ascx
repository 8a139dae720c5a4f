<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesEdit" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 编辑 <%= Server.HtmlEncode(FileKey) %></title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box">
<h2>编辑文件 <%= Server.HtmlEncode(FileKey) %></h2>
<form method="post" action="FilesEdit.aspx">
<input type="hidden" name="act" value="saveEdit"><input type="hidden" name="key" value="<%= Server.HtmlEncode(FileKey) %>">
<p><textarea name="fileCont" rows="24" style="width:100%"><%= Server.HtmlEncode(FileContent) %></textarea></p>
<p><input type="submit" value="保 存"> <a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(FileDir) %>">返回目录</a></p>
</form>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
