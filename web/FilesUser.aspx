<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesUser" %>
