/* Stand-in for QSApi.dll and the card reader behind it, whose cards are the key=value lines of the
   file that QSAPI_READER names (default reader.txt). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char u8;
static char file[4096], err[99], dev;
static size_t len;
static int opened, selected, authed = -1, magOn, qrOn, p3On;
static u8 card[64][16];

#define DEV(h) if ((h) != &dev || !opened) return fail("device not open")
#define INFO(name, key) short name(void *h, u8 *s) { DEV(h); return copy(key, s); }
#define FLAG(name, flag, on) short name(void *h) { DEV(h); flag = on; return 0; }

static short fail(const char *text) { strcpy(err, text); return 1; }

__attribute__((constructor)) static void blank(void) {
    for (int b = 3; b < 64; b += 4) memcpy(card[b], "\xFF\xFF\xFF\xFF\xFF\xFF\xFF\x07\x80\x69\xFF\xFF\xFF\xFF\xFF\xFF", 16);
}

static short load(void) {
    FILE *f = fopen(getenv("QSAPI_READER") ? getenv("QSAPI_READER") : "reader.txt", "r");
    if (!f) return fail("no reader file");
    len = fread(file, 1, sizeof file - 1, f);
    fclose(f);
    for (size_t i = 0; i < len; i++) if (file[i] == '\n') file[i] = 0;
    return 0;
}

static const char *get(const char *key) {
    size_t k = strlen(key);
    for (char *p = file; p < file + len; p += strlen(p) + 1)
        if (!strncmp(p, key, k) && p[k] == '=') return p + k + 1;
    return NULL;
}

static short copy(const char *key, u8 *out) {
    if (!get(key)) return fail("not on the reader");
    strcpy((char *)out, get(key));
    return 0;
}

static short unhex(const char *s, u8 *b, size_t n) {
    if (!s || strlen(s) != 2 * n) return fail("bad hex");
    for (; n--; s += 2) if (sscanf(s, "%2hhx", b++) != 1) return fail("bad hex");
    return 0;
}

static void track(const char *key, short *n, u8 *out) {
    const char *v = get(key) ? get(key) : "";
    strncpy((char *)out, v, *n);
    if ((short)strlen(v) < *n) *n = strlen(v);
}

static short scan(void *h, int armed, short *n, u8 *out) {
    DEV(h);
    if (!armed || !get("qr")) return fail("no QR code read");
    track("qr", n, out);
    return 0;
}

static short block(void *h, u8 b) {
    DEV(h);
    return selected && authed == b / 4 ? 0 : fail("not authenticated");
}

short QS_Assist_GetMyErrorInfo(u8 *s) { strcpy((char *)s, err); return 0; }

void *QS_Device_Open(short port, int baud) {
    if (load() || !get("port") || atoi(get("port")) != port) return fail("no reader on that port"), NULL;
    opened = 1;
    return &dev;
}

short QS_Device_Close(void *h) { DEV(h); opened = 0; return 0; }

short QS_Device_Beep(void *h, unsigned short ms) { DEV(h); fprintf(stderr, "beep %u ms\n", ms); return 0; }

INFO(QS_Device_ReadDeviceUid, "uid")
INFO(QS_Device_GetVer, "ver")
INFO(QS_Package_ReadSBCardInfo, "sb")
INFO(QS_Package_ReadSBCardHolderInfo, "sbholder")
INFO(QS_IDCard_ReadSNR, "idsnr")

short QS_Device_RFReset(void *h, short ms) { DEV(h); fprintf(stderr, "antenna reset %d ms\n", ms); selected = 0; return 0; }

short QS_Package_ReadIDCard(void *h, u8 *s, const char *bmp) {
    const char *hex = get("photo");
    FILE *f;
    u8 x;
    DEV(h);
    if (copy("id", s)) return 1;
    if (!bmp || !*bmp) return 0;
    if (!hex || !(f = fopen(bmp, "wb"))) return fail("no photo written");
    for (; sscanf(hex, "%2hhx", &x) == 1; hex += 2) fputc(x, f);
    fclose(f);
    return 0;
}

short QS_MF_Request(void *h, u8 mode, unsigned short *tag) {
    DEV(h);
    if (!get("m1")) return fail("no m1 card");
    *tag = 4;
    return 0;
}

short QS_MF_Anticoll(void *h, u8 mode, unsigned *snr) {
    if (QS_MF_Request(h, mode, &(unsigned short){0})) return 1;
    *snr = strtoul(get("m1"), NULL, 16);
    return 0;
}

short QS_MF_Select(void *h, unsigned snr, u8 *size) {
    unsigned found;
    if (QS_MF_Anticoll(h, 0, &found) || found != snr) return fail("no such card");
    *size = 8;
    selected = 1, authed = -1;
    return 0;
}

short QS_MF_Card(void *h, u8 mode, unsigned *snr) { return QS_MF_Anticoll(h, mode, snr) || QS_MF_Select(h, *snr, &(u8){0}); }

short QS_MF_Authentication_Pass(void *h, u8 mode, u8 sector, const u8 *key) {
    DEV(h);
    authed = -1;
    if (!selected || sector > 15 || memcmp(card[4 * sector + 3] + (mode ? 10 : 0), key, 6)) return fail("wrong key");
    authed = sector;
    return 0;
}

short QS_MF_Authentication_Pass_Hex(void *h, u8 mode, u8 sector, const char *key) {
    u8 k[6];
    return unhex(key, k, 6) || QS_MF_Authentication_Pass(h, mode, sector, k);
}

short QS_MF_Read(void *h, u8 b, u8 *data) {
    if (block(h, b)) return 1;
    memcpy(data, card[b], 16);
    return 0;
}

short QS_MF_Read_Hex(void *h, u8 b, u8 *data) {
    if (block(h, b)) return 1;
    for (int i = 0; i < 16; i++) sprintf((char *)data + 2 * i, "%02X", card[b][i]);
    return 0;
}

short QS_MF_Write(void *h, u8 b, const u8 *data) {
    if (block(h, b)) return 1;
    memcpy(card[b], data, 16);
    return 0;
}

short QS_MF_Write_Hex(void *h, u8 b, const char *s) {
    u8 data[16];
    return unhex(s, data, 16) || QS_MF_Write(h, b, data);
}

static short authenticate(void *h, u8 sector, const char *key) {
    unsigned snr;
    return QS_MF_Card(h, 0, &snr) || QS_MF_Authentication_Pass_Hex(h, 0, sector, key);
}

short QS_Package_ReadM1CardA(void *h, u8 sector, const char *key, u8 *out) {
    if (authenticate(h, sector, key)) return 1;
    for (int i = 0; i < 3; i++) QS_MF_Read_Hex(h, 4 * sector + i, out + 32 * i);
    return 0;
}

short QS_Package_WriteM1CardA(void *h, u8 sector, const char *key, const char *s) {
    u8 data[48];
    if (unhex(s, data, 48) || authenticate(h, sector, key)) return 1;
    for (int i = 0; i < 3; i++) QS_MF_Write(h, 4 * sector + i, data + 16 * i);
    return 0;
}

short QS_Package_No(void *h, short type, short in1, const u8 *in2, u8 *out) {
    switch (type) {
    case 2: return QS_Package_ReadSBCardHolderInfo(h, out);
    case 4: return QS_Package_ReadM1CardA(h, in1, (const char *)in2, out);
    }
    return fail("no such package");
}

short QS_P3_PlayVoice(void *h, u8 voice) { DEV(h); fprintf(stderr, "voice %u\n", voice); return 0; }

short QS_MagCard_GetData(void *h, short *n1, u8 *t1, short *n2, u8 *t2, short *n3, u8 *t3) {
    DEV(h);
    if (!magOn || !(get("track1") || get("track2") || get("track3"))) return fail("no stripe read");
    track("track1", n1, t1), track("track2", n2, t2), track("track3", n3, t3);
    return 0;
}

FLAG(QS_MagCard_Start, magOn, 1)
FLAG(QS_MagCard_Stop, magOn, 0)
FLAG(QS_P3_QRCode_Start, p3On, 1)
FLAG(QS_P3_QRCode_Stop, p3On, 0)
FLAG(QS_QRCode_Start, qrOn, 1)
FLAG(QS_QRCode_Stop, qrOn, 0)

short QS_P3_QRCode_GetData(void *h, short *n, u8 *out) { return scan(h, p3On, n, out); }

short QS_QRCode_GetData(void *h, short *n, u8 *out) { return scan(h, qrOn, n, out); }

short QS_ReadQRCode(void *h, u8 *out, u8 timeout) {
    DEV(h);
    if (!get("qr")) return sprintf(err, "no QR code in %d s", timeout), 1;
    return copy("qr", out);
}

short iReadCardBas(short type, u8 *out) { return type < 1 || type > 3 ? fail("no such card type") : load() || copy("sb", out); }

short iReadSFZ(u8 *out) { return load() || copy("id", out); }
