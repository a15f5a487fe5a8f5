/*
 * Plain stand-in of the Windows window functions (user32.dll) that the add-ins' wait dialogs call
 * through Welvidor.NativeMethods, so those dialogs run under Mono on X11 (e.g. Xvfb).
 * user32.dll.config (shipped as Welvidor.RevitCommonUtils.dll.config) maps "user32.dll" to this
 * library; User32.targets builds it with gcc against libX11 and libXRes.
 *
 * A window (HWND) is a top-level X window, a child of the root window of $DISPLAY. Its process is
 * the one the X server knows for the client that created it (X-Resource extension, client PID),
 * its text is _NET_WM_NAME (UTF-8), else WM_NAME. Each call opens its own display connection and
 * ignores X errors (a window may vanish at any time) for its duration.
 */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>

typedef uintptr_t HWND;
typedef int (*WNDENUMPROC)(HWND hwnd, int lParam);

static int s_failed;

static int recordError(Display *display, XErrorEvent *error)
{
	s_failed = 1;
	return 0;
}

static Display *openDisplay(XErrorHandler *previous)
{
	Display *display = XOpenDisplay(NULL);
	if (display != NULL) {
		s_failed = 0;
		*previous = XSetErrorHandler(recordError);
	}
	return display;
}

static int closeDisplay(Display *display, XErrorHandler previous)
{
	XSync(display, False);
	XSetErrorHandler(previous);
	XCloseDisplay(display);
	return !s_failed;
}

/* Calls proc for each top-level window, topmost first, until it returns FALSE. */
int EnumWindows(WNDENUMPROC proc, int lParam)
{
	XErrorHandler previous;
	Window root, parent, *children = NULL;
	unsigned int count = 0, i;
	int listed;
	Display *display = openDisplay(&previous);

	if (display == NULL)
		return 0;
	listed = XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count);
	closeDisplay(display, previous);
	if (!listed)
		return 0;
	/* XQueryTree lists bottom to top */
	for (i = count; i-- > 0;) {
		if (!proc((HWND)children[i], lParam)) {
			XFree(children);
			return 0;
		}
	}
	if (children != NULL)
		XFree(children);
	return 1;
}

/* The process id of the client that created the window; returns it also as the thread id (the
 * main thread of a Linux process has the process's id), 0 when the window is unknown. */
int GetWindowThreadProcessId(HWND hwnd, int *processId)
{
	XErrorHandler previous;
	XResClientIdSpec spec;
	XResClientIdValue *values = NULL;
	long count = 0, i;
	int eventBase, errorBase;
	pid_t pid = -1;
	Display *display = openDisplay(&previous);

	if (display == NULL)
		return 0;
	if (XResQueryExtension(display, &eventBase, &errorBase)) {
		spec.client = (XID)hwnd;
		spec.mask = XRES_CLIENT_ID_PID_MASK;
		if (XResQueryClientIds(display, 1, &spec, &count, &values) == Success) {
			for (i = 0; i < count && pid <= 0; i++)
				pid = XResGetClientPid(&values[i]);
			XResClientIdsDestroy(count, values);
		}
	}
	closeDisplay(display, previous);
	if (pid <= 0)
		pid = 0;
	if (processId != NULL)
		*processId = (int)pid;
	return (int)pid;
}

/* Copies the window's text as UTF-16 into text (at most maxCount - 1 units and a NUL);
 * returns the number of units copied. */
int GetWindowTextW(HWND hwnd, uint16_t *text, int maxCount)
{
	XErrorHandler previous;
	Atom type;
	int format, n = 0;
	unsigned long items = 0, after;
	unsigned char *name = NULL, *p;
	char *latin = NULL;
	Display *display;

	if (text == NULL || maxCount <= 0)
		return 0;
	display = openDisplay(&previous);
	if (display == NULL) {
		text[0] = 0;
		return 0;
	}
	if (XGetWindowProperty(display, (Window)hwnd, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
			XInternAtom(display, "UTF8_STRING", False), &type, &format, &items, &after, &name) != Success || format != 8) {
		if (name != NULL)
			XFree(name);
		name = NULL;
	}
	if (name != NULL) {
		/* UTF-8 to UTF-16 */
		for (p = name; *p != 0 && n < maxCount - 1; ) {
			uint32_t c = *p++;
			int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
			if (more)
				c &= 0x3F >> more;
			for (; more > 0 && (*p & 0xC0) == 0x80; more--)
				c = (c << 6) | (*p++ & 0x3F);
			if (c >= 0x10000) {
				if (n + 2 > maxCount - 1)
					break;
				c -= 0x10000;
				text[n++] = (uint16_t)(0xD800 | (c >> 10));
				text[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
			} else
				text[n++] = (uint16_t)c;
		}
		XFree(name);
	} else if (XFetchName(display, (Window)hwnd, &latin) && latin != NULL) {
		/* WM_NAME is Latin-1 */
		for (p = (unsigned char *)latin; *p != 0 && n < maxCount - 1; p++)
			text[n++] = *p;
		XFree(latin);
	}
	text[n] = 0;
	closeDisplay(display, previous);
	return n;
}

int BringWindowToTop(HWND hwnd)
{
	XErrorHandler previous;
	Display *display = openDisplay(&previous);

	if (display == NULL)
		return 0;
	XRaiseWindow(display, (Window)hwnd);
	return closeDisplay(display, previous);
}

/* SW_HIDE (0) unmaps the window, every other command maps it; returns whether it was visible. */
int ShowWindow(HWND hwnd, int nCmdShow)
{
	XErrorHandler previous;
	XWindowAttributes attributes;
	int wasVisible = 0;
	Display *display = openDisplay(&previous);

	if (display == NULL)
		return 0;
	if (XGetWindowAttributes(display, (Window)hwnd, &attributes))
		wasVisible = attributes.map_state == IsViewable;
	if (nCmdShow == 0)
		XUnmapWindow(display, (Window)hwnd);
	else
		XMapWindow(display, (Window)hwnd);
	closeDisplay(display, previous);
	return wasVisible;
}

/* Raises the window and gives it the input focus. */
int SetForegroundWindow(HWND hwnd)
{
	XErrorHandler previous;
	XWindowAttributes attributes;
	Display *display = openDisplay(&previous);

	if (display == NULL)
		return 0;
	XRaiseWindow(display, (Window)hwnd);
	if (XGetWindowAttributes(display, (Window)hwnd, &attributes) && attributes.map_state == IsViewable)
		XSetInputFocus(display, (Window)hwnd, RevertToPointerRoot, CurrentTime);
	return closeDisplay(display, previous);
}
