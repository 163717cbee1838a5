<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesLoginOut" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 退出登录</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 退出登录</h3>
<p>你已经退出登录。<a href="FilesLogin.aspx?ref=<%=Str.UrlEnc(RefUrl)%>">重新登录</a></p>
</body>
</html>
