/* visCrypt.dll: the program's own native library (built here as libvisCrypt.so).
 * Encrypt / Decrypt: in place, iBlockCount blocks of 32 bytes, each block two AES-256 blocks
 * under the 32-byte key. GetFileHandle / FreeFileHandle: the handle that SetFileTime takes. */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <openssl/evp.h>

#define BLOCK_SIZE 32

static int CryptBlocks(unsigned char *abData, int iBlockCount, unsigned char *abKey, int yEncrypt)
{
	int nLen = 0;
	int nOK;
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();

	if (ctx == NULL)
		return 0;
	nOK = EVP_CipherInit_ex(ctx, EVP_aes_256_ecb(), NULL, abKey, NULL, yEncrypt)
		&& EVP_CIPHER_CTX_set_padding(ctx, 0)
		&& EVP_CipherUpdate(ctx, abData, &nLen, abData, iBlockCount * BLOCK_SIZE);
	EVP_CIPHER_CTX_free(ctx);
	return nOK;
}

int Encrypt(unsigned char *abData, int iBlockCount, unsigned char *abKey)
{
	return CryptBlocks(abData, iBlockCount, abKey, 1);
}

int Decrypt(unsigned char *abData, int iBlockCount, unsigned char *abKey)
{
	return CryptBlocks(abData, iBlockCount, abKey, 0);
}

/* The program hands device paths with backslashes; this system separates with '/'. */
intptr_t GetFileHandle(const char *sFile)
{
	char *sPath = strdup(sFile);
	char *p;
	int fd;

	if (sPath == NULL)
		return -1;
	for (p = sPath; *p; p++)
		if (*p == '\\')
			*p = '/';
	fd = open(sPath, O_RDWR);
	free(sPath);
	return fd;
}

void FreeFileHandle(intptr_t hFile)
{
	close((int)hFile);
}
