/* Stand-in for the native runtime's "sal" library, which is not to be had here: the string and
   memory functions that the bridge's global helpers call. A string begins with its reference
   count and its length; the characters follow, ending with a 0. */
#include <stdlib.h>
#include <string.h>

typedef struct { int refCount; int length; unsigned short buffer[1]; } rtl_uString;
typedef struct { int refCount; int length; char buffer[1]; } rtl_String;

void rtl_uString_acquire(rtl_uString *str) {
    __atomic_add_fetch(&str->refCount, 1, __ATOMIC_SEQ_CST);
}

void rtl_uString_release(rtl_uString *str) {
    if (__atomic_sub_fetch(&str->refCount, 1, __ATOMIC_SEQ_CST) == 0)
        free(str);
}

void rtl_string_acquire(rtl_String *str) {
    __atomic_add_fetch(&str->refCount, 1, __ATOMIC_SEQ_CST);
}

void rtl_string_release(rtl_String *str) {
    if (__atomic_sub_fetch(&str->refCount, 1, __ATOMIC_SEQ_CST) == 0)
        free(str);
}

/* A new string of length characters, with room for capacity of them, held once. */
static rtl_uString *allocate(int length, int capacity) {
    rtl_uString *str = malloc(sizeof(rtl_uString) + capacity * sizeof(unsigned short));
    str->refCount = 1;
    str->length = length;
    str->buffer[length] = 0;
    return str;
}

/* Puts str into *target, then releases what *target held before. */
static void replace(rtl_uString **target, rtl_uString *str) {
    rtl_uString *previous = *target;
    *target = str;
    if (previous != NULL)
        rtl_uString_release(previous);
}

void rtl_uString_newFromStr_WithLength(rtl_uString **target, const unsigned short *value, int length) {
    rtl_uString *str = allocate(length, length);
    memcpy(str->buffer, value, length * sizeof(unsigned short));
    replace(target, str);
}

void rtl_uString_newFromLiteral(rtl_uString **target, const char *literal, int length, int allocExtra) {
    rtl_uString *str = allocate(length, length + allocExtra);
    for (int i = 0; i < length; i++)
        str->buffer[i] = (unsigned char) literal[i];
    replace(target, str);
}

void rtl_uString_newConcatAsciiL(rtl_uString **target, rtl_uString *left, const char *ascii, int length) {
    rtl_uString *str = allocate(left->length + length, left->length + length);
    memcpy(str->buffer, left->buffer, left->length * sizeof(unsigned short));
    for (int i = 0; i < length; i++)
        str->buffer[left->length + i] = (unsigned char) ascii[i];
    replace(target, str);
}

void rtl_uString_assign(rtl_uString **target, rtl_uString *str) {
    rtl_uString_acquire(str);
    replace(target, str);
}

/* Narrows each character to 8 bits; one that does not fit becomes '?'. */
void rtl_uString2String(rtl_String **target, const unsigned short *value, int length, unsigned short encoding, unsigned int flags) {
    rtl_String *str = malloc(sizeof(rtl_String) + length);
    str->refCount = 1;
    str->length = length;
    for (int i = 0; i < length; i++)
        str->buffer[i] = value[i] < 256 ? (char) value[i] : '?';
    str->buffer[length] = 0;
    rtl_String *previous = *target;
    *target = str;
    if (previous != NULL)
        rtl_string_release(previous);
}

void *rtl_allocateMemory(unsigned long size) {
    return malloc(size);
}

void rtl_freeMemory(void *memory) {
    free(memory);
}
