<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesEdit" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 编辑文件</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 编辑文件 <%=Str.HtmlEnc(EditFilePath)%></h3>
<Pribenix:PribenixPanel id="OutOfRootDir" runat="server"><p>该文件不在你的管理目录内！<a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(UserRootPath)%>">进入你的管理目录</a></p></Pribenix:PribenixPanel>
<Pribenix:PribenixPanel id="EditErrInfo" runat="server"><p><%=EditErrDesc%></p></Pribenix:PribenixPanel>
<Pribenix:PribenixPanel id="EditFileCont" runat="server">
<Pribenix:PribenixLabel id="ReadOnlyDesc" runat="server"><p>该文件为只读文件，保存时将保留其只读属性。</p></Pribenix:PribenixLabel>
<form method="post" action="FilesEdit.aspx">
<input type="hidden" name="act" value="saveEdit">
<input type="hidden" name="key" value="<%=Str.InputEnc(EditFilePath)%>">
<textarea name="fileCont" rows="25" cols="100"><%=Str.TextEnc(EditFileContent)%></textarea>
<p><input type="submit" value="保存"<%=ButtonStatus%>> <a href="javascript:history.back()">返回</a></p>
</form>
</Pribenix:PribenixPanel>
</body>
</html>
