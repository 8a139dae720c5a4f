/* Stand-in for kernel32.dll's CreateDirectory, the one Win32 call of Files.Net (DirectoryEx).
 * Built by the build into web/bin/libFilesNetKernel32.so; RalroZo.FilesNet.dll.config maps
 * kernel32.dll's CreateDirectory onto it. Non-zero on success; errno is left for SetLastError. */
#include <sys/stat.h>

int CreateDirectory(const char *path, int securityAttributes)
{
	(void)securityAttributes;
	return mkdir(path, 0777) == 0;
}
