/* Stand-in for sp40lib.dll, the TVS passbook printer's library (loaded by Mono as libsp40lib.so):
   no printer is here. It answers from the PINPAD_SIM file: printer.status (the status it reports,
   0 when ready, 32 cover open), printer.paper (lines a loaded page takes; 0 means no paper),
   printer.barcode, printer.id, printer.firmware; and PrtWrite appends what is printed to the file
   named by printer.out. */
#include "sim.h"

#define PRT_SUCCESS 0
#define PRT_ERR_NOTOPEN 10
#define PRT_ERR_ALREADYOPEN 11
#define PRT_ERR_NOTCONNECTED 12
#define PRT_ERR_NOBARDATA 52
#define PRT_PAPER_OUT 35

typedef struct {
    unsigned int dwType, dwFont, dwCPI, dwLPI, dwTOF, dwLM, dwLines;
} PRTFORM;

static int is_open;
static long lines_on_page;

/* The printer's own status: not open, the status it reports, or out of paper on this page. */
static unsigned int status(void)
{
    long paper = sim_number("printer.paper", -1);
    if (!is_open)
        return PRT_ERR_NOTOPEN;
    if (sim_number("printer.status", 0) != 0)
        return (unsigned int)sim_number("printer.status", 0);
    return paper >= 0 && lines_on_page >= paper ? PRT_PAPER_OUT : PRT_SUCCESS;
}

static unsigned int copy_value(const char *key, unsigned char *out, unsigned long max)
{
    char value[256];
    if (!sim_get(key, value, sizeof value))
        return PRT_ERR_NOTCONNECTED;
    strncpy((char *)out, value, max);
    return PRT_SUCCESS;
}

unsigned int PrtOpen(const char *port)
{
    if (sim_number("printer.status", 0) == PRT_ERR_NOTCONNECTED)
        return PRT_ERR_NOTCONNECTED;
    if (is_open)
        return PRT_ERR_ALREADYOPEN;
    is_open = 1;
    return PRT_SUCCESS;
}

unsigned int PrtClose(void)
{
    is_open = 0;
    return PRT_SUCCESS;
}

unsigned int PrtReset(void)
{
    return is_open ? PRT_SUCCESS : PRT_ERR_NOTOPEN;
}

unsigned int PrtStatus(void)
{
    return status();
}

unsigned int PrtLoad(void)
{
    lines_on_page = 0;
    return status();
}

unsigned int PrtEject(void)
{
    unsigned int ret = is_open ? (unsigned int)sim_number("printer.status", 0) : PRT_ERR_NOTOPEN;
    lines_on_page = 0;
    return ret;
}

unsigned int PrtSetForm(PRTFORM *form)
{
    return is_open ? PRT_SUCCESS : PRT_ERR_NOTOPEN;
}

unsigned int PrtWrite(const unsigned char *data, unsigned int len)
{
    char path[1024];
    FILE *out;
    unsigned int ret = status();
    if (ret != PRT_SUCCESS)
        return ret;
    if (!sim_get("printer.out", path, sizeof path) || (out = fopen(path, "ab")) == NULL)
        return PRT_ERR_NOTCONNECTED;
    fwrite(data, 1, len, out);
    fclose(out);
    lines_on_page++;
    return PRT_SUCCESS;
}

unsigned int PrtBarRead(unsigned char *data, unsigned int *len, unsigned int *direction)
{
    char barcode[512];
    if (!is_open)
        return PRT_ERR_NOTOPEN;
    if (!sim_get("printer.barcode", barcode, sizeof barcode) || barcode[0] == '\0')
        return PRT_ERR_NOBARDATA;
    strncpy((char *)data, barcode, *len);
    *len = (unsigned int)strlen(barcode);
    return PRT_SUCCESS;
}

unsigned int PrtGetId(unsigned char *data, unsigned int *max)
{
    return copy_value("printer.id", data, *max);
}

unsigned int PrtGetFwVersion(unsigned char *version, int *max)
{
    return copy_value("printer.firmware", version, (unsigned long)*max);
}
