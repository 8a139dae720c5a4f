<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesOper" %>
