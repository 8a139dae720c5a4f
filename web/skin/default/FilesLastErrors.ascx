<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesLastErrors" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 最近错误</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box">
<h2>最近发生的错误</h2>
<table>
<tr><th>时间</th><th>页面</th><th>方法</th><th>错误信息</th></tr>
<asp:Repeater id="FilesExceptions" runat="server"><ItemTemplate>
<tr><td><%# ((object[])Container.DataItem)[1] %></td><td><%# Server.HtmlEncode(Convert.ToString(((object[])Container.DataItem)[2])) %></td>
<td><%# ((object[])Container.DataItem)[3] %></td><td><pre><%# Server.HtmlEncode(Convert.ToString(((object[])Container.DataItem)[0])) %></pre></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<form method="post" action="FilesLastErrors.aspx"><input type="hidden" name="act" value="ClearExceptions"><input type="submit" value="清除错误记录"></form>
<p><a href="FilesExplorer.aspx">返回文件浏览</a></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
