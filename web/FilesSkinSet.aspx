<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesSkinSet" %>
