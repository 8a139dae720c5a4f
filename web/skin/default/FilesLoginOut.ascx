<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesLoginOut" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 退出</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>您已退出 Files.Net</h2>
<p><a href="FilesLogin.aspx?ref=<%= Str.UrlEnc(RefUrl) %>">重新登录</a></p>
</div>
</body>
</html>
