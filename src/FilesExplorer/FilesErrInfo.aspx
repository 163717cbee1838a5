<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesErrInfo" %>
