<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesEditOK" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 保存文件</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 保存文件</h3>
<p>文件 <%=Str.HtmlEnc(FilePath)%> 已保存。
<a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(Str.GetMainName(FilePath, '/') + "/")%>">返回所在目录</a>
<a href="FilesEdit.aspx?key=<%=Str.UrlEnc(FilePath)%>">继续编辑</a></p>
</body>
</html>
