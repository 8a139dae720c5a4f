<%@ Control Language="C#" Inherits="RalroZo.FilesNet.UCFilesErrInfo" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Files.Net - 错误信息</title><link rel="stylesheet" href="skin/default/files.css"></head>
<body>
<div class="box small">
<h2>错误信息</h2>
<p class="err" id="errMsg">发生了未知的错误！</p>
<script>
var errInfo = {
	errPath: "路径或文件名不正确！",
	errFilePath: "文件不存在或无法读取！",
	errFileName: "文件名不正确！",
	errDirName: "目录名不正确！",
	errFileType: "您没有权限使用该类型的文件！",
	errDBPathConf: "数据库路径配置不正确！",
	errOpenDB: "打开数据库失败！",
	errReadDB: "读取数据库失败！",
	errExecDB: "执行数据库操作失败！",
	errLoginIn: "用户名或密码不正确！",
	errLoginCode: "验证码不正确！",
	errUserID: "用户名不正确！",
	userNotExist: "该用户不存在！",
	noFileAuthorization: "您没有权限操作该文件！",
	noDirAuthorization: "您没有权限访问该目录！",
	noUserAuthorization: "您没有权限管理用户！",
	noRarExtAuthorization: "您没有权限解压文件！",
	fileNotExist: "文件不存在！",
	dirNotExist: "目录不存在！",
	curDirNotExist: "当前目录不存在！",
	creFileExists: "要新建的文件已经存在！",
	creDirExists: "要新建的目录已经存在！",
	errCreFile: "新建文件失败！",
	errCreDir: "新建目录失败！",
	renFileExist: "目标文件已经存在，无法改名！",
	renDirExist: "目标目录已经存在，无法改名！",
	errRenFile: "文件改名失败！",
	errRenDir: "目录改名失败！",
	errDelFile: "删除文件失败！",
	errDelDir: "删除目录失败！",
	errListSubDir: "读取子目录列表失败！",
	errListSubFile: "读取文件列表失败！"
};
var errType = "<%= ErrType %>";
if (errInfo.hasOwnProperty(errType)) document.getElementById("errMsg").innerHTML = errInfo[errType];
</script>
<p>错误代码：<%= Server.HtmlEncode(Request.QueryString["e"]) %></p>
<p><a href="<%= Server.HtmlEncode(RefUrl) %>">返回</a> · <a href="FilesExplorer.aspx">文件浏览</a></p>
</div>
<p class="foot">Files.Net · 执行时间 <%= precessTime %> 毫秒</p>
</body>
</html>
