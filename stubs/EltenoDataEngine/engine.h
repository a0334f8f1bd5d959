/*
 * A stand-in for the native data engine (EltenoDataEngine64.dll) that Elteno.Dxp.Data calls
 * through DllImport, written from the managed side's declarations
 * (023_EltenoDxpDataCxx/src/Internal/NativeMethods*.cs) and their callers. The maker's engine
 * can't be had; this one keeps tables in memory as typed columns of rows with a validity flag a
 * value. Shared declarations of engine.c and defaults.c.
 */
#ifndef ELTENO_ENGINE_H
#define ELTENO_ENGINE_H

#include <stdint.h>
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))
/* Entry points that the stand-in does not hold: defaults.c answers them weakly, engine.c and projection.c override. */
#define WEAK EXPORT __attribute__((weak))

/* Strings cross as UTF-16 (CharSet.Unicode). */
typedef uint16_t char16;

/* System.Decimal as the managed side lays it out (DecimalStruct). */
typedef struct { uint16_t reserved; uint8_t scale; uint8_t sign; uint32_t hi32; uint64_t lo64; } DecimalStruct;

/* Arrays of bool (values and validity flags) cross as 4-byte BOOLs, one int32_t an element. */

/* A byte buffer and its length, returned by value (BytesAndLength). */
typedef struct { uint8_t *bytes; uint64_t length; } BytesAndLength;

/* Tells on stderr, when ELTENO_ENGINE_TRACE is set, that an entry point the stand-in does not hold was called. */
void engine_not_held(const char *name);
#define NOT_HELD(name) engine_not_held(name)

#endif
