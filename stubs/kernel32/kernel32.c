/* Stand-in for kernel32's GetUserDefaultUILanguage, which these machines lack. It answers the
   LANGID held, in hex, by the setting STUB_UI_LANGID (for instance 0411), and 0x0409 (English)
   without it, as Windows would for an English user. */
#include <stdlib.h>

int GetUserDefaultUILanguage(void)
{
    const char *langid = getenv("STUB_UI_LANGID");
    return langid && *langid ? (int)strtol(langid, NULL, 16) : 0x0409;
}
