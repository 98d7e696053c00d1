/*
 * Stand-in for Windows CE's aygshell.dll, loaded by Mono as libaygshell.so from the exe's
 * folder. It holds only SHRecognizeGesture, which MessageListBox calls on a tap: the tap is a
 * tap-and-hold when the pointer's first button is still down after about half a second, read
 * from the X server on DISPLAY.
 */
#include <time.h>
#include <X11/Xlib.h>

#define GN_CONTEXTMENU 1000
#define SHRG_RETURNCMD 0x00000001

typedef struct {
	unsigned int cbSize;
	void *hwndClient;
	int x;
	int y;
	unsigned int dwFlags;
} SHRGINFO;

unsigned int SHRecognizeGesture(SHRGINFO *info)
{
	struct timespec step = { 0, 20 * 1000 * 1000 };
	Display *display = XOpenDisplay(NULL);
	unsigned int result = 0;
	int i;
	if (!display)
		return 0;
	for (i = 0; i <= 25; i++) {
		Window root, child;
		int rootX, rootY, winX, winY;
		unsigned int mask = 0;
		XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rootX, &rootY, &winX, &winY, &mask);
		if (!(mask & Button1Mask))
			break;
		if (i == 25 && (info->dwFlags & SHRG_RETURNCMD))
			result = GN_CONTEXTMENU;
		nanosleep(&step, NULL);
	}
	XCloseDisplay(display);
	return result;
}
