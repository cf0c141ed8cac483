/* Stand-in for Windows' winspool.drv, built as libwinspool.drv.so for Mono's
   DllImport("winspool.drv"). Only DeviceCapabilities, for the paper names, codes and
   sizes of a printer: it hands on to CUPS and reads the page sizes of the printer's PPD. */
#include <cups/cups.h>
#include <cups/ppd.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define DC_PAPERS 2
#define DC_PAPERSIZE 3
#define DC_PAPERNAMES 16
#define PAPER_NAME_SLOT 64
#define DMPAPER_USER 256

/* Windows paper codes (System.Drawing.Printing.PaperKind) of the standard PPD size names. */
static const struct { const char *name; short code; } paper_codes[] = {
    {"Letter", 1}, {"Tabloid", 3}, {"Ledger", 4}, {"Legal", 5}, {"Statement", 6},
    {"Executive", 7}, {"A3", 8}, {"A4", 9}, {"A5", 11}, {"B4", 12}, {"JISB4", 12},
    {"B5", 13}, {"JISB5", 13}, {"Folio", 14}, {"Quarto", 15}, {"10x14", 16},
    {"11x17", 17}, {"Env10", 20}, {"EnvDL", 27}, {"EnvC5", 28}, {"EnvMonarch", 37},
    {"A2", 66}, {"A6", 70},
};

static short paper_code(const char *name)
{
    size_t i;
    for (i = 0; i < sizeof paper_codes / sizeof paper_codes[0]; i++)
        if (strcasecmp(name, paper_codes[i].name) == 0)
            return paper_codes[i].code;
    return DMPAPER_USER;
}

/* Points to tenths of a millimetre. */
static int tenths_mm(float points)
{
    return (int)(points * 254 / 72 + 0.5f);
}

int DeviceCapabilities(const char *pDevice, const char *pPort, short fwCapabilities,
                       void *pOutput, void *pDevMode)
{
    const char *file = cupsGetPPD(pDevice);
    ppd_file_t *ppd;
    int i, count;

    if (file == NULL)
        return -1;
    ppd = ppdOpenFile(file);
    unlink(file);
    if (ppd == NULL)
        return -1;

    count = ppd->num_sizes;
    for (i = 0; pOutput != NULL && i < count; i++) {
        ppd_size_t *size = &ppd->sizes[i];
        switch (fwCapabilities) {
        case DC_PAPERNAMES:
            strncpy((char *)pOutput + PAPER_NAME_SLOT * i, size->name, PAPER_NAME_SLOT);
            break;
        case DC_PAPERS:
            ((short *)pOutput)[i] = paper_code(size->name);
            break;
        case DC_PAPERSIZE:
            ((int *)pOutput)[2 * i] = tenths_mm(size->width);
            ((int *)pOutput)[2 * i + 1] = tenths_mm(size->length);
            break;
        }
    }
    ppdClose(ppd);
    return count;
}
