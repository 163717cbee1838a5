<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesUser" %>
