<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesUpload" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 上传文件</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 上传文件到 <%=Str.HtmlEnc(CurrentPath)%></h3>
<Pribenix:PribenixPanel id="formUpload" runat="server">
<form method="post" action="FilesUpload.aspx" enctype="multipart/form-data">
<input type="hidden" name="path" value="<%=Str.InputEnc(CurrentPath)%>">
<p>允许的文件类型：<%=Str.HtmlEnc(AuthFileType)%>　单个文件最大：<%=MaxFileSize%> 字节</p>
<p><input type="file" name="file1"></p>
<p><input type="file" name="file2"></p>
<p><input type="file" name="file3"></p>
<p><input type="file" name="file4"></p>
<p><input type="file" name="file5"></p>
<Pribenix:PribenixPanel id="RarExtract" runat="server"><p><label><input type="checkbox" name="RarExtract" value="true"> 上传后解压缩.rar文件</label></p></Pribenix:PribenixPanel>
<p><input type="submit" value="上传"></p>
</form>
</Pribenix:PribenixPanel>
<asp:Repeater id="upFilesInfo" runat="server">
<HeaderTemplate><table border="1" cellspacing="0" cellpadding="3" style="font-size:12px">
<tr><th>序号</th><th>源文件</th><th>目标文件</th><th>状态</th><th>大小(字节)</th></tr></HeaderTemplate>
<ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "upNum") %></td><td><%# Str.HtmlEnc((string)DataBinder.Eval(Container.DataItem, "sourceFile")) %></td><td><%# Str.HtmlEnc((string)DataBinder.Eval(Container.DataItem, "destFile")) %></td><td><%# DataBinder.Eval(Container.DataItem, "upState") %></td><td><%# DataBinder.Eval(Container.DataItem, "fileSize") %></td></tr>
</ItemTemplate>
<FooterTemplate></table>
<p>上传成功 <%# UploadCount %> 个，失败 <%# UpFailCount %> 个。</p></FooterTemplate>
</asp:Repeater>
<p><a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(CurrentPath)%>">返回目录</a></p>
</body>
</html>
