<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesUser" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 用户管理</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box">
<h2>用户管理</h2>
<p><a href="FilesUserAdd.aspx?p=<%= CurPage %>">添加用户</a> · <a href="FilesExplorer.aspx">返回文件浏览</a></p>
<form method="post" action="FilesUser.aspx?p=<%= CurPage %>">
<table>
<tr><th></th><th>用户名</th><th>类型</th><th>文件类型</th><th>管理目录</th><th>上传限制(KB)</th><th></th></tr>
<asp:Repeater id="FilesUsers" runat="server" OnItemCreated="FilesUsers_ItemCreated"><ItemTemplate>
<tr><td><input type="checkbox" name="UserID" value="<%# Server.HtmlEncode(Eval("SpbUserID").ToString()) %>"></td><td><%# Server.HtmlEncode(Eval("SpbUserID").ToString()) %></td>
<td><%# UserType(Eval("SpbUserGrade").ToString()) %></td><td><%# Server.HtmlEncode(Eval("UserFileType").ToString()) %></td>
<td><%# Server.HtmlEncode(Eval("UserRootDir").ToString()) %></td><td><%# Eval("MaxFileSize") %></td>
<td><a href="FilesUserModify.aspx?id=<%# Str.UrlEnc(Eval("SpbUserID").ToString()) %>&amp;p=<%# CurPage %>">修改</a></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><input type="submit" value="删除选中的用户" onclick="return confirm('确定要删除选中的用户吗？')"></p>
</form>
<p>共 <%= UserCount %> 个用户，第 <%= CurPage %>/<%= PageCount %> 页
<% if (CurPage > 1) { %><a href="FilesUser.aspx?p=<%= CurPage-1 %>">上一页</a><% } %>
<% if (CurPage < PageCount) { %><a href="FilesUser.aspx?p=<%= CurPage+1 %>">下一页</a><% } %></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
