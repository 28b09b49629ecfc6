/* Stand-in for wininet.dll and user32.dll, built into libwininet.so and libuser32.so.
   InternetGetCookie reads the browser's cookie store from the text file named by WININET_COOKIES:
   one cookie a line, the URL, a tab, then the cookie text. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int InternetGetCookie(const char *url, const char *name, char *data, unsigned int *size)
{
    const char *path = getenv("WININET_COOKIES");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[4096];
    int found = 0;
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        if (!tab)
            continue;
        *tab++ = '\0';
        tab[strcspn(tab, "\r\n")] = '\0';
        if (strcmp(line, url) == 0 && strlen(tab) < *size) {
            strcpy(data, tab);
            *size = strlen(tab) + 1;
            found = 1;
        }
    }
    fclose(f);
    return found;
}

/* The host lets Mono dispatch the key itself. */
int TranslateMessage(void *msg) { return 0; }
int DispatchMessage(void *msg) { return 0; }
