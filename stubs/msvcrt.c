/* Stand-in for the C and C++ runtime (msvcrt), which is not to be had here: the functions that
   the bridge's global helpers call. An output stream writes into a buffer that its caller gives
   through SetPutArea; the stream is its own ios and holds only the address of its buffer. */
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

void *new(unsigned long size) {
    return malloc(size != 0 ? size : 1);
}

void delete(void *memory, unsigned long size) {
    free(memory);
}

/* Ends the C runtime's part of a shutdown without ending the process. */
void _cexit(void) {
    fflush(NULL);
}

/* An exception_ptr holds a counted record of the exception, or nothing when it is empty. */
typedef struct { long refCount; } ExceptionRecord;

void __ExceptionPtrDestroy(ExceptionRecord **exception) {
    ExceptionRecord *record = *exception;
    if (record != NULL && __atomic_sub_fetch(&record->refCount, 1, __ATOMIC_SEQ_CST) == 0)
        free(record);
}

typedef struct { char *base; char *next; char *end; } StreamBuffer;
typedef struct { StreamBuffer *buffer; } OutputStream;

StreamBuffer *ConstructStreamBuffer(StreamBuffer *buffer) {
    buffer->base = buffer->next = buffer->end = NULL;
    return buffer;
}

void SetPutArea(StreamBuffer *buffer, char *first, char *last) {
    buffer->base = buffer->next = first;
    buffer->end = last;
}

char *GetPutBase(StreamBuffer *buffer) {
    return buffer->base;
}

char *GetPutPointer(StreamBuffer *buffer) {
    return buffer->next;
}

/* Writes as many of the count characters as the put area holds; returns how many. */
long PutCharacters(StreamBuffer *buffer, const char *characters, long count) {
    if (count > buffer->end - buffer->next)
        count = buffer->end - buffer->next;
    memcpy(buffer->next, characters, count);
    buffer->next += count;
    return count;
}

OutputStream *ConstructOutputStream(OutputStream *stream, StreamBuffer *buffer, bool isStandard, int initialize) {
    stream->buffer = buffer;
    return stream;
}

StreamBuffer *GetStreamBuffer(OutputStream *stream) {
    return stream->buffer;
}
