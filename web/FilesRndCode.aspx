<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesRndCode" %>
