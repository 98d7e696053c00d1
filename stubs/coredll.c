/*
 * Stand-in for Windows CE's coredll.dll, loaded by Mono as libcoredll.so from the exe's folder.
 * It holds only the functions the program calls: the crypto calls of AccountCollection.Crypto,
 * GetLastError and FormatMessage, and GetCapture for MessageListBox. Hashing (SHA-256) and the
 * cipher (AES-256, CBC, 16-byte blocks, always padded) are OpenSSL's libcrypto.
 */
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

#define CALG_SHA_256 0x800c
#define CALG_AES_256 0x6610
#define BLOCK 16
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define NTE_BAD_LEN 0x80090004u
#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_FAIL 0x80090020u

typedef struct { EVP_MD_CTX *md; } HASH;
typedef struct { unsigned char key[32]; } KEY;

static __thread unsigned int last_error;

static int fail(unsigned int error)
{
	last_error = error;
	return 0;
}

int CryptAcquireContext(void **phProv, const char *container, const char *provider, unsigned int type, unsigned int flags)
{
	*phProv = malloc(1);
	return *phProv ? 1 : fail(NTE_FAIL);
}

int CryptReleaseContext(void *hProv, unsigned int flags)
{
	if (!hProv)
		return fail(ERROR_INVALID_HANDLE);
	free(hProv);
	return 1;
}

int CryptCreateHash(void *hProv, unsigned int algid, void *hKey, unsigned int flags, HASH **phHash)
{
	if (!hProv)
		return fail(ERROR_INVALID_HANDLE);
	if (algid != CALG_SHA_256)
		return fail(NTE_BAD_ALGID);
	HASH *hash = malloc(sizeof(HASH));
	hash->md = EVP_MD_CTX_new();
	if (!EVP_DigestInit_ex(hash->md, EVP_sha256(), NULL)) {
		EVP_MD_CTX_free(hash->md);
		free(hash);
		return fail(NTE_FAIL);
	}
	*phHash = hash;
	return 1;
}

int CryptHashData(HASH *hHash, const unsigned char *data, unsigned int len, unsigned int flags)
{
	if (!hHash)
		return fail(ERROR_INVALID_HANDLE);
	return EVP_DigestUpdate(hHash->md, data, len) ? 1 : fail(NTE_FAIL);
}

int CryptDeriveKey(void *hProv, unsigned int algid, HASH *hBaseData, unsigned int flags, KEY **phKey)
{
	unsigned int len;
	if (!hProv || !hBaseData)
		return fail(ERROR_INVALID_HANDLE);
	if (algid != CALG_AES_256)
		return fail(NTE_BAD_ALGID);
	KEY *key = malloc(sizeof(KEY));
	/* The 32-byte SHA-256 digest is the AES-256 key. */
	if (!EVP_DigestFinal_ex(hBaseData->md, key->key, &len)) {
		free(key);
		return fail(NTE_FAIL);
	}
	*phKey = key;
	return 1;
}

/* Runs the cipher over in[0..len) into out; returns the output length or -1. */
static int run(KEY *key, int encrypt, const unsigned char *in, int len, unsigned char *out)
{
	static const unsigned char iv[BLOCK];
	int n = 0, m = 0;
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
	int ok = ctx
		&& EVP_CipherInit_ex(ctx, EVP_aes_256_cbc(), NULL, key->key, iv, encrypt)
		&& EVP_CipherUpdate(ctx, out, &n, in, len)
		&& EVP_CipherFinal_ex(ctx, out + n, &m);
	EVP_CIPHER_CTX_free(ctx);
	return ok ? n + m : -1;
}

int CryptEncrypt(KEY *hKey, void *hHash, int final, unsigned int flags, unsigned char *data, unsigned int *pdwDataLen, unsigned int bufLen)
{
	if (!hKey)
		return fail(ERROR_INVALID_HANDLE);
	unsigned int padded = (*pdwDataLen / BLOCK + 1) * BLOCK;
	if (!data) {
		*pdwDataLen = padded;
		return 1;
	}
	if (bufLen < padded) {
		*pdwDataLen = padded;
		return fail(ERROR_MORE_DATA);
	}
	unsigned char *out = malloc(padded + BLOCK);
	int len = run(hKey, 1, data, *pdwDataLen, out);
	if (len >= 0) {
		memcpy(data, out, len);
		*pdwDataLen = len;
	}
	free(out);
	return len >= 0 ? 1 : fail(NTE_FAIL);
}

int CryptDecrypt(KEY *hKey, void *hHash, int final, unsigned int flags, unsigned char *data, unsigned int *pdwDataLen)
{
	if (!hKey)
		return fail(ERROR_INVALID_HANDLE);
	if (*pdwDataLen == 0 || *pdwDataLen % BLOCK != 0)
		return fail(NTE_BAD_LEN);
	unsigned char *out = malloc(*pdwDataLen + BLOCK);
	/* A wrong key shows as bad padding, which the cipher's final step refuses. */
	int len = run(hKey, 0, data, *pdwDataLen, out);
	if (len >= 0) {
		memcpy(data, out, len);
		*pdwDataLen = len;
	}
	free(out);
	return len >= 0 ? 1 : fail(NTE_BAD_DATA);
}

int CryptDestroyHash(HASH *hHash)
{
	if (!hHash)
		return fail(ERROR_INVALID_HANDLE);
	EVP_MD_CTX_free(hHash->md);
	free(hHash);
	return 1;
}

int CryptDestroyKey(KEY *hKey)
{
	if (!hKey)
		return fail(ERROR_INVALID_HANDLE);
	free(hKey);
	return 1;
}

unsigned int GetLastError(void)
{
	return last_error;
}

unsigned int FormatMessage(unsigned int flags, const char *source, unsigned int id, unsigned int lang, char *buffer, unsigned int size, char **args)
{
	const char *text;
	switch (id) {
	case ERROR_INVALID_HANDLE: text = "The handle is invalid."; break;
	case ERROR_MORE_DATA: text = "More data is available."; break;
	case NTE_BAD_LEN: text = "Bad Length."; break;
	case NTE_BAD_DATA: text = "Bad Data."; break;
	case NTE_BAD_ALGID: text = "Invalid algorithm specified."; break;
	default: text = "Internal error."; break;
	}
	if (!buffer || size <= strlen(text))
		return 0;
	strcpy(buffer, text);
	return strlen(text);
}

void *GetCapture(void)
{
	/* No device windows here: the gesture stand-in does not read the handle. */
	return NULL;
}
