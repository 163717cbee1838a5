<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesLoginOut" %>
