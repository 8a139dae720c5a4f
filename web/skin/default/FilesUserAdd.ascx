<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesUserAdd" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 添加用户</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>添加用户</h2>
<spb:SpbPanel id="FormItemErr" runat="server"><p class="err"><%= FormItemErrInfo %></p></spb:SpbPanel>
<form method="post" action="FilesUserAdd.aspx?p=<%= CurPage %>">
<p>用户名：<input name="UserID" maxlength="12" value="<%= Server.HtmlEncode(UserID) %>"></p>
<p>密　码：<input type="password" name="UserPwd" maxlength="32"> (6-32位)</p>
<p>类　型：<label><input type="radio" name="UserType" value="Admin"> 管理员</label>
<label><input type="radio" name="UserType" value="Normal" checked> 普通用户</label>
<label><input type="radio" name="UserType" value="ReadOnly"> 只读用户</label></p>
<p>文件类型：<input name="UserFileType" value="<%= Server.HtmlEncode(UserFileType) %>"> (如 txt|jpg，* 为所有类型)</p>
<p>管理目录：<input name="UserRootDir" value="<%= Server.HtmlEncode(UserRootDir) %>"></p>
<p>默认目录：<input name="UserDefaultDir" value="<%= Server.HtmlEncode(UserDefaultDir) %>"></p>
<p>上传限制：<input name="MaxFileSize" size="8" value="<%= MaxFileSize %>"> KB</p>
<p>每页目录数：<input name="DirPageSize" size="4" value="<%= DirPageSize %>"> 每页文件数：<input name="FilePageSize" size="4" value="<%= FilePageSize %>"></p>
<p><input type="submit" value="添 加"> <a href="FilesUser.aspx?p=<%= CurPage %>">返回用户管理</a></p>
</form>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
