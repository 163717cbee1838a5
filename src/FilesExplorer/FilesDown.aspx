<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesDown" %>
