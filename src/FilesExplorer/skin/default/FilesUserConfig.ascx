<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesUserConfig" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 个人设置</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 个人设置</h3>
<Pribenix:PribenixPanel id="FormItemErr" runat="server"><p style="color:#FF3333"><%=FormItemErrInfo%></p></Pribenix:PribenixPanel>
<p>用户名：<%=Str.HtmlEnc(UserID)%>　类型：<%=UserTypeName%>　文件类型：<%=Str.HtmlEnc(UserFileType)%>　管理目录：<%=Str.HtmlEnc(UserRootDir)%></p>
<form method="post" action="FilesUserConfig.aspx">
<p>原密码：<input type="password" name="UserPwdOld" maxlength="32"></p>
<p>新密码：<input type="password" name="UserPwd" maxlength="32">（不修改请留空）</p>
<p>默认目录：<input type="text" name="UserDefaultDir" value="<%=Str.InputEnc(UserDefaultDir)%>"></p>
<p>最大文件：<%=MaxFileSize%> K</p>
<p>每页目录数：<input type="text" name="DirPageSize" value="<%=DirPageSize%>"> 每页文件数：<input type="text" name="FilePageSize" value="<%=FilePageSize%>"></p>
<p><input type="submit" value="保存"> <a href="FilesExplorer.aspx">返回文件管理</a></p>
</form>
</body>
</html>
