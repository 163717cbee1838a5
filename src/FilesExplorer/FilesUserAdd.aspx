<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesUserAdd" %>
