/* Stand-in for kernel32's CreateDirectory, which DirHelper (src/RalroZo.FilesWebPages/DirHelper.cs)
   calls through DllImport: it creates the one folder, and returns non-zero on success and
   zero when it fails or the folder exists, as kernel32 does. make builds it to
   bin/libkernel32.so, and bin/RalroZo.FilesWebPages.dll.config maps kernel32.dll to it. */
#include <sys/stat.h>

int CreateDirectory(const char *path, int securityAttributes)
{
	return mkdir(path, 0777) == 0;
}
