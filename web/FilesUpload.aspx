<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesUpload" %>
