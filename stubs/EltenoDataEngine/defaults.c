/*
 * A stand-in for the native data engine: the plain answers (a null handle, 0, false, nothing
 * written) of every declared entry point that engine.c and projection.c do not hold. Generated once
 * from the DllImport declarations in 023_EltenoDxpDataCxx/src/Internal/NativeMethods*.cs; each is
 * weak, so a definition in engine.c or projection.c takes its place.
 */
#include "engine.h"
WEAK uint8_t LogManagerSetLogLevel(const char16* key, uint32_t logLevel) { NOT_HELD("LogManagerSetLogLevel"); return 0; }
WEAK uint64_t ColumnManagerGetTableCount(void* session) { NOT_HELD("ColumnManagerGetTableCount"); return 0; }
WEAK void* ColumnManagerGetTableFromId(void* session, const char16* tableId) { NOT_HELD("ColumnManagerGetTableFromId"); return 0; }
WEAK void ColumnManagerAddColumnCopyToTable(void* session, const char16* columnId, void* tableHandle, char16* sb) { NOT_HELD("ColumnManagerAddColumnCopyToTable"); }
WEAK uint8_t ColumnManagerRemoveColumn(void* session, const char16* columnId) { NOT_HELD("ColumnManagerRemoveColumn"); return 0; }
WEAK void* ColumnManagerReadTableFromZip(void* session, void* file, uint32_t settings, const char16* entry, const char16** columnsToIgnore, uint64_t columnsToIgnoreLength) { NOT_HELD("ColumnManagerReadTableFromZip"); return 0; }
WEAK uint8_t ColumnManagerRemoveTable(void* session, const char16* tableId) { NOT_HELD("ColumnManagerRemoveTable"); return 0; }
WEAK uint8_t ColumnManagerColumnExists(void* session, const char16* columnId) { NOT_HELD("ColumnManagerColumnExists"); return 0; }
WEAK void ColumnManagerMakeWeakTable(void* session, void* handle) { NOT_HELD("ColumnManagerMakeWeakTable"); }
WEAK void* ColumnManagerMakeStrongTable(void* session, const char16* tableId) { NOT_HELD("ColumnManagerMakeStrongTable"); return 0; }
WEAK uint8_t ColumnManagerRemoveWeakTable(void* session, const char16* tableId) { NOT_HELD("ColumnManagerRemoveWeakTable"); return 0; }
WEAK void* ColumnManagerCloneTable(void* session, const char16* tableId) { NOT_HELD("ColumnManagerCloneTable"); return 0; }
WEAK void ColumnManagerCloneColumn(void* session, const char16* columnId) { NOT_HELD("ColumnManagerCloneColumn"); }
WEAK void ColumnManagerSortColumnValues(void* session, const char16* columnId, void* comparer, void* formatter, uint8_t background) { NOT_HELD("ColumnManagerSortColumnValues"); }
WEAK void ColumnManagerReindexColumn(void* session, const char16* columnId, uint8_t background) { NOT_HELD("ColumnManagerReindexColumn"); }
WEAK void* WriteTableSettingsCreate(const char16* tableId, uint8_t includeFreeColumns) { NOT_HELD("WriteTableSettingsCreate"); return 0; }
WEAK void WriteTableSettingsDestroy(void* handle) { NOT_HELD("WriteTableSettingsDestroy"); }
WEAK void WriteTableSettingsIncludeColumn(void* handle, const char16* columnId) { NOT_HELD("WriteTableSettingsIncludeColumn"); }
WEAK void WriteTableSettingsWriteToZip(void* sessionHandle, void* writeTableSettingsHandle, void* file, const char16* entry) { NOT_HELD("WriteTableSettingsWriteToZip"); }
WEAK uint64_t ColumnGetRowCount(void* session, const char16* columnId) { NOT_HELD("ColumnGetRowCount"); return 0; }
WEAK uint64_t ColumnGuessMemorySize(void* session, const char16* columnId) { NOT_HELD("ColumnGuessMemorySize"); return 0; }
WEAK uint64_t DataTableGetColumnCount(void* table) { NOT_HELD("DataTableGetColumnCount"); return 0; }
WEAK uint64_t DataTableGuessMemorySize(void* table) { NOT_HELD("DataTableGuessMemorySize"); return 0; }
WEAK uint8_t DataTableGetColumnFromIndex(void* table, uint64_t index, char16* sb) { NOT_HELD("DataTableGetColumnFromIndex"); return 0; }
WEAK uint8_t DataTableIsCorrupt(void* session, void* table) { NOT_HELD("DataTableIsCorrupt"); return 0; }
WEAK void RegisterExternalRowOp(void* session, const char16* operatorType, uint32_t resultType, void* functionPointer) { NOT_HELD("RegisterExternalRowOp"); }
WEAK void RegisterExternalColumnOp(void* session, const char16* operatorType, uint32_t resultType, void* functionPointer) { NOT_HELD("RegisterExternalColumnOp"); }
WEAK void RegisterExternalDependentIterativeAggregationOp(void* session, const char16* operatorType, uint32_t resultType, void* functionPointer, const char16** dependencyMethods, uint32_t* dependencyResultTypes, int32_t* dependencyArgIndices, int32_t dependencies) { NOT_HELD("RegisterExternalDependentIterativeAggregationOp"); }
WEAK void RegisterExternalIterativeAggregationOp(void* session, const char16* operatorType, uint32_t resultType, void* functionPointer) { NOT_HELD("RegisterExternalIterativeAggregationOp"); }
WEAK void RegisterExternalDependentSortedAggregationOp(void* session, const char16* operatorType, uint32_t argumentType, uint32_t resultType, void* functionPointer, const char16** dependencyMethods, uint32_t* dependencyResultTypes, int32_t* dependencyArgIndices, int32_t dependencies) { NOT_HELD("RegisterExternalDependentSortedAggregationOp"); }
WEAK void RegisterExternalSortedAggregationOp(void* session, const char16* operatorType, uint32_t argumentType, uint32_t resultType, void* functionPointer) { NOT_HELD("RegisterExternalSortedAggregationOp"); }
WEAK void RegisterExternalDependentAggregationOp(void* session, const char16* operatorType, uint32_t resultType, void* functionPointer, const char16** dependencyMethods, uint32_t* dependencyResultTypes, int32_t* dependencyArgIndices, int32_t dependencies) { NOT_HELD("RegisterExternalDependentAggregationOp"); }
WEAK uint64_t ReaderAvailable(void* reader) { NOT_HELD("ReaderAvailable"); return 0; }
WEAK uint8_t ReaderIsEndOfStream(void* reader) { NOT_HELD("ReaderIsEndOfStream"); return 0; }
WEAK void ReaderReadInt(void* reader, uint64_t index, int32_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadInt"); }
WEAK void ReaderReadBool(void* reader, uint64_t index, int32_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadBool"); }
WEAK void ReaderReadDouble(void* reader, uint64_t index, double* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadDouble"); }
WEAK void ReaderReadDecimal(void* reader, uint64_t index, DecimalStruct* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadDecimal"); }
WEAK void ReaderReadFloat(void* reader, uint64_t index, float* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadFloat"); }
WEAK void ReaderReadLong(void* reader, uint64_t index, int64_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadLong"); }
WEAK void ReaderGetStringLengthFrom(void* reader, uint64_t index, uint32_t* lengths, int32_t* validFlags, uint64_t startRow, uint64_t count) { NOT_HELD("ReaderGetStringLengthFrom"); }
WEAK void ReaderReadStringFrom(void* reader, uint64_t index, char16** data, uint64_t startRow, uint64_t count) { NOT_HELD("ReaderReadStringFrom"); }
WEAK void ReaderReadStringOffsets(void* reader, uint64_t index, uint64_t* offsets, uint64_t count) { NOT_HELD("ReaderReadStringOffsets"); }
WEAK void ReaderReadBlobOffsets(void* reader, uint64_t index, uint64_t* offsets, uint64_t count) { NOT_HELD("ReaderReadBlobOffsets"); }
WEAK BytesAndLength ReaderReadStringUtf8FromOffset(void* reader, uint64_t index, uint64_t offset) { NOT_HELD("ReaderReadStringUtf8FromOffset"); BytesAndLength r = { 0, 0 }; return r; }
WEAK BytesAndLength ReaderReadBlobFromOffset(void* reader, uint64_t index, uint64_t offset) { NOT_HELD("ReaderReadBlobFromOffset"); BytesAndLength r = { 0, 0 }; return r; }
WEAK void ReaderReadTimeSpan(void* reader, uint64_t index, int64_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadTimeSpan"); }
WEAK void ReaderReadTime(void* reader, uint64_t index, int64_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadTime"); }
WEAK void ReaderReadDate(void* reader, uint64_t index, int64_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadDate"); }
WEAK void ReaderReadDateTime(void* reader, uint64_t index, int64_t* data, int32_t* validFlags, uint64_t count) { NOT_HELD("ReaderReadDateTime"); }
WEAK uint64_t ReaderCursorCount(void* reader) { NOT_HELD("ReaderCursorCount"); return 0; }
WEAK void ReaderAdvance(void* reader, uint64_t count) { NOT_HELD("ReaderAdvance"); }
WEAK uint32_t ReaderGetDataType(void* reader, uint64_t index) { NOT_HELD("ReaderGetDataType"); return 0; }
WEAK uint64_t WriterAvailable(void* writer) { NOT_HELD("WriterAvailable"); return 0; }
WEAK uint8_t WriterIsEndOfStream(void* writer) { NOT_HELD("WriterIsEndOfStream"); return 0; }
WEAK void WriterSetEndOfStream(void* writer) { NOT_HELD("WriterSetEndOfStream"); }
WEAK void WriterWriteIntOnlyValid(void* writer, uint64_t index, int32_t* data, uint64_t count) { NOT_HELD("WriterWriteIntOnlyValid"); }
WEAK void WriterWriteInt(void* writer, uint64_t index, int32_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteInt"); }
WEAK void WriterWriteBool(void* writer, uint64_t index, int32_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteBool"); }
WEAK void WriterWriteBoolOnlyValid(void* writer, uint64_t index, int32_t* data, uint64_t count) { NOT_HELD("WriterWriteBoolOnlyValid"); }
WEAK void WriterWriteBitVector(void* writer, uint64_t index, uint32_t* data, uint64_t count) { NOT_HELD("WriterWriteBitVector"); }
WEAK void WriterWriteConstantBoolAsBitVector(void* writer, uint64_t index, uint8_t value, uint64_t count) { NOT_HELD("WriterWriteConstantBoolAsBitVector"); }
WEAK void WriterWriteDouble(void* writer, uint64_t index, double* data, uint64_t count) { NOT_HELD("WriterWriteDouble"); }
WEAK void WriterWriteDecimal(void* writer, uint64_t index, DecimalStruct* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteDecimal"); }
WEAK void WriterWriteDecimalOnlyValid(void* writer, uint64_t index, DecimalStruct* data, uint64_t count) { NOT_HELD("WriterWriteDecimalOnlyValid"); }
WEAK void WriterWriteFloat(void* writer, uint64_t index, float* data, uint64_t count) { NOT_HELD("WriterWriteFloat"); }
WEAK void WriterWriteLong(void* writer, uint64_t index, int64_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteLong"); }
WEAK void WriterWriteLongOnlyValid(void* writer, uint64_t index, int64_t* data, uint64_t count) { NOT_HELD("WriterWriteLongOnlyValid"); }
WEAK void WriterWriteString(void* writer, uint64_t index, const char16** data, uint32_t* lengths, uint64_t count) { NOT_HELD("WriterWriteString"); }
WEAK void WriterWriteStringOnlyValid(void* writer, uint64_t index, const char16** data, uint32_t* lengths, uint64_t count) { NOT_HELD("WriterWriteStringOnlyValid"); }
WEAK void WriterGetStringOffsets(void* writer, uint64_t index, const char16** data, uint32_t* lengths, uint64_t* dest, uint64_t count) { NOT_HELD("WriterGetStringOffsets"); }
WEAK void WriterWriteStringOffsets(void* writer, uint64_t index, uint64_t* offsets, uint64_t count) { NOT_HELD("WriterWriteStringOffsets"); }
WEAK void WriterWriteBinary(void* writer, uint64_t index, uint8_t* data, uint32_t length, uint64_t offset) { NOT_HELD("WriterWriteBinary"); }
WEAK void WriterWriteTime(void* writer, uint64_t index, int64_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteTime"); }
WEAK void WriterWriteTimeOnlyValid(void* writer, uint64_t index, int64_t* data, uint64_t count) { NOT_HELD("WriterWriteTimeOnlyValid"); }
WEAK void WriterWriteDate(void* writer, uint64_t index, int64_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteDate"); }
WEAK void WriterWriteDateTime(void* writer, uint64_t index, int64_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteDateTime"); }
WEAK void WriterWriteTimeSpan(void* writer, uint64_t index, int64_t* data, int32_t* valid, uint64_t count) { NOT_HELD("WriterWriteTimeSpan"); }
WEAK void WriterWriteDateOnlyValid(void* writer, uint64_t index, int64_t* data, uint64_t count) { NOT_HELD("WriterWriteDateOnlyValid"); }
WEAK void WriterWriteDateTimeOnlyValid(void* writer, uint64_t index, int64_t* data, uint64_t count) { NOT_HELD("WriterWriteDateTimeOnlyValid"); }
WEAK void WriterWriteTimeSpanOnlyValid(void* writer, uint64_t index, int64_t* data, uint64_t count) { NOT_HELD("WriterWriteTimeSpanOnlyValid"); }
WEAK uint64_t WriterCursorCount(void* writer) { NOT_HELD("WriterCursorCount"); return 0; }
WEAK void WriterAdvance(void* writer, uint64_t count) { NOT_HELD("WriterAdvance"); }
WEAK uint32_t WriterGetDataType(void* writer, uint64_t index) { NOT_HELD("WriterGetDataType"); return 0; }
WEAK void* ImportSbdfImproved(void* handle, void* fileHandle, void* callbackPtr) { NOT_HELD("ImportSbdfImproved"); return 0; }
WEAK void* ImportSbdf(void* handle, void* fileHandle, void* callbackPtr) { NOT_HELD("ImportSbdf"); return 0; }
WEAK void* ImportStdf(void* handle, void* fileHandle, char16* sb, int32_t* errorMessageSize, void* callbackPtr) { NOT_HELD("ImportStdf"); return 0; }
WEAK void* CreateTableBuilder(void* sessionHandle) { NOT_HELD("CreateTableBuilder"); return 0; }
WEAK void* CreateColumnBuilder(void* tableBuilderHandle, uint32_t dataType) { NOT_HELD("CreateColumnBuilder"); return 0; }
WEAK void* CreateColumnBuilderAllValid(void* tableBuilderHandle, uint32_t dataType) { NOT_HELD("CreateColumnBuilderAllValid"); return 0; }
WEAK void* GetRowValuesWriter(void* columnBuilderHandle) { NOT_HELD("GetRowValuesWriter"); return 0; }
WEAK void* BuildTable(void* tableBuilderHandle, uint8_t continueWriting) { NOT_HELD("BuildTable"); return 0; }
WEAK void FreeTableBuilder(void* tableBuilderHandle) { NOT_HELD("FreeTableBuilder"); }
WEAK void TableBuilderAddColumn(void* tableBuilderHandle, const char16* columnId) { NOT_HELD("TableBuilderAddColumn"); }
WEAK void* CreateFreeColumnModifier(void* sessionHandle, void* table) { NOT_HELD("CreateFreeColumnModifier"); return 0; }
WEAK void* FreeColumnModifierCreateColumnBuilderAllValid(void* freeColumnModifierHandle, uint32_t dataType) { NOT_HELD("FreeColumnModifierCreateColumnBuilderAllValid"); return 0; }
WEAK uint8_t FreeColumnModifierAddColumn(void* freeColumnModifierHandle, void* columnBuilderHandle, char16* sb) { NOT_HELD("FreeColumnModifierAddColumn"); return 0; }
WEAK void FreeFreeColumnModifier(void* freeColumnModifierHandle) { NOT_HELD("FreeFreeColumnModifier"); }
WEAK void SettingsServiceRemoveSetting(void* session, const char16* setting) { NOT_HELD("SettingsServiceRemoveSetting"); }
WEAK void SettingsServiceSetString(void* session, const char16* setting, const char16* value) { NOT_HELD("SettingsServiceSetString"); }
WEAK void SettingsServiceSetInt(void* session, const char16* setting, int32_t value) { NOT_HELD("SettingsServiceSetInt"); }
WEAK void SettingsServiceSetBool(void* session, const char16* setting, uint8_t value) { NOT_HELD("SettingsServiceSetBool"); }
WEAK void SettingsServiceSetDouble(void* session, const char16* setting, double value) { NOT_HELD("SettingsServiceSetDouble"); }
WEAK void SettingsServiceSetFloat(void* session, const char16* setting, float value) { NOT_HELD("SettingsServiceSetFloat"); }
WEAK void SettingsServiceSetLong(void* session, const char16* setting, int64_t value) { NOT_HELD("SettingsServiceSetLong"); }
WEAK void SettingsServiceSetDecimal(void* session, const char16* setting, DecimalStruct* value) { NOT_HELD("SettingsServiceSetDecimal"); }
WEAK void SettingsServiceSetDate(void* session, const char16* setting, uint64_t value) { NOT_HELD("SettingsServiceSetDate"); }
WEAK void SettingsServiceSetTime(void* session, const char16* setting, uint64_t value) { NOT_HELD("SettingsServiceSetTime"); }
WEAK void SettingsServiceSetDateTime(void* session, const char16* setting, uint64_t value) { NOT_HELD("SettingsServiceSetDateTime"); }
WEAK void SettingsServiceSetTimeSpan(void* session, const char16* setting, int64_t value) { NOT_HELD("SettingsServiceSetTimeSpan"); }
WEAK void* FileOpenRead(const char16* filename) { NOT_HELD("FileOpenRead"); return 0; }
WEAK void* FileOpenWrite(const char16* filename) { NOT_HELD("FileOpenWrite"); return 0; }
WEAK void* FileOpenAnonymousPipeReader(void* handle) { NOT_HELD("FileOpenAnonymousPipeReader"); return 0; }
WEAK void* FileOpenPipe(const char16* filename) { NOT_HELD("FileOpenPipe"); return 0; }
WEAK void FileClose(void* handle) { NOT_HELD("FileClose"); }
WEAK void FileCancel(void* handle) { NOT_HELD("FileCancel"); }
WEAK uint8_t FileIsError(void* handle) { NOT_HELD("FileIsError"); return 0; }
WEAK int32_t FileGetError(void* handle) { NOT_HELD("FileGetError"); return 0; }
WEAK int64_t FileGetPos(void* handle) { NOT_HELD("FileGetPos"); return 0; }
WEAK uint64_t ArrayReaderAvailable(void* handle) { NOT_HELD("ArrayReaderAvailable"); return 0; }
WEAK void ArrayReaderReadInt(void* handle, int32_t* data) { NOT_HELD("ArrayReaderReadInt"); }
WEAK void ArrayReaderReadBool(void* handle, int32_t* data) { NOT_HELD("ArrayReaderReadBool"); }
WEAK void ArrayReaderReadDouble(void* handle, double* data) { NOT_HELD("ArrayReaderReadDouble"); }
WEAK void ArrayReaderReadFloat(void* handle, float* data) { NOT_HELD("ArrayReaderReadFloat"); }
WEAK void ArrayReaderReadLong(void* handle, int64_t* data) { NOT_HELD("ArrayReaderReadLong"); }
WEAK void ArrayReaderReadDecimal(void* handle, DecimalStruct* decimalStructArray) { NOT_HELD("ArrayReaderReadDecimal"); }
WEAK void ArrayReaderGetStringLength(void* handle, uint32_t* lengths) { NOT_HELD("ArrayReaderGetStringLength"); }
WEAK void ArrayReaderReadString(void* handle, char16** data) { NOT_HELD("ArrayReaderReadString"); }
WEAK uint32_t ArrayReaderGetBinaryDataLength(void* handle, uint32_t row) { NOT_HELD("ArrayReaderGetBinaryDataLength"); return 0; }
WEAK void ArrayReaderReadBinaryData(void* handle, uint8_t* data, uint32_t row) { NOT_HELD("ArrayReaderReadBinaryData"); }
WEAK void ArrayReaderReadTimeSpan(void* handle, int64_t* longs) { NOT_HELD("ArrayReaderReadTimeSpan"); }
WEAK void ArrayReaderReadTime(void* handle, int64_t* longs) { NOT_HELD("ArrayReaderReadTime"); }
WEAK void ArrayReaderReadDate(void* handle, int64_t* longs) { NOT_HELD("ArrayReaderReadDate"); }
WEAK void ArrayReaderReadDateTime(void* handle, int64_t* longs) { NOT_HELD("ArrayReaderReadDateTime"); }
WEAK void CursorMetaDataBuilderSetPropertiesCallback(void* builder, void* ptr) { NOT_HELD("CursorMetaDataBuilderSetPropertiesCallback"); }
WEAK void CursorMetaDataBuilderSetComparer(void* builder, void* comparer) { NOT_HELD("CursorMetaDataBuilderSetComparer"); }
WEAK void CursorMetaDataBuilderSetFormatter(void* builder, void* formatter) { NOT_HELD("CursorMetaDataBuilderSetFormatter"); }
WEAK void* SessionCreateFormatter(void* ptr, uint32_t dataType, const char16* invalidValue) { NOT_HELD("SessionCreateFormatter"); return 0; }
WEAK void* SessionCreateCultureAwareStringComparer(const char16* localeName, uint8_t ignoreCase) { NOT_HELD("SessionCreateCultureAwareStringComparer"); return 0; }
WEAK void* SessionCreateNaturalStringComparer(const char16* localeName) { NOT_HELD("SessionCreateNaturalStringComparer"); return 0; }
WEAK void* SessionCreateInlineComparer(uint32_t dataType) { NOT_HELD("SessionCreateInlineComparer"); return 0; }
WEAK void* SessionCreatePairComparerCallback(void* ptr, uint32_t dataType) { NOT_HELD("SessionCreatePairComparerCallback"); return 0; }
WEAK void ReleaseComparerRef(void* comparer) { NOT_HELD("ReleaseComparerRef"); }
WEAK void ReleaseFormatterRef(void* formatter) { NOT_HELD("ReleaseFormatterRef"); }
WEAK void* CreateStringFormatter(uint8_t truncate, const char16* invalidValue) { NOT_HELD("CreateStringFormatter"); return 0; }
WEAK void* CreateNumericFormatter(uint32_t dataType, const char16* negativeSign, int32_t negativePattern, int32_t* groupSizes, int32_t groupSizesLength, const char16* groupSeparator, const char16* decimalSeparator, int32_t decimalDigits, const char16* invalidValue) { NOT_HELD("CreateNumericFormatter"); return 0; }
WEAK BytesAndLength FormatterFormatInt(void* formatterHandle, int32_t value) { NOT_HELD("FormatterFormatInt"); BytesAndLength r = { 0, 0 }; return r; }
WEAK BytesAndLength FormatterFormatLong(void* formatterHandle, int64_t value) { NOT_HELD("FormatterFormatLong"); BytesAndLength r = { 0, 0 }; return r; }
WEAK BytesAndLength FormatterFormatDouble(void* formatterHandle, double value) { NOT_HELD("FormatterFormatDouble"); BytesAndLength r = { 0, 0 }; return r; }
WEAK BytesAndLength FormatterFormatFloat(void* formatterHandle, float value) { NOT_HELD("FormatterFormatFloat"); BytesAndLength r = { 0, 0 }; return r; }
WEAK void* SessionCreateCustomOrderComparerInt(int32_t* values, int32_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerInt"); return 0; }
WEAK void* SessionCreateCustomOrderComparerBool(int32_t* values, int32_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerBool"); return 0; }
WEAK void* SessionCreateCustomOrderComparerDouble(int32_t* values, double* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerDouble"); return 0; }
WEAK void* SessionCreateCustomOrderComparerDecimal(int32_t* values, DecimalStruct* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerDecimal"); return 0; }
WEAK void* SessionCreateCustomOrderComparerFloat(int32_t* values, float* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerFloat"); return 0; }
WEAK void* SessionCreateCustomOrderComparerLong(int32_t* values, int64_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerLong"); return 0; }
WEAK void* SessionCreateCustomOrderComparerString(int32_t* values, const char16** keys, uint32_t* lengths, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerString"); return 0; }
WEAK void AddToBinaryCustomOrderComparer(void* comparer, uint8_t* key, uint32_t length) { NOT_HELD("AddToBinaryCustomOrderComparer"); }
WEAK void* SessionCreateBinaryCustomOrderComparer(void) { NOT_HELD("SessionCreateBinaryCustomOrderComparer"); return 0; }
WEAK void* SessionCreateCustomOrderComparerTime(int32_t* values, int64_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerTime"); return 0; }
WEAK void* SessionCreateCustomOrderComparerDate(int32_t* values, int64_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerDate"); return 0; }
WEAK void* SessionCreateCustomOrderComparerDateTime(int32_t* values, int64_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerDateTime"); return 0; }
WEAK void* SessionCreateCustomOrderComparerTimeSpan(int32_t* values, int64_t* keys, uint64_t count, uint8_t isOperatorDefined) { NOT_HELD("SessionCreateCustomOrderComparerTimeSpan"); return 0; }
WEAK void SessionSetDefaultMetaData(void* session, uint32_t dataType, void* defaultFormatter, void* defaultComparer, void* defaultProperties) { NOT_HELD("SessionSetDefaultMetaData"); }
WEAK uint64_t ComparerGetCustomOrderComparerItemsCount(void* comparer) { NOT_HELD("ComparerGetCustomOrderComparerItemsCount"); return 0; }
WEAK void ComparerGetCustomOrderComparerItems(void* comparer, void* exporter) { NOT_HELD("ComparerGetCustomOrderComparerItems"); }
WEAK int32_t ComparerCompareBoolean(void* comparer, uint8_t x, uint8_t y) { NOT_HELD("ComparerCompareBoolean"); return 0; }
WEAK int32_t ComparerCompareString(void* comparer, const char16* x, const char16* y, int32_t xLen, int32_t yLen) { NOT_HELD("ComparerCompareString"); return 0; }
WEAK int32_t ComparerCompareInteger(void* comparer, int32_t x, int32_t y) { NOT_HELD("ComparerCompareInteger"); return 0; }
WEAK int32_t ComparerCompareLongInteger(void* comparer, int64_t x, int64_t y) { NOT_HELD("ComparerCompareLongInteger"); return 0; }
WEAK int32_t ComparerCompareSingleReal(void* comparer, float x, float y) { NOT_HELD("ComparerCompareSingleReal"); return 0; }
WEAK int32_t ComparerCompareReal(void* comparer, double x, double y) { NOT_HELD("ComparerCompareReal"); return 0; }
WEAK int32_t ComparerCompareCurrency(void* comparer, DecimalStruct* x, DecimalStruct* y) { NOT_HELD("ComparerCompareCurrency"); return 0; }
WEAK int32_t ComparerCompareDate(void* comparer, int64_t x, int64_t y) { NOT_HELD("ComparerCompareDate"); return 0; }
WEAK int32_t ComparerCompareTime(void* comparer, int64_t x, int64_t y) { NOT_HELD("ComparerCompareTime"); return 0; }
WEAK int32_t ComparerCompareDateTime(void* comparer, int64_t x, int64_t y) { NOT_HELD("ComparerCompareDateTime"); return 0; }
WEAK int32_t ComparerCompareTimeSpan(void* comparer, int64_t x, int64_t y) { NOT_HELD("ComparerCompareTimeSpan"); return 0; }
WEAK int32_t ComparerCompareBinary(void* comparer, uint8_t* x, uint8_t* y, int32_t xlen, int32_t ylen) { NOT_HELD("ComparerCompareBinary"); return 0; }
WEAK int32_t PerformanceCounterGetCount(void) { NOT_HELD("PerformanceCounterGetCount"); return 0; }
WEAK void* PerformanceCounterGetKey(int32_t index) { NOT_HELD("PerformanceCounterGetKey"); return 0; }
WEAK void* PerformanceCounterGetDescription(int32_t index) { NOT_HELD("PerformanceCounterGetDescription"); return 0; }
WEAK void PerformanceCounterGetValues(int64_t* values) { NOT_HELD("PerformanceCounterGetValues"); }
WEAK void* ProjectionCreate(const char16* definition) { NOT_HELD("ProjectionCreate"); return 0; }
WEAK void ProjectionFree(void* projection) { NOT_HELD("ProjectionFree"); }
WEAK uint8_t ProjectionProject(void* fromProjection, void* toProjection, double* x, double* y, double* z, uint64_t count) { NOT_HELD("ProjectionProject"); return 0; }
WEAK void* CreateInExpression(uint8_t isIn, void* lhs, void** rhs, uint64_t rhsLength, const char16* metaDataId) { NOT_HELD("CreateInExpression"); return 0; }
WEAK void* CreateTupleInExpression(uint8_t isIn, void** lhs, uint64_t columnCount, void** rhs, uint64_t tupleCount, const char16* metaDataId) { NOT_HELD("CreateTupleInExpression"); return 0; }
WEAK void SessionGlobalShutdown(void) { NOT_HELD("SessionGlobalShutdown"); }
WEAK void* ColumnManagerGenerateSystemTable(void* session) { NOT_HELD("ColumnManagerGenerateSystemTable"); return 0; }
WEAK void ReaderEnableSeek(void* reader) { NOT_HELD("ReaderEnableSeek"); }
WEAK uint64_t ReaderSeek(void* reader, uint64_t index) { NOT_HELD("ReaderSeek"); return 0; }
WEAK void* StartSession(const char16* tempDirectory, const char16* dumpFileDirectory, uint8_t createDumpFileOnException) { NOT_HELD("StartSession"); return 0; }
WEAK void EndSession(void* handle) { NOT_HELD("EndSession"); }
WEAK uint8_t SessionDataStorageTrim(int32_t ticksToWait) { NOT_HELD("SessionDataStorageTrim"); return 0; }
WEAK uint8_t SessionIsPagerDiskFull(void) { NOT_HELD("SessionIsPagerDiskFull"); return 0; }
WEAK void SessionTryCompactPageFile(void* handle) { NOT_HELD("SessionTryCompactPageFile"); }
WEAK void DumpAllocatorDebugData(const char16* filepath) { NOT_HELD("DumpAllocatorDebugData"); }
WEAK void DumpStorageDebugData(void* handle, const char16* filepath) { NOT_HELD("DumpStorageDebugData"); }
WEAK void EnableAssertCatching(uint8_t install) { NOT_HELD("EnableAssertCatching"); }
WEAK double GetMinFreeMemoryPercentage(void* session) { NOT_HELD("GetMinFreeMemoryPercentage"); return 0; }
WEAK void SetMinFreeMemoryPercentage(void* session, double percentage) { NOT_HELD("SetMinFreeMemoryPercentage"); }
WEAK void GetGlobalMemoryStatus(uint64_t* totalPhys, uint64_t* availPhys) { NOT_HELD("GetGlobalMemoryStatus"); }
WEAK void GetMemoryStatus(uint64_t* totalPhys, uint64_t* availPhys) { NOT_HELD("GetMemoryStatus"); }
WEAK double GetSystemCpuUsage(void) { NOT_HELD("GetSystemCpuUsage"); return 0; }
WEAK void EnableSystemCpuPolling(void) { NOT_HELD("EnableSystemCpuPolling"); }
WEAK uint64_t GetQueryCacheMemoryUsage(void* session) { NOT_HELD("GetQueryCacheMemoryUsage"); return 0; }
WEAK uint64_t GetQueryCacheMemoryUsageLimit(void* session) { NOT_HELD("GetQueryCacheMemoryUsageLimit"); return 0; }
WEAK void SetQueryCacheMemoryUsageLimit(void* session, uint64_t limit) { NOT_HELD("SetQueryCacheMemoryUsageLimit"); }
WEAK double GetQueryCacheExecutionTimeLimit(void* session) { NOT_HELD("GetQueryCacheExecutionTimeLimit"); return 0; }
WEAK void SetQueryCacheExecutionTimeLimit(void* session, double limit) { NOT_HELD("SetQueryCacheExecutionTimeLimit"); }
WEAK uint32_t QueryCacheGetNormalSafeTime(void* session) { NOT_HELD("QueryCacheGetNormalSafeTime"); return 0; }
WEAK void QueryCacheSetNormalSafeTime(void* session, uint32_t safeSeconds) { NOT_HELD("QueryCacheSetNormalSafeTime"); }
WEAK uint32_t QueryCacheGetCriticalSafeTime(void* session) { NOT_HELD("QueryCacheGetCriticalSafeTime"); return 0; }
WEAK void QueryCacheSetCriticalSafeTime(void* session, uint32_t safeSeconds) { NOT_HELD("QueryCacheSetCriticalSafeTime"); }
WEAK void QueryCacheSetMaxAgeTime(void* session, int32_t maxMinutes) { NOT_HELD("QueryCacheSetMaxAgeTime"); }
WEAK double QueryCacheGetScoreLimit(void* session) { NOT_HELD("QueryCacheGetScoreLimit"); return 0; }
WEAK void QueryCacheSetScoreLimit(void* session, double scoreLimit) { NOT_HELD("QueryCacheSetScoreLimit"); }
WEAK void* QueryCacheInfoCreate(void* session) { NOT_HELD("QueryCacheInfoCreate"); return 0; }
WEAK void QueryCacheInfoFree(void* cacheInfo) { NOT_HELD("QueryCacheInfoFree"); }
WEAK void* QueryCacheGetMemoryUsage(void* cacheInfo) { NOT_HELD("QueryCacheGetMemoryUsage"); return 0; }
WEAK void* QueryCacheGetExecutionTime(void* cacheInfo) { NOT_HELD("QueryCacheGetExecutionTime"); return 0; }
WEAK void* QueryCacheGetLastAccessed(void* cacheInfo) { NOT_HELD("QueryCacheGetLastAccessed"); return 0; }
WEAK void* QueryCacheGetTimesAccessed(void* cacheInfo) { NOT_HELD("QueryCacheGetTimesAccessed"); return 0; }
WEAK void* QueryCacheGetExecutionPlan(void* cacheInfo) { NOT_HELD("QueryCacheGetExecutionPlan"); return 0; }
WEAK void* QueryCacheGenerateTable(void* session) { NOT_HELD("QueryCacheGenerateTable"); return 0; }
WEAK uint8_t HasDataMethod(void* session, const char16* methodName, uint32_t resultType) { NOT_HELD("HasDataMethod"); return 0; }
WEAK uint8_t IsExternalMethod(void* session, const char16* queryOperatorName, uint32_t resultType) { NOT_HELD("IsExternalMethod"); return 0; }
WEAK void DataTableWriteBlockInfo(void* session, void* tableHandle, const char16* filePath) { NOT_HELD("DataTableWriteBlockInfo"); }
WEAK void DataTableGetId(void* table, char16* sb, int32_t* bufferSize) { NOT_HELD("DataTableGetId"); }
WEAK uint64_t QueryExecutorGetInfoCodes(void* queryExecutor) { NOT_HELD("QueryExecutorGetInfoCodes"); return 0; }
WEAK uint64_t QueryExecutorGetErrorCodes(void* queryExecutor) { NOT_HELD("QueryExecutorGetErrorCodes"); return 0; }
WEAK double QueryExecutorGetTotalExecutionTime(void* queryExecutor) { NOT_HELD("QueryExecutorGetTotalExecutionTime"); return 0; }
WEAK double QueryExecutorGetOverheadTime(void* queryExecutor) { NOT_HELD("QueryExecutorGetOverheadTime"); return 0; }
WEAK void QueryExecutorSetExecutionTimeQuota(void* handle, double ms) { NOT_HELD("QueryExecutorSetExecutionTimeQuota"); }
WEAK void QueryExecutorFree(void* queryExecutor) { NOT_HELD("QueryExecutorFree"); }
WEAK void* QueryExecutorCreateForImport(void* session, const char16* expression, uint8_t createDot, uint8_t reserved, void* metaData, uint8_t doConstantPropagation) { NOT_HELD("QueryExecutorCreateForImport"); return 0; }
WEAK void* QueryExecutorCreate(void* session, const char16* expression, uint8_t createDot, uint8_t reserved, void* metaData, uint8_t doConstantPropagation) { NOT_HELD("QueryExecutorCreate"); return 0; }
WEAK void* QueryExecutorCreateForImportNoParse(void* session, void* expression, uint8_t createDot, uint8_t reserved, void* metaData, uint8_t doConstantPropagation) { NOT_HELD("QueryExecutorCreateForImportNoParse"); return 0; }
WEAK void* QueryExecutorCreateNoParse(void* session, void* expression, uint8_t createDot, uint8_t reserved, void* metaData, uint8_t doConstantPropagation) { NOT_HELD("QueryExecutorCreateNoParse"); return 0; }
WEAK void* QueryExecutorCreateForRandomAccess(void* session, const char16* columnId, int32_t rowIndex) { NOT_HELD("QueryExecutorCreateForRandomAccess"); return 0; }
WEAK uint32_t QueryExecutorExecute(void* queryExecutor) { NOT_HELD("QueryExecutorExecute"); return 0; }
WEAK uint32_t QueryExecutorCreateView(void* queryExecutor) { NOT_HELD("QueryExecutorCreateView"); return 0; }
WEAK void* QueryExecutorGetMaterializedTable(void* queryExecutor) { NOT_HELD("QueryExecutorGetMaterializedTable"); return 0; }
WEAK void* QueryExecutorCreateReader(void* queryExecutor) { NOT_HELD("QueryExecutorCreateReader"); return 0; }
WEAK void QueryExecutorCancel(void* queryExecutor) { NOT_HELD("QueryExecutorCancel"); }
WEAK void QueryExecutorSetLocale(void* queryExecutor, const char16* localeName) { NOT_HELD("QueryExecutorSetLocale"); }
WEAK uint64_t QueryExecutorGetPlannerStepsCount(void* queryExecutor) { NOT_HELD("QueryExecutorGetPlannerStepsCount"); return 0; }
WEAK void QueryExecutorGetPlannerStringLengths(void* queryExecutor, uint32_t* stringLengths) { NOT_HELD("QueryExecutorGetPlannerStringLengths"); }
WEAK void QueryExecutorGetPlannerSteps(void* queryExecutor, char16** dots) { NOT_HELD("QueryExecutorGetPlannerSteps"); }
WEAK void QueryExecutorGetTimingDot(void* handle, char16* sb, int32_t* size) { NOT_HELD("QueryExecutorGetTimingDot"); }
WEAK void SelectStatementFree(void* select) { NOT_HELD("SelectStatementFree"); }
WEAK void* CreateSelectStatement(void** selectExpressions, const char16** selectAliases, uint64_t selectExpressionsLength, uint32_t aggregationMode, uint8_t distinct, uint8_t cached, int32_t topLimit, void* fromTable, void* whereExpression, void** groupByExpressions, uint64_t groupByExpressionsLength, void** orderByExpressions, int32_t* orderByAscending, uint64_t orderByExpressionsLength, uint8_t materialize, uint8_t containsOverExpression, const char16** uniqueMethodNames, uint32_t uniqueMethodNamesLength) { NOT_HELD("CreateSelectStatement"); return 0; }
WEAK void* CreateColumnReference(const char16* columnId, uint32_t dataType, const char16* metaDataId) { NOT_HELD("CreateColumnReference"); return 0; }
WEAK void* CreateTableReference(const char16* tableId) { NOT_HELD("CreateTableReference"); return 0; }
WEAK void* CreateUnpivotTableDefinition(void* table, void** configurations, uint64_t configurationsLength) { NOT_HELD("CreateUnpivotTableDefinition"); return 0; }
WEAK void* CreateUnpivotConfiguration(void* valueColumn, void* pivotColumn, void** columns, const char16** aliases, uint64_t columnsLength) { NOT_HELD("CreateUnpivotConfiguration"); return 0; }
WEAK void* CreateInvalidConstant(uint32_t dataType) { NOT_HELD("CreateInvalidConstant"); return 0; }
WEAK void* CreateValidIntConstant(int32_t value) { NOT_HELD("CreateValidIntConstant"); return 0; }
WEAK void* CreateValidLongConstant(int64_t value) { NOT_HELD("CreateValidLongConstant"); return 0; }
WEAK void* CreateValidFloatConstant(float value) { NOT_HELD("CreateValidFloatConstant"); return 0; }
WEAK void* CreateValidDoubleConstant(double value) { NOT_HELD("CreateValidDoubleConstant"); return 0; }
WEAK void* CreateValidBoolConstant(uint8_t value) { NOT_HELD("CreateValidBoolConstant"); return 0; }
WEAK void* CreateValidDateTimeConstant(int64_t value) { NOT_HELD("CreateValidDateTimeConstant"); return 0; }
WEAK void* CreateValidTimeConstant(int64_t value) { NOT_HELD("CreateValidTimeConstant"); return 0; }
WEAK void* CreateValidDateConstant(int64_t value) { NOT_HELD("CreateValidDateConstant"); return 0; }
WEAK void* CreateValidTimeSpanConstant(int64_t value) { NOT_HELD("CreateValidTimeSpanConstant"); return 0; }
WEAK void* CreateValidDecimalConstant(DecimalStruct* dec) { NOT_HELD("CreateValidDecimalConstant"); return 0; }
WEAK void* CreateValidStringConstant(const char16* value) { NOT_HELD("CreateValidStringConstant"); return 0; }
WEAK void* CreateValidBinaryConstant(uint8_t* data, uint32_t dataLength) { NOT_HELD("CreateValidBinaryConstant"); return 0; }
WEAK void* CreateHierarchyReference(void** columns, uint64_t columnsLength) { NOT_HELD("CreateHierarchyReference"); return 0; }
WEAK void* CreateFunctionCall(const char16* name, void** args, uint64_t argsLength, uint32_t resultType, const char16* metaDataId, void** overExpressions, uint64_t overExpressionsLength, uint8_t cache, uint8_t distinct, uint8_t disableOverOptimizations) { NOT_HELD("CreateFunctionCall"); return 0; }
WEAK void* CreateScalarSubQuery(void* select) { NOT_HELD("CreateScalarSubQuery"); return 0; }
WEAK void* CreateSubQuery(void* select) { NOT_HELD("CreateSubQuery"); return 0; }
WEAK void* CreateTupleInExpressionWithSubQuery(uint8_t isIn, void** lhs, uint64_t lhsLength, void* rhs, const char16* metaDataId) { NOT_HELD("CreateTupleInExpressionWithSubQuery"); return 0; }
WEAK void* CreateColumnExpressionFromString(const char16* lowLevelExpression) { NOT_HELD("CreateColumnExpressionFromString"); return 0; }
WEAK void* CreateJoin(void* left, void* right, uint32_t type, void* condition) { NOT_HELD("CreateJoin"); return 0; }
WEAK void* CreateUnion(void* left, void* right, uint8_t isUnionAll, void** leftConditions, void** rightConditions, const char16** aliases, uint64_t leftConditionsLength) { NOT_HELD("CreateUnion"); return 0; }
WEAK void* CreateInlineTable(void** values, const char16** columnAliases, uint64_t columnCount, uint64_t rowCount) { NOT_HELD("CreateInlineTable"); return 0; }
WEAK void* MetaDataCallbacksBuilderCreate(void) { NOT_HELD("MetaDataCallbacksBuilderCreate"); return 0; }
WEAK void MetaDataCallbacksBuilderFree(void* builder) { NOT_HELD("MetaDataCallbacksBuilderFree"); }
WEAK void* MetaDataCallbacksBuilderBuild(void* builder, void* session) { NOT_HELD("MetaDataCallbacksBuilderBuild"); return 0; }
WEAK void* MetaDataCallbacksBuilderCreateCursorBuilder(void* builder, const char16* id) { NOT_HELD("MetaDataCallbacksBuilderCreateCursorBuilder"); return 0; }
WEAK void MetaDataCallbacksFree(void* callbacks) { NOT_HELD("MetaDataCallbacksFree"); }
WEAK void ArrayWriterWriteString(void* handle, const char16** data, uint32_t* lengths, uint64_t count) { NOT_HELD("ArrayWriterWriteString"); }
WEAK uint8_t LogManagerSetLogger(void* implPtr, void* implWidePtr) { NOT_HELD("LogManagerSetLogger"); return 0; }
WEAK int64_t GetMaxProcessMemorySize(void* session) { NOT_HELD("GetMaxProcessMemorySize"); return 0; }
WEAK void SetMaxProcessMemorySize(void* session, int64_t size) { NOT_HELD("SetMaxProcessMemorySize"); }
