<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesLoginIn" %>
