<%@ Control Language="C#" Inherits="RalroZo.FilesWebPages.UCFilesErrInfo" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"><title><%=FilesSysName%> - 错误信息</title></head>
<body style="font-size:12px">
<h3><%=FilesSysName%> - 错误信息</h3>
<p>
<% if (ErrType=="errPath") { %>你访问的路径不正确！
<% } else if (ErrType=="errFilePath") { %>文件路径不正确，无法下载该文件！
<% } else if (ErrType=="errFileName") { %>你填写的文件名不正确！
<% } else if (ErrType=="errDirName") { %>你填写的目录名不正确！
<% } else if (ErrType=="errFileType") { %>你没有操作该类型文件的权限！
<% } else if (ErrType=="errLoginIn") { %>用户名或密码错误，登录失败！
<% } else if (ErrType=="errLoginCode") { %>验证码错误，登录失败！
<% } else if (ErrType=="errUserID") { %>用户名不正确！
<% } else if (ErrType=="userNotExist") { %>该用户不存在！
<% } else if (ErrType=="errOpenDB") { %>打开数据库失败！
<% } else if (ErrType=="errDBPathConf") { %>数据库路径配置不正确，请检查Web.config中的FilesDBPath！
<% } else if (ErrType=="errListSubDir") { %>列出子目录失败！
<% } else if (ErrType=="errListSubFile") { %>列出文件失败！
<% } else if (ErrType=="fileNotExist") { %>该文件不存在！
<% } else if (ErrType=="dirNotExist") { %>该目录不存在！
<% } else if (ErrType=="curDirNotExist") { %>当前目录不存在！
<% } else if (ErrType=="creFileExists") { %>同名文件已存在，无法新建！
<% } else if (ErrType=="creDirExists") { %>同名目录已存在，无法新建！
<% } else if (ErrType=="errCreFile") { %>新建文件失败！
<% } else if (ErrType=="errCreDir") { %>新建目录失败！
<% } else if (ErrType=="errDelFile") { %>删除文件失败！
<% } else if (ErrType=="errDelDir") { %>删除目录失败！
<% } else if (ErrType=="errRenFile") { %>重命名文件失败！
<% } else if (ErrType=="errRenDir") { %>重命名目录失败！
<% } else if (ErrType=="renFileExist") { %>新文件名已存在，无法重命名！
<% } else if (ErrType=="renDirExist") { %>新目录名已存在，无法重命名！
<% } else if (ErrType=="errWriteFile") { %>保存文件失败！
<% } else if (ErrType=="errRar") { %>压缩当前目录失败！
<% } else if (ErrType=="noDirAuthorization") { %>你没有访问该目录的权限！
<% } else if (ErrType=="noFileAuthorization") { %>你没有访问该文件的权限！
<% } else if (ErrType=="noRarExtAuthorization") { %>你没有解压缩文件的权限！
<% } else if (ErrType=="noUserAuthorization") { %>你没有管理用户的权限！
<% } else { %>发生了未知错误！<% } %>
</p>
<p><a href="<%=Str.InputEnc(RefUrl)%>">返回</a></p>
</body>
</html>
