<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesUpload" %>
