<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesIndex" %>
<%@ Register TagPrefix="Pribenix" Namespace="RalroZo.FilesWebControls" Assembly="RalroZo.FilesWebPages" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - <%=Str.HtmlEnc(CurrentPath)%></title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%></h3>
<p>
<Pribenix:PribenixPanel id="FilesUserManage" runat="server"><a href="FilesUser.aspx">用户管理</a> |</Pribenix:PribenixPanel>
<a href="FilesUserConfig.aspx">个人设置</a> |
<a href="FilesUpload.aspx?path=<%=Str.UrlEnc(CurrentPath)%>">上传文件</a> |
<a href="FilesLoginOut.aspx">退出登录</a> |
皮肤：<% string[] skins = FilesSkins.Split('|'); for (int i = 0; i <= skins.GetUpperBound(0); i ++) { %><a href="FilesSkinSet.aspx?act=setSkin&id=<%=i%>"><%=skins[i]%></a> <% } %>
</p>
<p>当前目录：<%=Str.HtmlEnc(CurrentPath)%>　<Pribenix:PribenixLabel id="BackToParent" runat="server">返回上一级</Pribenix:PribenixLabel></p>
<Pribenix:PribenixPanel id="OutOfRootDir" runat="server"><p>该目录不在你的管理目录内！<a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(UserRootPath)%>">进入你的管理目录</a></p></Pribenix:PribenixPanel>
<Pribenix:PribenixPanel id="DirNotExists" runat="server"><p>该目录不存在！</p></Pribenix:PribenixPanel>
<Pribenix:PribenixPanel id="DirAccessDenied" runat="server"><p>没有权限列出该目录的内容！</p></Pribenix:PribenixPanel>

<form method="get" action="FilesExplorer.aspx">
<input type="hidden" name="path" value="<%=Str.InputEnc(CurrentPath)%>">
文件筛选：<input type="text" name="FileFilter" value="<%=Str.InputEnc(FileFilter)%>"> <input type="submit" value="筛选">
</form>

<form method="get" action="FilesOper.aspx">
<input type="hidden" name="path" value="<%=Str.InputEnc(CurrentPath)%>">
<input type="hidden" name="d" value="<%=CurDirPage%>"><input type="hidden" name="f" value="<%=CurFilePage%>">
<select name="act">
<option value="creFile">新建文件</option><option value="creDir">新建目录</option>
<option value="ren">重命名文件</option><option value="renDir">重命名目录</option>
<option value="del">删除文件</option><option value="delDir">删除目录</option>
<option value="rar">压缩当前目录为</option>
</select>
名称：<input type="text" name="key"> 新名称：<input type="text" name="newName"> <input type="submit" value="执行">
</form>

<form method="post" action="FilesOper.aspx?path=<%=Str.UrlEnc(CurrentPath)%>&d=<%=CurDirPage%>&f=<%=CurFilePage%>">
<table border="1" cellspacing="0" cellpadding="3" style="font-size:12px">
<tr><th>选择</th><th>名称</th><th>大小</th><th>修改时间</th><th>操作</th></tr>
<asp:Repeater id="SubDirs" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="SubDir" value="<%# Str.InputEnc(FilesNameEnc((string)Container.DataItem)) %>"></td>
<td><a href="FilesExplorer.aspx?path=<%# Str.UrlEnc(CurrentPath + Container.DataItem + "/") %>">[<%# Str.HtmlEnc((string)Container.DataItem) %>]</a></td>
<td>目录</td><td></td>
<td><a href="FilesOper.aspx?act=delDir&path=<%# Str.UrlEnc(CurrentPath) %>&key=<%# Str.UrlEnc((string)Container.DataItem) %>">删除</a></td></tr>
</ItemTemplate></asp:Repeater>
<asp:Repeater id="SubFiles" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="SubFile" value="<%# Str.InputEnc(FilesNameEnc(GetFileInfo(Container.DataItem).Name)) %>"></td>
<td><%# Str.HtmlEnc(GetFileInfo(Container.DataItem).Name) %></td>
<td><%# GetFileInfo(Container.DataItem).Length %></td>
<td><%# GetFileInfo(Container.DataItem).LastWriteTime %></td>
<td><a href="FilesDown.aspx?key=<%# Str.UrlEnc(CurrentPath + GetFileInfo(Container.DataItem).Name) %>">下载</a>
<a href="FilesEdit.aspx?key=<%# Str.UrlEnc(CurrentPath + GetFileInfo(Container.DataItem).Name) %>">编辑</a>
<a href="FilesOper.aspx?act=del&path=<%# Str.UrlEnc(CurrentPath) %>&key=<%# Str.UrlEnc(GetFileInfo(Container.DataItem).Name) %>">删除</a></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>
目录 <%=DirectoryCount%> 个，页：<% for (int i = 1; i <= DirPageCount; i ++) { %><a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(CurrentPath)%>&d=<%=i%>&f=<%=CurFilePage%>&FileFilter=<%=Str.UrlEnc(FileFilter)%>"><%=i%></a> <% } %>
　文件 <%=FileCount%> 个，页：<% for (int i = 1; i <= FilePageCount; i ++) { %><a href="FilesExplorer.aspx?path=<%=Str.UrlEnc(CurrentPath)%>&d=<%=CurDirPage%>&f=<%=i%>&FileFilter=<%=Str.UrlEnc(FileFilter)%>"><%=i%></a> <% } %>
</p>
<p>
<button type="submit" name="act" value="copy">复制</button>
<button type="submit" name="act" value="cut">剪切</button>
<Pribenix:PribenixPanel id="FilesPastCont" runat="server"><button type="submit" name="act" value="paste">粘贴</button></Pribenix:PribenixPanel>
<button type="submit" name="act" value="del">删除</button>
<Pribenix:PribenixPanel id="FilesRarExt" runat="server"><button type="submit" name="act" value="ext">解压缩</button></Pribenix:PribenixPanel>
</p>
</form>
</body>
</html>
