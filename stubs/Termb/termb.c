/*
 * Stand-in for the ID-card reader driver (termb.dll) that the vehicle invoice form
 * (JDCInvoiceForm_new) imports, written for this project: the six functions it calls.
 *
 * State: the text file named by TERMB_CARD_FILE, else termb_card.txt beside this library, read on
 * each call, one key=value a line: port (the port the reader is on), name and id (the ID card laid
 * on it, as bytes in the encoding the form reads, GBK; no name and id: no card).
 *
 * CVR_InitComm(port) opens the reader when it is on that port; CVR_Authenticate finds the card on
 * an open reader; CVR_Read_Content reads it; GetPeopleIDCode and GetPeopleName copy the read id and
 * name into the caller's buffer, whose capacity in bytes is *len (NUL-terminated when there is
 * room), and set *len to their length; CVR_CloseComm closes the reader. Each returns 1 on success
 * and 0 when the step cannot be done (no reader on the port, reader not open, no card, nothing
 * read, buffer too small).
 *
 * Build: gcc -shared -fPIC -O2 -o libtermb.so termb.c
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S 256

static int opened, authenticated, readed;
static char name[S], id[S];

/* Reads key from the state file into value; 0 when the file or the key is missing. */
static int state(const char *key, char *value)
{
    char path[4096], line[S];
    const char *file = getenv("TERMB_CARD_FILE");
    FILE *f;
    int found = 0;
    value[0] = 0;
    if (!file) {
        Dl_info info;
        char *slash;
        dladdr((void *)state, &info);
        snprintf(path, sizeof path, "%s", info.dli_fname);
        slash = strrchr(path, '/');
        snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "termb_card.txt");
        file = path;
    }
    f = fopen(file, "rb");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        size_t n = strlen(key);
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, key, n) == 0 && line[n] == '=') {
            snprintf(value, S, "%s", line + n + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

int CVR_InitComm(int port)
{
    char value[S];
    opened = state("port", value) && atoi(value) == port;
    authenticated = readed = 0;
    return opened;
}

int CVR_Authenticate(void)
{
    authenticated = opened && state("id", id) && id[0] && state("name", name);
    return authenticated;
}

int CVR_Read_Content(int active)
{
    readed = authenticated;
    return readed;
}

int CVR_CloseComm(void)
{
    int was = opened;
    opened = authenticated = readed = 0;
    return was;
}

static int copy(const char *text, unsigned char *out, int *len)
{
    int n = (int)strlen(text);
    if (!readed || n > *len)
        return 0;
    memcpy(out, text, n);
    if (n < *len)
        out[n] = 0;
    *len = n;
    return 1;
}

int GetPeopleIDCode(unsigned char *out, int *len)
{
    return copy(id, out, len);
}

int GetPeopleName(unsigned char *out, int *len)
{
    return copy(name, out, len);
}
