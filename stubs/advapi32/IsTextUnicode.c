/*
 * A stand-in for IsTextUnicode of Windows' advapi32, which Linux does not have, written from its
 * caller (127's TextDataReader, which asks it whether a text file without a byte order mark is
 * UTF-16). It runs the tests the caller asks for in *result and leaves set the ones the buffer
 * passes: ASCII16 (every character is zero-extended ASCII), CONTROLS (it holds a 16-bit CR, LF,
 * TAB or space), their byte-swapped forms, and ILLEGAL_CHARS (a NUL, 0xFFFE or 0xFFFF character).
 * It answers nonzero when a forward test passed and no illegal character or odd length was seen.
 */
#define ASCII16 0x0001
#define CONTROLS 0x0004
#define REVERSE_ASCII16 0x0010
#define REVERSE_CONTROLS 0x0040
#define ILLEGAL_CHARS 0x0100
#define ODD_LENGTH 0x0200

static int is_control(unsigned int c)
{
	return c == 0x0D || c == 0x0A || c == 0x09 || c == 0x20 || c == 0x3000;
}

__attribute__((visibility("default")))
int IsTextUnicode(const void *buffer, int size, int *result)
{
	const unsigned char *bytes = buffer;
	int asked = result ? *result : 0xFFFF;
	int ascii16 = 1, reverse_ascii16 = 1, controls = 0, reverse_controls = 0, illegal = 0;
	int passed = 0, i;
	if (bytes == 0 || size < 2)
	{
		if (result) *result = 0;
		return 0;
	}
	for (i = 0; i + 1 < size; i += 2)
	{
		unsigned int forward = bytes[i] | (bytes[i + 1] << 8);
		unsigned int reverse = bytes[i + 1] | (bytes[i] << 8);
		if (forward == 0 || forward >= 0x80) ascii16 = 0;
		if (reverse == 0 || reverse >= 0x80) reverse_ascii16 = 0;
		if (is_control(forward)) controls = 1;
		if (is_control(reverse)) reverse_controls = 1;
		if (forward == 0 || forward == 0xFFFE || forward == 0xFFFF) illegal = 1;
	}
	if (ascii16) passed |= ASCII16;
	if (reverse_ascii16) passed |= REVERSE_ASCII16;
	if (controls) passed |= CONTROLS;
	if (reverse_controls) passed |= REVERSE_CONTROLS;
	if (illegal) passed |= ILLEGAL_CHARS;
	if (size & 1) passed |= ODD_LENGTH;
	passed &= asked;
	if (result) *result = passed;
	return (passed & (ASCII16 | CONTROLS)) && !(passed & (ILLEGAL_CHARS | ODD_LENGTH));
}
