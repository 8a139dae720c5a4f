<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesCmdExec" %>
