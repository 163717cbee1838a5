<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesIndex" %>
