<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesDown" %>
