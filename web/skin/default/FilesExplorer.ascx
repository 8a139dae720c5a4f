<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesIndex" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - <%= Server.HtmlEncode(CurrentPath) %></title><link rel="stylesheet" href="skin/default/files.css">
<script>
var curPath = "<%= Str.JsParamEnc(CurrentPath) %>", curPages = "&d=<%= CurDirPage %>&f=<%= CurFilePage %>";
function oper(act, a) {
	var key = a.getAttribute("data-key"), url = "FilesOper.aspx?act=" + act + "&path=" + encodeURIComponent(curPath) + "&key=" + encodeURIComponent(key) + curPages;
	if (act == "ren" || act == "renDir") {
		var name = prompt("新名称：", key);
		if (!name || name == key) return false;
		url += "&newName=" + encodeURIComponent(name);
	} else if (!confirm("确定要删除 " + key + " 吗？")) return false;
	location.href = url;
	return false;
}
</script>
</head>
<body>
<div class="head">Files.Net
<a href="FilesExplorer.aspx">我的目录</a>
<a href="FilesUserConfig.aspx">我的资料</a>
<spb:SpbPanel id="FilesUserManage" runat="server"><a href="FilesUser.aspx">用户管理</a> <a href="FilesLastErrors.aspx">最近错误</a></spb:SpbPanel>
<spb:SpbPanel id="FilesCmdExec" runat="server"><a href="FilesCmdExec.aspx?path=<%= Str.UrlEnc(CurrentPath) %>">命令</a></spb:SpbPanel>
<% string[] skinList = System.Configuration.ConfigurationManager.AppSettings["FilesSkins"].Split(';'); for (int i = 0; i < skinList.Length; i++) { %><a href="FilesSkinSet.aspx?act=setSkin&amp;id=<%= i %>">皮肤:<%= Server.HtmlEncode(skinList[i].Split('|')[0]) %></a><% } %>
<a href="FilesLoginOut.aspx">退出</a>
</div>
<div class="box">
<p>当前目录：<b><%= Server.HtmlEncode(CurrentPath) %></b>　<spb:SpbLabel id="BackToParent" runat="server">返回上级目录</spb:SpbLabel></p>
<spb:SpbPanel id="OutOfRootDir" runat="server"><p class="err">该目录不在您的管理目录 <%= Server.HtmlEncode(UserRootPath) %> 之内！ <a href="FilesExplorer.aspx">返回我的目录</a></p></spb:SpbPanel>
<spb:SpbPanel id="DirNotExists" runat="server"><p class="err">该目录不存在！</p></spb:SpbPanel>
<spb:SpbPanel id="DirAccessDenied" runat="server"><p class="err">没有权限读取该目录！</p></spb:SpbPanel>
<p>
<form class="inline" method="get" action="FilesExplorer.aspx"><input type="hidden" name="path" value="<%= Server.HtmlEncode(CurrentPath) %>">
文件过滤：<input name="FileFilter" size="10" value="<%= Server.HtmlEncode(FileFilter) %>"> <input type="submit" value="过滤"></form>
<form class="inline" method="get" action="FilesOper.aspx"><input type="hidden" name="act" value="creFile"><input type="hidden" name="path" value="<%= Server.HtmlEncode(CurrentPath) %>">
新文件：<input name="key" size="12"> <input type="submit" value="新建"></form>
<form class="inline" method="get" action="FilesOper.aspx"><input type="hidden" name="act" value="creDir"><input type="hidden" name="path" value="<%= Server.HtmlEncode(CurrentPath) %>">
新目录：<input name="key" size="12"> <input type="submit" value="新建"></form>
<a href="FilesUpload.aspx?path=<%= Str.UrlEnc(CurrentPath) %>">上传文件</a>
</p>
<spb:SpbPanel id="FilesPastCont" runat="server"><form class="inline" method="post" action="FilesOper.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage %>&amp;f=<%= CurFilePage %>">
<input type="hidden" name="act" value="paste"><input type="submit" value="粘贴到当前目录"></form></spb:SpbPanel>
<form method="post" action="FilesOper.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage %>&amp;f=<%= CurFilePage %>">
<table>
<tr><th></th><th>名称</th><th>大小</th><th>修改时间</th><th>操作</th></tr>
<asp:Repeater id="SubDirs" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="SubDir" value="<%# Server.HtmlEncode(FilesNameEnc((string)Container.DataItem)) %>"></td>
<td>[<a href="FilesExplorer.aspx?path=<%# Str.UrlEnc(CurrentPath+Container.DataItem+"/") %>"><%# Server.HtmlEncode((string)Container.DataItem) %></a>]</td><td>目录</td><td></td>
<td><a href="#" data-key="<%# Server.HtmlEncode((string)Container.DataItem) %>" onclick="return oper('renDir', this)">改名</a>
<a href="#" data-key="<%# Server.HtmlEncode((string)Container.DataItem) %>" onclick="return oper('delDir', this)">删除</a></td></tr>
</ItemTemplate></asp:Repeater>
<asp:Repeater id="SubFiles" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="SubFile" value="<%# Server.HtmlEncode(FilesNameEnc(GetFileInfo(Container.DataItem).Name)) %>"></td>
<td><a href="FilesDown.aspx?key=<%# Str.UrlEnc(CurrentPath+GetFileInfo(Container.DataItem).Name) %>"><%# Server.HtmlEncode(GetFileInfo(Container.DataItem).Name) %></a></td>
<td><%# GetFileInfo(Container.DataItem).Length %></td><td><%# GetFileInfo(Container.DataItem).LastWriteTime.ToString("yyyy-MM-dd HH:mm") %></td>
<td><a href="FilesEdit.aspx?key=<%# Str.UrlEnc(CurrentPath+GetFileInfo(Container.DataItem).Name) %>">编辑</a>
<a href="#" data-key="<%# Server.HtmlEncode(GetFileInfo(Container.DataItem).Name) %>" onclick="return oper('ren', this)">改名</a>
<a href="#" data-key="<%# Server.HtmlEncode(GetFileInfo(Container.DataItem).Name) %>" onclick="return oper('del', this)">删除</a></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>选中项：<button name="act" value="copy">复制</button> <button name="act" value="cut">剪切</button>
<button name="act" value="del" onclick="return confirm('确定要删除选中的项目吗？')">删除</button>
<spb:SpbPanel id="FilesRarExt" runat="server"><button name="act" value="ext">解压 .rar</button></spb:SpbPanel></p>
</form>
<p><%= DirectoryCount %> 个目录，第 <%= CurDirPage %>/<%= DirPageCount %> 页
<% if (CurDirPage > 1) { %><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage-1 %>&amp;f=<%= CurFilePage %>&amp;FileFilter=<%= Str.UrlEnc(FileFilter) %>">上一页</a><% } %>
<% if (CurDirPage < DirPageCount) { %><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage+1 %>&amp;f=<%= CurFilePage %>&amp;FileFilter=<%= Str.UrlEnc(FileFilter) %>">下一页</a><% } %>
　<%= FileCount %> 个文件，第 <%= CurFilePage %>/<%= FilePageCount %> 页
<% if (CurFilePage > 1) { %><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage %>&amp;f=<%= CurFilePage-1 %>&amp;FileFilter=<%= Str.UrlEnc(FileFilter) %>">上一页</a><% } %>
<% if (CurFilePage < FilePageCount) { %><a href="FilesExplorer.aspx?path=<%= Str.UrlEnc(CurrentPath) %>&amp;d=<%= CurDirPage %>&amp;f=<%= CurFilePage+1 %>&amp;FileFilter=<%= Str.UrlEnc(FileFilter) %>">下一页</a><% } %></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
