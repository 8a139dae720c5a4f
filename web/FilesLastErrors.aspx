<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesLastErrors" %>
