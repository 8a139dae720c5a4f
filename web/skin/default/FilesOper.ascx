<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesOper" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 操作完成</title><link rel="stylesheet" href="skin/default/files.css">
<meta http-equiv="refresh" content="2;url=FilesExplorer.aspx?path=<%= Str.UrlEnc(CurPath) %>&amp;d=<%= DirPage %>&amp;f=<%= FilePage %>"></head>
<body>
<div class="box small">
<h2>操作完成</h2>
<p><%= Request["act"]=="rar"? "压缩任务已开始，稍后刷新目录即可看到 "+Server.HtmlEncode(KeyStr)+"。" : Request["act"]=="ext"? "解压任务已开始，稍后刷新目录即可看到解压的文件。" : "操作已完成。" %></p>
<p><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurPath) %>&amp;d=<%= DirPage %>&amp;f=<%= FilePage %>">返回目录 <%= Server.HtmlEncode(CurPath) %></a></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
