<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesUpload" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 上传文件</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box">
<h2>上传文件到 <%= Server.HtmlEncode(CurrentPath) %></h2>
<spb:SpbPanel id="formUpload" runat="server">
<form method="post" action="FilesUpload.aspx" enctype="multipart/form-data">
<input type="hidden" name="path" value="<%= Server.HtmlEncode(CurrentPath) %>">
<p>允许的文件类型：<%= Server.HtmlEncode(AuthFileType) %>，单个文件须小于 <%= MaxFileSize/1024 %> KB</p>
<p><input type="file" name="upFiles" multiple> (可选择多个文件)</p>
<spb:SpbPanel id="RarExtract" runat="server"><p><label><input type="checkbox" name="RarExtract" value="true"> 上传后解压 .rar 文件</label></p></spb:SpbPanel>
<p><input type="submit" value="上 传"></p>
</form>
</spb:SpbPanel>
<asp:Repeater id="upFilesInfo" runat="server">
<HeaderTemplate><table><tr><th>#</th><th>源文件</th><th>保存为</th><th>状态</th><th>大小(字节)</th></tr></HeaderTemplate>
<ItemTemplate><tr><td><%# Eval("upNum") %></td><td><%# Server.HtmlEncode(Eval("sourceFile").ToString()) %></td><td><%# Server.HtmlEncode(Eval("destFile").ToString()) %></td>
<td><%# Eval("upState") %></td><td><%# Eval("fileSize") %></td></tr></ItemTemplate>
<FooterTemplate></table><p>成功 <%# UploadCount %> 个，失败 <%# UpFailCount %> 个。<a href="FilesUpload.aspx?path=<%# Str.UrlEnc(CurrentPath) %>">继续上传</a></p></FooterTemplate>
</asp:Repeater>
<p><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurrentPath) %>">返回目录</a></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
