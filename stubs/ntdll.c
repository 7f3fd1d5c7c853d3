/* Stand-in for ntdll's NtFsControlFile off Windows, built as libntdll.so next to each assembly.
 * For FSCTL_GET_RETRIEVAL_POINTERS it puts the file's inode where the first extent's cluster lies
 * (outputBuffer[3]); Mono's FileStream handle is the file descriptor. */
#include <stdint.h>
#include <sys/stat.h>

#define FSCTL_GET_RETRIEVAL_POINTERS 0x90073
#define STATUS_INVALID_DEVICE_REQUEST 0xC0000010u
#define STATUS_INVALID_HANDLE 0xC0000008u
#define STATUS_BUFFER_TOO_SMALL 0xC0000023u

uint32_t NtFsControlFile(intptr_t fileHandle, void *event, void *apcRoutine, void *apcContext, void *ioStatusBlock,
                         uint32_t fsControlCode, void *inputBuffer, uint32_t inputBufferLength,
                         uint64_t *outputBuffer, uint32_t outputBufferLength) {
    struct stat st;
    if (fsControlCode != FSCTL_GET_RETRIEVAL_POINTERS) {
        return STATUS_INVALID_DEVICE_REQUEST;
    }
    if (outputBuffer == 0 || outputBufferLength < 4 * sizeof(uint64_t)) {
        return STATUS_BUFFER_TOO_SMALL;
    }
    if (fstat((int)fileHandle, &st) != 0) {
        return STATUS_INVALID_HANDLE;
    }
    outputBuffer[3] = (uint64_t)st.st_ino;
    return 0;
}
