/* Stand-in for the game's native passenger-view plug-in, which opens a child window and draws a
   render texture into it. There is no window or renderer here: each call reports on standard
   output what it would do. Built into the library that RenderTarget.cs's DllImport names. */
#include <stdio.h>

static int window_open;

int CreateChildWindow(int width, int height)
{
    if (width <= 0 || height <= 0)
        return 0;

    window_open = 1;
    printf("[plug-in] child window opened, %dx%d\n", width, height);
    fflush(stdout);
    return 1;
}

int DestroyChildWindow(void)
{
    if (!window_open)
        return 0;

    window_open = 0;
    printf("[plug-in] child window closed\n");
    fflush(stdout);
    return 1;
}

void SetNativeTexture(void *texture)
{
    printf("[plug-in] texture %p handed to the child window\n", texture);
    fflush(stdout);
}
