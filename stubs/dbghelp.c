/*
 * Stand-in for dbghelp.dll under Mono, built into libdbghelp.so. MiniDumpWriteDump writes a
 * minidump that holds the header (signature MDMP, the dump type as its flags, the time) and one
 * MiscInfoStream naming the process id, to the file descriptor that Mono passes as the file handle.
 * It reads no memory of the process.
 */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

#define MINIDUMP_SIGNATURE 0x504d444d
#define MINIDUMP_VERSION 42899
#define MISC_INFO_STREAM 15
#define MINIDUMP_MISC1_PROCESS_ID 1

#pragma pack(push, 4)
struct minidump
{
    /* MINIDUMP_HEADER */
    uint32_t signature;
    uint32_t version;
    uint32_t numberOfStreams;
    uint32_t streamDirectoryRva;
    uint32_t checkSum;
    uint32_t timeDateStamp;
    uint64_t flags;
    /* MINIDUMP_DIRECTORY */
    uint32_t streamType;
    uint32_t dataSize;
    uint32_t rva;
    /* MINIDUMP_MISC_INFO */
    uint32_t sizeOfInfo;
    uint32_t flags1;
    uint32_t processId;
    uint32_t processCreateTime;
    uint32_t processUserTime;
    uint32_t processKernelTime;
};
#pragma pack(pop)

int MiniDumpWriteDump(void *hProcess, uint32_t processId, intptr_t hFile, uint32_t dumpType,
    void *exceptionParam, void *userStreamParam, void *callbackParam)
{
    struct minidump dump = { 0 };
    dump.signature = MINIDUMP_SIGNATURE;
    dump.version = MINIDUMP_VERSION;
    dump.numberOfStreams = 1;
    dump.streamDirectoryRva = 32;
    dump.timeDateStamp = (uint32_t)time(NULL);
    dump.flags = dumpType;
    dump.streamType = MISC_INFO_STREAM;
    dump.dataSize = 24;
    dump.rva = 44;
    dump.sizeOfInfo = 24;
    dump.flags1 = MINIDUMP_MISC1_PROCESS_ID;
    dump.processId = processId;
    return write((int)hFile, &dump, sizeof dump) == (ssize_t)sizeof dump;
}
