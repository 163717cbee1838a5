<%@ Page ValidateRequest="false" Language="C#" Inherits="RalroZo.FilesWebPages.FilesEdit" %>
