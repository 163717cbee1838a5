<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesUserModify" %>
