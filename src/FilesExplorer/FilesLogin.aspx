<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesLoginIn" %>
