<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesSkinSet" %>
