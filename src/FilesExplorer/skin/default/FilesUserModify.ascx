<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesUserModify" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 修改用户</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 修改用户</h3>
<Pribenix:PribenixPanel id="FormItemErr" runat="server"><p style="color:#FF3333"><%=FormItemErrInfo%></p></Pribenix:PribenixPanel>
<form method="post" action="FilesUserModify.aspx?p=<%=CurPage%>">
<p>用户名：<input type="text" name="UserID" readonly value="<%=Str.InputEnc(UserID)%>"></p>
<p>密　码：<input type="password" name="UserPwd" maxlength="32">（不修改请留空）</p>
<p>管理员：<input type="checkbox" name="UserType" value="Admin"<%=GetCheckAttr(1)%>></p>
<p>文件类型：<input type="text" name="UserFileType" value="<%=Str.InputEnc(UserFileType)%>">（* 为全部，或如 txt|jpg|gif）</p>
<p>管理目录：<input type="text" name="UserRootDir" value="<%=Str.InputEnc(UserRootDir)%>"></p>
<p>默认目录：<input type="text" name="UserDefaultDir" value="<%=Str.InputEnc(UserDefaultDir)%>"></p>
<p>最大文件：<input type="text" name="MaxFileSize" value="<%=MaxFileSize%>"> K</p>
<p>每页目录数：<input type="text" name="DirPageSize" value="<%=DirPageSize%>"> 每页文件数：<input type="text" name="FilePageSize" value="<%=FilePageSize%>"></p>
<p><input type="submit" value="修改"> <a href="FilesUser.aspx?p=<%=CurPage%>">返回用户列表</a></p>
</form>
</body>
</html>
