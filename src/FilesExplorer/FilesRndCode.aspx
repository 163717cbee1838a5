<%@ Page Language="C#" Inherits="RalroZo.FilesWebPages.FilesRndCode" %>
