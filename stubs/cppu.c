/* Stand-in for the native runtime's "cppu" type library, which is not to be had here: type
   references and descriptions as the bridge's global helpers use them. Both begin with a
   reference count; each knows its type class and its name. The type classes are those of
   _typelib_TypeClass: 0 void, 1 exception, 2 interface method, 3 interface attribute. */
#include <stdlib.h>
#include <string.h>

typedef struct rtl_uString rtl_uString;
void rtl_uString_acquire(rtl_uString *str);
void rtl_uString_release(rtl_uString *str);
void rtl_uString_newFromLiteral(rtl_uString **target, const char *literal, int length, int allocExtra);

typedef struct {
    int refCount;
    int typeClass;
    rtl_uString *name;
} Description;

typedef struct {
    int refCount;
    int typeClass;
    rtl_uString *name;
    Description *description;
} Reference;

void typelib_typedescription_acquire(Description *description) {
    __atomic_add_fetch(&description->refCount, 1, __ATOMIC_SEQ_CST);
}

void typelib_typedescription_release(Description *description) {
    if (__atomic_sub_fetch(&description->refCount, 1, __ATOMIC_SEQ_CST) == 0) {
        rtl_uString_release(description->name);
        free(description);
    }
}

void typelib_typedescriptionreference_acquire(Reference *reference) {
    __atomic_add_fetch(&reference->refCount, 1, __ATOMIC_SEQ_CST);
}

void typelib_typedescriptionreference_release(Reference *reference) {
    if (__atomic_sub_fetch(&reference->refCount, 1, __ATOMIC_SEQ_CST) == 0) {
        if (reference->description != NULL)
            typelib_typedescription_release(reference->description);
        rtl_uString_release(reference->name);
        free(reference);
    }
}

/* Puts a new reference into *target, then releases what *target held before. */
void typelib_typedescriptionreference_new(Reference **target, int typeClass, rtl_uString *name) {
    Reference *reference = calloc(1, sizeof(Reference));
    reference->refCount = 1;
    reference->typeClass = typeClass;
    reference->name = name;
    rtl_uString_acquire(name);
    Reference *previous = *target;
    *target = reference;
    if (previous != NULL)
        typelib_typedescriptionreference_release(previous);
}

/* The reference makes its description on first use and keeps one count of it; the caller gets
   another in *target, whose previous description is released. */
void typelib_typedescriptionreference_getDescription(Description **target, Reference *reference) {
    if (reference->description == NULL) {
        Description *description = malloc(sizeof(Description));
        description->refCount = 1;
        description->typeClass = reference->typeClass;
        description->name = reference->name;
        rtl_uString_acquire(reference->name);
        reference->description = description;
    }
    typelib_typedescription_acquire(reference->description);
    Description *previous = *target;
    *target = reference->description;
    if (previous != NULL)
        typelib_typedescription_release(previous);
}

static const char *const staticTypeNames[] = { "void", "com.sun.star.uno.Exception" };
static Reference *staticTypes[2];

/* One reference for each type class that has a static type here, made on first use. */
Reference **typelib_static_type_getByTypeClass(int typeClass) {
    if (typeClass < 0 || typeClass > 1)
        return NULL;
    if (staticTypes[typeClass] == NULL) {
        rtl_uString *name = NULL;
        rtl_uString_newFromLiteral(&name, staticTypeNames[typeClass], (int) strlen(staticTypeNames[typeClass]), 0);
        typelib_typedescriptionreference_new(&staticTypes[typeClass], typeClass, name);
        rtl_uString_release(name);
    }
    return &staticTypes[typeClass];
}
