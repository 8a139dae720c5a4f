<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesErrInfo" %>
