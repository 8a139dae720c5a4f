<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesLoginIn" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 登录</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>Files.Net 登录</h2>
<form method="post" action="FilesLogin.aspx?ref=<%= Str.UrlEnc(RefUrl) %>">
<p><label>用户名：<input name="UserName" maxlength="12"></label></p>
<p><label>密　码：<input type="password" name="UserPwd" maxlength="32"></label></p>
<spb:SpbPanel id="FilesLoginCode" runat="server"><p><label>验证码：<input name="LoginCode" size="6" maxlength="9"></label>
<img src="FilesRndCode.aspx?n=4&amp;nTime=<%= nTime %>" alt="验证码" onclick="this.src='FilesRndCode.aspx?n=4&amp;nTime='+new Date().getTime()"></p></spb:SpbPanel>
<p><input type="submit" value="登 录"></p>
</form>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
