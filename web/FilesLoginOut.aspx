<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesLoginOut" %>
