<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesUserConfig" %>
