<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesUserConfig" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 我的资料</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>我的资料：<%= Server.HtmlEncode(UserID) %></h2>
<spb:SpbPanel id="FormItemErr" runat="server"><p class="err"><%= FormItemErrInfo %></p></spb:SpbPanel>
<form method="post" action="FilesUserConfig.aspx?p=<%= CurPage %>">
<input type="hidden" name="UserType" value="<%= UserType=="1"? "Admin" : "Normal" %>">
<p>类　型：<%= UserTypeName %></p>
<p>文件类型：<input name="UserFileType" readonly value="<%= Server.HtmlEncode(UserFileType) %>"></p>
<p>管理目录：<input name="UserRootDir" readonly value="<%= Server.HtmlEncode(UserRootDir) %>"></p>
<p>上传限制：<input name="MaxFileSize" readonly size="8" value="<%= MaxFileSize %>"> KB</p>
<p>默认目录：<input name="UserDefaultDir" value="<%= Server.HtmlEncode(UserDefaultDir) %>"></p>
<p>每页目录数：<input name="DirPageSize" size="4" value="<%= DirPageSize %>"> 每页文件数：<input name="FilePageSize" size="4" value="<%= FilePageSize %>"></p>
<p>原密码：<input type="password" name="UserPwdOld" maxlength="32"> (必填)</p>
<p>新密码：<input type="password" name="UserPwd" maxlength="32"> (不修改请留空)</p>
<p><input type="submit" value="保 存"> <a href="FilesExplorer.aspx">返回文件浏览</a></p>
</form>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
