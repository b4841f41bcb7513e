/* Stand-in for msvcrt, the Windows C runtime. malloc and free are libc's, found through this
   library's libc dependency; mbstowcs writes 2-byte wide chars as msvcrt's does, reading the
   UTF-8 that .NET's ANSI strings are here, and like msvcrt's it fails on a null source.
   stubs.targets builds it to libmsvcrt.so. */
#include <stddef.h>

size_t mbstowcs(unsigned short* dst, const char* src, size_t n)
{
	const unsigned char* s = (const unsigned char*)src;
	size_t i = 0;
	while (i < n)
	{
		unsigned c = *s++, extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0;
		c &= extra ? 0x3F >> extra : 0x7F;
		for (; extra && *s; extra--)
			c = c << 6 | (*s++ & 0x3F);
		if (c >= 0x10000 && i + 1 < n)
		{
			dst[i++] = 0xD7C0 + (c >> 10);
			c = 0xDC00 | (c & 0x3FF);
		}
		if (!(dst[i] = c))
			return i;
		i++;
	}
	return i;
}
