/* Stand-in for the few user32.dll calls that the suite makes, which these machines lack (Mono loads
 * this library as "user32"). There are no Office windows here: FindWindow finds none, and
 * GetWindowRect knows no window, as user32 answers for a handle that is not a window. */
#include <stddef.h>

typedef struct { int left, top, right, bottom; } RECT;

void *FindWindow(const char *className, const char *windowName) { return NULL; }

int GetWindowRect(void *hwnd, RECT *rect) { return 0; }
