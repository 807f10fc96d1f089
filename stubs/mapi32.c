/*
 * Stand-in for a mail client's MAPI32.DLL, which Linux lacks. It is not a mail client and sends
 * nothing: its MAPISendMail takes the Simple MAPI message as SyveNor's MAPI class marshals it
 * (32-bit ULONGs) and, in place of the client's compose dialog, writes the recipients, subject
 * and body into a new file mail-XXXXXX.eml in the outbox folder that the environment variable
 * SYVENOR_MAPI_OUTBOX names. With that variable unset it fails with MAPI_E_FAILURE.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2

typedef struct {
    uint32_t ulReserved;
    uint32_t ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    uint32_t ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    uint32_t ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    void *lpFiles;
} MapiMessage;

static const char *text(const char *s)
{
    return s ? s : "";
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, const MapiMessage *message,
                      uint32_t flags, uint32_t reserved)
{
    static const char *classes[] = { "From", "To", "Cc", "Bcc" };
    const char *outbox = getenv("SYVENOR_MAPI_OUTBOX");
    (void)session; (void)uiParam; (void)flags; (void)reserved;

    if (!outbox || !*outbox || !message)
        return MAPI_E_FAILURE;
    size_t length = strlen(outbox) + sizeof "/mail-XXXXXX.eml";
    char *path = malloc(length);
    if (!path)
        return MAPI_E_FAILURE;
    snprintf(path, length, "%s/mail-XXXXXX.eml", outbox);
    int fd = mkstemps(path, 4);
    free(path);
    FILE *mail = fd < 0 ? NULL : fdopen(fd, "w");
    if (!mail) {
        if (fd >= 0)
            close(fd);
        return MAPI_E_FAILURE;
    }
    for (uint32_t i = 0; i < message->nRecipCount; i++) {
        const MapiRecipDesc *r = &message->lpRecips[i];
        fprintf(mail, "%s: %s <%s>\n", classes[r->ulRecipClass & 3], text(r->lpszName),
                text(r->lpszAddress));
    }
    fprintf(mail, "Subject: %s\n\n%s", text(message->lpszSubject), text(message->lpszNoteText));
    return fclose(mail) == 0 ? SUCCESS_SUCCESS : MAPI_E_FAILURE;
}
