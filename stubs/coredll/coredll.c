/* Stand-in for the Windows CE system library coredll: only the calls the program's jobs reach,
 * done with this system's calls. Device paths with backslashes become '/' paths. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <unistd.h>

#define LMEM_ZEROINIT			0x0040
#define CSIDL_PERSONAL			0x0005
#define CSIDL_WINDOWS			0x0024
#define IOCTL_HAL_GET_DEVICEID	0x01010054
#define FILETIME_UNIX_EPOCH		116444736000000000LL

static char *ToSystemPath(const char *sPath)
{
	char *s = strdup(sPath);
	char *p;

	for (p = s; p != NULL && *p; p++)
		if (*p == '\\')
			*p = '/';
	return s;
}

void *LocalAlloc(int nFlags, int nSize)
{
	return (nFlags & LMEM_ZEROINIT) ? calloc(1, nSize) : malloc(nSize);
}

void *LocalFree(void *p)
{
	free(p);
	return NULL;
}

int GetDiskFreeSpaceEx(const char *sDir, uint64_t *pFreeAvailable, uint64_t *pTotal, uint64_t *pTotalFree)
{
	struct statvfs xStat;
	char *sPath = ToSystemPath(sDir);
	int nRet = (sPath != NULL && statvfs(sPath, &xStat) == 0);

	free(sPath);
	if (!nRet)
		return 0;
	*pFreeAvailable = (uint64_t)xStat.f_bavail * xStat.f_frsize;
	*pTotal = (uint64_t)xStat.f_blocks * xStat.f_frsize;
	*pTotalFree = (uint64_t)xStat.f_bfree * xStat.f_frsize;
	return 1;
}

static struct timespec FileTimeToTimespec(const unsigned char *abFileTime)
{
	int64_t nTicks;
	struct timespec ts;

	memcpy(&nTicks, abFileTime, sizeof(nTicks));
	nTicks -= FILETIME_UNIX_EPOCH;
	ts.tv_sec = nTicks / 10000000;
	ts.tv_nsec = (nTicks % 10000000) * 100;
	if (ts.tv_nsec < 0)
	{
		ts.tv_sec--;
		ts.tv_nsec += 1000000000;
	}
	return ts;
}

/* The creation time can't be set on this system; access and write times are. */
int SetFileTime(intptr_t hFile, const unsigned char *abCreation, const unsigned char *abAccess, const unsigned char *abWrite)
{
	struct timespec ats[2];

	ats[0] = FileTimeToTimespec(abAccess);
	ats[1] = FileTimeToTimespec(abWrite);
	return futimens((int)hFile, ats) == 0;
}

/* Writes the device's folder into the caller's UTF-16 buffer. */
int SHGetSpecialFolderPath(int hWndOwner, uint16_t *pcPath, int nFolder, int yCreate)
{
	const char *sFolder;

	if (nFolder == CSIDL_PERSONAL)
		sFolder = "\\My Documents";
	else if (nFolder == CSIDL_WINDOWS)
		sFolder = "\\Windows";
	else
		return 0;
	while (*sFolder)
		*pcPath++ = (uint16_t)*sFolder++;
	*pcPath = 0;
	return 1;
}

typedef struct
{
	uint32_t cbSize;
	uint32_t fMask;
	void *hwnd;
	void *lpVerb;
	const uint16_t *lpFile;
	void *lpParameters;
	void *lpDirectory;
	int32_t nShow;
	void *hInstApp;
	void *lpIDList;
	void *lpClass;
	void *hkeyClass;
	uint32_t dwHotKey;
	void *hIcon;
	void *hProcess;
} SHELLEXECUTEEX;

/* Opens the document or address with the desktop's opener; 1 when the opener started. */
int ShellExecuteEx(SHELLEXECUTEEX *pInfo)
{
	char sFile[4096];
	size_t n = 0;
	const uint16_t *pc;
	int afdPipe[2];
	int nErr = 0;
	int nStatus = 0;
	pid_t pid;

	for (pc = pInfo->lpFile; *pc && n < sizeof(sFile) - 4; pc++)
	{
		if (*pc < 0x80)
			sFile[n++] = (*pc == '\\') ? '/' : (char)*pc;
		else if (*pc < 0x800)
		{
			sFile[n++] = (char)(0xC0 | (*pc >> 6));
			sFile[n++] = (char)(0x80 | (*pc & 0x3F));
		}
		else
		{
			sFile[n++] = (char)(0xE0 | (*pc >> 12));
			sFile[n++] = (char)(0x80 | ((*pc >> 6) & 0x3F));
			sFile[n++] = (char)(0x80 | (*pc & 0x3F));
		}
	}
	sFile[n] = 0;

	/* The opener runs in a grandchild, so nothing waits for the viewer; the pipe closes on a
	   successful exec and carries errno when it failed. */
	if (pipe2(afdPipe, O_CLOEXEC) != 0)
		return 0;
	pid = fork();
	if (pid == 0)
	{
		if (fork() == 0)
		{
			char *asArgs[] = { "xdg-open", sFile, NULL };
			setsid();
			execvp(asArgs[0], asArgs);
			nErr = errno;
			write(afdPipe[1], &nErr, sizeof(nErr));
		}
		_exit(0);
	}
	close(afdPipe[1]);
	if (pid > 0)
		waitpid(pid, &nStatus, 0);
	n = (pid > 0) ? read(afdPipe[0], &nErr, sizeof(nErr)) : 1;
	close(afdPipe[0]);
	return n == 0;
}

/* No sound device here: nothing is played. */
int PlaySound(const char *szSound, void *hMod, int nFlags)
{
	return 1;
}

/* No window holds the mouse capture on this system. */
void *GetCapture(void)
{
	return NULL;
}

void *SetCapture(void *hWnd)
{
	return NULL;
}

/* IOCTL_HAL_GET_DEVICEID: a DEVICE_ID structure with this machine's ID bytes, the first half
   as preset ID and the second as platform ID. */
int KernelIoControl(uint32_t nIoControlCode, void *pInBuf, uint32_t nInBufSize, unsigned char *pOutBuf, uint32_t nOutBufSize, uint32_t *pBytesReturned)
{
	unsigned char abID[16];
	uint32_t anHeader[5] = { 20 + sizeof(abID), 20, 8, 28, 8 };
	char sHex[3] = { 0 };
	char sLine[64] = { 0 };
	FILE *f;
	int i;

	if (nIoControlCode != IOCTL_HAL_GET_DEVICEID || nOutBufSize < anHeader[0])
		return 0;
	f = fopen("/etc/machine-id", "r");
	if (f == NULL)
		return 0;
	if (fgets(sLine, sizeof(sLine), f) == NULL || strlen(sLine) < 2 * sizeof(abID))
	{
		fclose(f);
		return 0;
	}
	fclose(f);
	for (i = 0; i < (int)sizeof(abID); i++)
	{
		memcpy(sHex, sLine + 2 * i, 2);
		abID[i] = (unsigned char)strtoul(sHex, NULL, 16);
	}
	memcpy(pOutBuf, anHeader, sizeof(anHeader));
	memcpy(pOutBuf + 20, abID, sizeof(abID));
	if (pBytesReturned != NULL)
		*pBytesReturned = anHeader[0];
	return 1;
}
