<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesOper" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<meta http-equiv="refresh" content="1;url=FilesExplorer.aspx?path=<%=Str.UrlEnc(CurPath)%>&d=<%=DirPage%>&f=<%=FilePage%>">
<title><%=FilesSysName%> - 文件操作</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 文件操作</h3>
<p>操作已完成。<a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(CurPath)%>&d=<%=DirPage%>&f=<%=FilePage%>">返回目录 <%=Str.HtmlEnc(CurPath)%></a></p>
</body>
</html>
