<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesUserAdd" %>
