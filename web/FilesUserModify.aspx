<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesUserModify" %>
