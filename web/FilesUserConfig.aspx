<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesUserConfig" %>
