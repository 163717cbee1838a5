<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesUser" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 用户管理</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 用户管理</h3>
<p><a href="FilesUserAdd.aspx?p=<%=CurPage%>">添加用户</a> | <a href="FilesExplorer.aspx">返回文件管理</a></p>
<form method="post" action="FilesUser.aspx?p=<%=CurPage%>">
<table border="1" cellspacing="0" cellpadding="3" style="font-size:12px">
<tr><th>选择</th><th>用户名</th><th>类型</th><th>文件类型</th><th>管理目录</th><th>最大文件(K)</th><th>操作</th></tr>
<asp:Repeater id="FilesUsers" runat="server" OnItemCreated="FilesUsers_ItemCreated"><ItemTemplate>
<tr><td><input type="checkbox" name="UserID" value="<%# Str.InputEnc(DataBinder.Eval(Container.DataItem, "PribenixUserID").ToString()) %>"></td>
<td><%# Str.HtmlEnc(DataBinder.Eval(Container.DataItem, "PribenixUserID").ToString()) %></td>
<td><%# UserType(DataBinder.Eval(Container.DataItem, "PribenixUserGrade").ToString()) %></td>
<td><%# Str.HtmlEnc(DataBinder.Eval(Container.DataItem, "UserFileType").ToString()) %></td>
<td><%# Str.HtmlEnc(DataBinder.Eval(Container.DataItem, "UserRootDir").ToString()) %></td>
<td><%# DataBinder.Eval(Container.DataItem, "MaxFileSize") %></td>
<td><a href="FilesUserModify.aspx?id=<%# Str.UrlEnc(DataBinder.Eval(Container.DataItem, "PribenixUserID").ToString()) %>&p=<%# CurPage %>">修改</a></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>共 <%=UserCount%> 个用户，第 <%=CurPage%>/<%=PageCount%> 页：<% for (int i = 1; i <= PageCount; i ++) { %><a href="FilesUser.aspx?p=<%=i%>"><%=i%></a> <% } %></p>
<p><input type="submit" value="删除选中的用户"></p>
</form>
</body>
</html>
