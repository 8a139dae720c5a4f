<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesEdit" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 保存成功</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>文件已保存</h2>
<p><%= Server.HtmlEncode(FileKey) %> 已保存。</p>
<p><a href="FilesEdit.aspx?key=<%= Str.UrlEnc(FileKey) %>">继续编辑</a> · <a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(FileDir) %>">返回目录 <%= Server.HtmlEncode(FileDir) %></a></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
