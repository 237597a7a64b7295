/* Stand-in for the Sunyard pin pad library (Sunyard.dll, loaded by Mono as libSunyard.so): no
   Sunyard pad is here. The pad is connected when the PINPAD_SIM file says pinpad=SUNYARD; the
   card (card=swipe|chip), its tracks, its EMV tags (tlv.TAG=hex) and the PIN blocks entered
   (pin=...) come from the same file. */
#include <ctype.h>
#include "sim.h"

#pragma pack(push, 1)
typedef struct {
    short Tag;
    short Len;
    unsigned char Data[256];
} TLVTagInfo;

typedef struct {
    unsigned char IsTrackEncrypt, CardType, WaitCardTime, Amount[6], TransDate[3], TransTime[3];
    unsigned char TransType, PINKeyIndex, PINFormatType, TrackKeyIndex, ActualCardType, TransResult;
    TLVTagInfo TagInfoList[64];
    int TagInfoListCount;
    unsigned char ErrMsg[256];
} EMVTransInfo;
#pragma pack(pop)

static void add_tag(EMVTransInfo *info, int tag, const unsigned char *data, int len)
{
    TLVTagInfo *t = &info->TagInfoList[info->TagInfoListCount++];
    t->Tag = (short)tag;
    t->Len = (short)len;
    memcpy(t->Data, data, len);
}

static int hex_to_bytes(const char *hex, unsigned char *out, int max)
{
    int n = 0;
    while (n < max && isxdigit((unsigned char)hex[0]) && isxdigit((unsigned char)hex[1])) {
        sscanf(hex, "%2hhx", &out[n++]);
        hex += 2;
    }
    return n;
}

/* The first PIN block of the pin= list. */
static void first_pin(char *pin, size_t size)
{
    if (!sim_get("pin", pin, size))
        pin[0] = '\0';
    pin[strcspn(pin, ",")] = '\0';
}

int Sunyard_initialize(void)
{
    return 0;
}

/* Writes "firmware|serial" into the caller's 30-byte buffer; 1 when the pad answers. */
int Sunyard_getDetails(char *details)
{
    char firmware[32] = "", serial[32] = "";
    if (!sim_is("pinpad", "SUNYARD"))
        return 0;
    sim_get("firmware", firmware, sizeof firmware);
    sim_get("serial", serial, sizeof serial);
    snprintf(details, 30, "%s|%s", firmware, serial);
    return 1;
}

/* Swipe: 2, with "1|MSR|PAN|YYMM|track 2 hex|name|PIN block" in reply. Chip: 1, with track 2 in
   reply and the card's tags, the amount and date of the request and the PIN block (tag 99) in
   info. No card: -99; no pad: -123. */
int Sunyard_DoTrans(EMVTransInfo *info, int mode, char *reply)
{
    char line[4096], pin[64], track2[128] = "", track1[128] = "", hex[160] = "";
    const char *path = getenv("PINPAD_SIM");
    FILE *f;
    if (!sim_is("pinpad", "SUNYARD"))
        return -123;
    first_pin(pin, sizeof pin);
    if (sim_is("card", "swipe")) {
        char *name, *end;
        sim_get("track1", track1, sizeof track1);
        sim_get("track2", track2, sizeof track2);
        for (size_t i = 0; track2[i] && i < 70; i++)
            sprintf(hex + 2 * i, "%02X", (unsigned char)track2[i]);
        name = strchr(track1, '^');
        name = name ? name + 1 : track1;
        if ((end = strchr(name, '^')) != NULL)
            *end = '\0';
        end = strchr(track2, '=');
        if (end == NULL)
            return -99;
        *end = '\0';
        snprintf(reply, 200, "1|MSR|%s|%.4s|%s|%s|%s", track2, end + 1, hex, name, pin);
        return 2;
    }
    if (!sim_is("card", "chip") || path == NULL || (f = fopen(path, "r")) == NULL)
        return -99;
    info->TagInfoListCount = 0;
    while (fgets(line, sizeof line, f) && info->TagInfoListCount < 60) {
        unsigned char data[256];
        int tag;
        char *eq = strchr(line, '=');
        if (strncmp(line, "tlv.", 4) != 0 || eq == NULL)
            continue;
        tag = (int)strtol(line + 4, NULL, 16);
        add_tag(info, tag, data, hex_to_bytes(eq + 1, data, sizeof data));
    }
    fclose(f);
    add_tag(info, 0x9F02, info->Amount, 6);
    add_tag(info, 0x9A, info->TransDate, 3);
    {
        unsigned char block[32];
        add_tag(info, 0x99, block, hex_to_bytes(pin, block, sizeof block));
    }
    sim_get("track2", track2, sizeof track2);
    snprintf(reply, 200, "%s", track2);
    info->ActualCardType = 2;
    info->ErrMsg[0] = '\0';
    return 1;
}

/* Takes a 32-character hex key into slot keyType (0 to 3); 1 when taken. */
int Sunyard_loadKey(int keyType, const char *key)
{
    unsigned char bytes[16];
    if (!sim_is("pinpad", "SUNYARD") || keyType < 0 || keyType > 3 || strlen(key) != 32)
        return 0;
    return hex_to_bytes(key, bytes, sizeof bytes) == 16 ? 1 : 0;
}
