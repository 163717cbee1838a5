<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesLoginIn" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 用户登录</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 用户登录</h3>
<form method="post" action="FilesLogin.aspx?ref=<%=Str.UrlEnc(RefUrl)%>">
<p>用户名：<input type="text" name="UserName" maxlength="12"></p>
<p>密　码：<input type="password" name="UserPwd" maxlength="32"></p>
<Pribenix:PribenixPanel id="FilesLoginCode" runat="server">
<p>验证码：<input type="text" name="LoginCode" maxlength="9"> <img src="FilesRndCode.aspx?n=4" alt="验证码"></p>
</Pribenix:PribenixPanel>
<p><input type="submit" value="登录"></p>
</form>
</body>
</html>
