<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesIndex" %>
