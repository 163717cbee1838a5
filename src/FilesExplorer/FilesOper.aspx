<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesOper" %>
