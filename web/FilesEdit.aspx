<%@ Page Language="C#" Inherits="RalroZo.FilesNet.FilesEdit" ValidateRequest="false" %>
