/*
 * Stand-in for the signature pad vendor's native SDK, PPSignToolSDK.dll, and for the pad behind it.
 * It is not the vendor's SDK: it lets MireLio's drivers run where there is no pad, for the tests.
 *   PPSIGN_STUB_INK          a text file read at InitialDevice, one pen point a line "x,y,pressure,time";
 *                            an empty line, or the end of the file, ends a stroke.
 *   PPSIGN_STUB_FINGERPRINT  a binary PGM (P5, 8-bit): the finger on the reader, read at each call.
 *   PPSIGN_STUB_SCREEN       a file that what the pad would show on its screen is appended to (else stderr).
 * The test project builds it: gcc -shared -fPIC -o PPSignToolSDK.dll PPSignToolSDK.c -lpng
 */
#include <png.h>
#include <ctype.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int x, y, press, end; char *time; } point;
typedef struct { int btn, X, Y, Press, bStrokeEnd; } packets;                     /* tagPACKETS in SignData.cs */
typedef struct { uint16_t Str[64]; int Align; int DisplayWidth; } display_string;  /* DisplayString in SignObjInterface.cs */
typedef struct { int ActualLength; display_string Items[50]; } display_string_list;
typedef struct { unsigned char *data; size_t len, cap; } buffer;
typedef struct { int w, h; unsigned char *rgb; } image;

typedef struct {
    int init, w, h;
    point *pts;
    int npts;
    int *dec, ndec;                 /* decoded points: x, y, stroke end */
    int r, g, b, pen_width, pen_style;
    int clip, hm, vm;
    int fp_cw, fp_ch, fp_l, fp_t, fp_w, fp_h;
    void (*callback)(int);
} device;

static device devices[8];
static const char abc[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static device *get(int id) { return id >= 2 && id <= 7 && devices[id].init ? &devices[id] : NULL; }

static void put(buffer *b, const void *p, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->data = realloc(b->data, b->cap);
    }
    memcpy(b->data + b->len, p, n);
    b->len += n;
}

static char *utf8(const uint16_t *s, int max)
{
    buffer b = {0};
    for (int i = 0; (max < 0 || i < max) && s[i]; i++) {
        uint32_t c = s[i];
        unsigned char u[4];
        int k;
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) { u[0] = c; k = 1; }
        else if (c < 0x800) { u[0] = 0xC0 | c >> 6; u[1] = 0x80 | (c & 63); k = 2; }
        else if (c < 0x10000) { u[0] = 0xE0 | c >> 12; u[1] = 0x80 | (c >> 6 & 63); u[2] = 0x80 | (c & 63); k = 3; }
        else { u[0] = 0xF0 | c >> 18; u[1] = 0x80 | (c >> 12 & 63); u[2] = 0x80 | (c >> 6 & 63); u[3] = 0x80 | (c & 63); k = 4; }
        put(&b, u, k);
    }
    put(&b, "", 1);
    return (char *)b.data;
}

static int write_file(const uint16_t *wpath, const buffer *b)
{
    char *path = utf8(wpath, -1);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *f = fopen(path, "wb");
    free(path);
    if (!f)
        return -3;
    fwrite(b->data, 1, b->len, f);
    fclose(f);
    return 0;
}

static void screen(const char *fmt, ...)
{
    const char *name = getenv("PPSIGN_STUB_SCREEN");
    FILE *f = name ? fopen(name, "a") : NULL;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f ? f : stderr, fmt, ap);
    va_end(ap);
    fputc('\n', f ? f : stderr);
    if (f)
        fclose(f);
}

static char *base64(const unsigned char *p, size_t n)
{
    char *s = malloc(4 * ((n + 2) / 3) + 1), *o = s;
    for (size_t i = 0; i < n; i += 3) {
        uint32_t v = p[i] << 16 | (i + 1 < n ? p[i + 1] << 8 : 0) | (i + 2 < n ? p[i + 2] : 0);
        *o++ = abc[v >> 18];
        *o++ = abc[v >> 12 & 63];
        *o++ = i + 1 < n ? abc[v >> 6 & 63] : '=';
        *o++ = i + 2 < n ? abc[v & 63] : '=';
    }
    *o = 0;
    return s;
}

static int unbase64(const char *s, buffer *out)
{
    uint32_t v = 0;
    int bits = 0;
    for (; *s && *s != '='; s++) {
        const char *c = strchr(abc, *s);
        if (isspace((unsigned char)*s))
            continue;
        if (!c)
            return -1;
        v = (v << 6 | (uint32_t)(c - abc)) & 0xFFFFFF;
        bits += 6;
        if (bits >= 8) {
            unsigned char byte = v >> (bits -= 8);
            put(out, &byte, 1);
        }
    }
    return 0;
}

static void forget_ink(device *d)
{
    for (int i = 0; i < d->npts; i++)
        free(d->pts[i].time);
    free(d->pts);
    d->pts = NULL;
    d->npts = 0;
}

static void read_ink(device *d)
{
    const char *name = getenv("PPSIGN_STUB_INK");
    FILE *f = name ? fopen(name, "r") : NULL;
    char line[512];
    if (!f)
        return;
    while (fgets(line, sizeof line, f)) {
        int x, y, press, n = 0;
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%d,%d,%d,%n", &x, &y, &press, &n) == 3 && n > 0) {
            d->pts = realloc(d->pts, (d->npts + 1) * sizeof(point));
            d->pts[d->npts++] = (point){x, y, press, 0, strdup(line + n)};
        } else if (!line[0] && d->npts) {
            d->pts[d->npts - 1].end = 1;
        }
    }
    if (d->npts)
        d->pts[d->npts - 1].end = 1;
    fclose(f);
}

static image read_fingerprint(void)
{
    image im = {0};
    const char *name = getenv("PPSIGN_STUB_FINGERPRINT");
    FILE *f = name ? fopen(name, "rb") : NULL;
    int w, h, max;
    if (f && fscanf(f, "P5 %d %d %d", &w, &h, &max) == 3 && max < 256 && w > 0 && h > 0 && fgetc(f) != EOF) {
        unsigned char *grey = malloc((size_t)w * h);
        if (fread(grey, 1, (size_t)w * h, f) == (size_t)w * h) {
            im = (image){w, h, malloc((size_t)3 * w * h)};
            for (int i = 0; i < w * h; i++)
                memset(im.rgb + 3 * i, grey[i], 3);
        }
        free(grey);
    }
    if (f)
        fclose(f);
    return im;
}

static void stamp(image *im, int cx, int cy, int radius, const device *d)
{
    for (int y = cy - radius; y <= cy + radius; y++)
        for (int x = cx - radius; x <= cx + radius; x++)
            if (x >= 0 && y >= 0 && x < im->w && y < im->h && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius) {
                unsigned char *px = im->rgb + 3 * (y * im->w + x);
                px[0] = d->r;
                px[1] = d->g;
                px[2] = d->b;
            }
}

/* the canvas with the ink drawn on it; with clip, cropped to the ink plus the margins */
static image render(const device *d, int clip)
{
    image im = {d->w, d->h, malloc((size_t)3 * d->w * d->h)};
    memset(im.rgb, 255, (size_t)3 * d->w * d->h);
    for (int i = 0; i < d->npts; i++) {
        const point *a = &d->pts[i], *b = i > 0 && !d->pts[i - 1].end ? &d->pts[i - 1] : a;
        int steps = abs(a->x - b->x) > abs(a->y - b->y) ? abs(a->x - b->x) : abs(a->y - b->y);
        int width = d->pen_style ? d->pen_width * a->press / 1023 : d->pen_width;
        for (int s = 0; s <= steps; s++)
            stamp(&im, b->x + (a->x - b->x) * s / (steps ? steps : 1), b->y + (a->y - b->y) * s / (steps ? steps : 1), width / 2, d);
    }
    if (clip && d->npts) {
        int x0 = d->w, y0 = d->h, x1 = -1, y1 = -1;
        for (int i = 0; i < d->npts; i++) {
            x0 = d->pts[i].x < x0 ? d->pts[i].x : x0;
            y0 = d->pts[i].y < y0 ? d->pts[i].y : y0;
            x1 = d->pts[i].x > x1 ? d->pts[i].x : x1;
            y1 = d->pts[i].y > y1 ? d->pts[i].y : y1;
        }
        x0 = x0 - d->hm > 0 ? x0 - d->hm : 0;
        y0 = y0 - d->vm > 0 ? y0 - d->vm : 0;
        x1 = x1 + d->hm < d->w ? x1 + d->hm : d->w - 1;
        y1 = y1 + d->vm < d->h ? y1 + d->vm : d->h - 1;
        if (x0 <= x1 && y0 <= y1) {
            image c = {x1 - x0 + 1, y1 - y0 + 1, malloc((size_t)3 * (x1 - x0 + 1) * (y1 - y0 + 1))};
            for (int y = 0; y < c.h; y++)
                memcpy(c.rgb + 3 * y * c.w, im.rgb + 3 * ((y0 + y) * im.w + x0), 3 * c.w);
            free(im.rgb);
            im = c;
        }
    }
    return im;
}

static void le(buffer *b, uint32_t v, int n)
{
    unsigned char c[4] = {v, v >> 8, v >> 16, v >> 24};
    put(b, c, n);
}

static void png_put(png_structp png, png_bytep data, png_size_t n) { put(png_get_io_ptr(png), data, n); }

static int encode_image(const image *im, int format, int dpi, buffer *out)
{
    int ppm = (int)(dpi / 0.0254 + 0.5), row = (3 * im->w + 3) & ~3;
    if (format == 1) {
        unsigned char pad[3] = {0};
        put(out, "BM", 2);
        le(out, 54 + row * im->h, 4); le(out, 0, 4); le(out, 54, 4);
        le(out, 40, 4); le(out, im->w, 4); le(out, im->h, 4); le(out, 1, 2); le(out, 24, 2);
        le(out, 0, 4); le(out, row * im->h, 4); le(out, ppm, 4); le(out, ppm, 4); le(out, 0, 4); le(out, 0, 4);
        for (int y = im->h - 1; y >= 0; y--) {
            for (int x = 0; x < im->w; x++) {
                const unsigned char *p = im->rgb + 3 * (y * im->w + x);
                unsigned char bgr[3] = {p[2], p[1], p[0]};
                put(out, bgr, 3);
            }
            put(out, pad, row - 3 * im->w);
        }
        return 0;
    }
    if (format == 3) {
        png_structp png = png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL);
        png_infop info = png_create_info_struct(png);
        if (setjmp(png_jmpbuf(png))) {
            png_destroy_write_struct(&png, &info);
            return -4;
        }
        png_set_write_fn(png, out, png_put, NULL);
        png_set_IHDR(png, info, im->w, im->h, 8, PNG_COLOR_TYPE_RGB, PNG_INTERLACE_NONE,
                     PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
        png_set_pHYs(png, info, ppm, ppm, PNG_RESOLUTION_METER);
        png_write_info(png, info);
        for (int y = 0; y < im->h; y++)
            png_write_row(png, im->rgb + 3 * y * im->w);
        png_write_end(png, NULL);
        png_destroy_write_struct(&png, &info);
        return 0;
    }
    return -2; /* JPG, GIF and TIFF are beyond this stand-in */
}

static int encode(const device *d, int format, int dpi, buffer *out)
{
    if (format == 6) {
        for (int i = 0; i < d->npts; i++) {
            char line[48];
            put(out, line, snprintf(line, sizeof line, "%d,%d,%d\n", d->pts[i].x, d->pts[i].y, d->pts[i].end));
        }
        return 0;
    }
    image im = render(d, d->clip);
    int rc = encode_image(&im, format, dpi, out);
    free(im.rgb);
    return rc;
}

static void *uninitial_device(int id)
{
    device *d = get(id);
    if (!d)
        return (void *)1;
    forget_ink(d);
    free(d->dec);
    memset(d, 0, sizeof *d);
    return NULL;
}

static int initial_device(int id, int w, int h)
{
    if (id < 2 || id > 7)
        return 0;
    uninitial_device(id);
    devices[id] = (device){.init = 1, .w = w, .h = h, .pen_width = 3};
    read_ink(&devices[id]);
    return 1;
}

static int device_info(const char *name, int id, int index, void *out)
{
    device *d = get(id);
    switch (index) {
    case 1: *(intptr_t *)out = d ? 0 : 1; return 0;
    case 2:
    case 3: ((int *)out)[0] = 0; ((int *)out)[1] = d ? (index == 2 ? d->w : d->h) - 1 : 0; return 0;
    case 4: *(intptr_t *)out = 1023; return 0;
    case 5: strcpy(out, name); return 0;
    case 6: strcpy(out, "1.0 (stand-in)"); return 0;
    case 7: *(intptr_t *)out = 1 << 16 | id; return 0;
    case -1: *(intptr_t *)out = d ? d->npts : 0; return 0;
    }
    return -1;
}

static int get_packets(int id, packets *p)
{
    device *d = get(id);
    if (!d || p->btn < 0 || p->btn >= d->npts)
        return -1;
    p->X = d->pts[p->btn].x;
    p->Y = d->pts[p->btn].y;
    p->Press = d->pts[p->btn].press;
    p->bStrokeEnd = d->pts[p->btn].end;
    return 0;
}

static char *ink_point_time(int id, int index)
{
    device *d = get(id);
    return d && index >= 0 && index < d->npts ? strdup(d->pts[index].time) : NULL;
}

static int save_drawing_image(int id, unsigned format, const uint16_t *path, int dpi)
{
    device *d = get(id);
    buffer b = {0};
    if (!d)
        return -1;
    int rc = encode(d, format, dpi, &b);
    if (!rc)
        rc = write_file(path, &b);
    free(b.data);
    return rc;
}

static char *packets_base64_encode(int id, int format)
{
    device *d = get(id);
    buffer b = {0};
    char *text = d && !encode(d, format, 96, &b) ? base64(b.data, b.len) : NULL;
    free(b.data);
    return text;
}

static int base64_decode(int id, unsigned format, const uint16_t *wtext, const uint16_t *path)
{
    device *d = get(id);
    buffer b = {0};
    if (!d)
        return -1;
    char *text = utf8(wtext, -1);
    int rc = unbase64(text, &b) ? -4 : write_file(path, &b);
    free(text);
    if (!rc && format == 6) {
        int x, y, end, n;
        free(d->dec);
        d->dec = NULL;
        d->ndec = 0;
        put(&b, "", 1);
        for (char *line = (char *)b.data; sscanf(line, "%d,%d,%d%n", &x, &y, &end, &n) == 3; line += n) {
            d->dec = realloc(d->dec, 3 * (d->ndec + 1) * sizeof(int));
            memcpy(d->dec + 3 * d->ndec++, (int[]){x, y, end}, 3 * sizeof(int));
        }
    }
    free(b.data);
    return rc;
}

static int decode_packets_number(int id) { device *d = get(id); return d ? d->ndec : 0; }

static int decode_packets_data(int id, int index, int type)
{
    device *d = get(id);
    return d && index >= 0 && index < d->ndec && type >= 1 && type <= 3 ? d->dec[3 * index + type - 1] : -1;
}

static int set_pen_color(int id, unsigned r, unsigned g, unsigned b)
{
    device *d = get(id);
    if (!d)
        return -1;
    d->r = r; d->g = g; d->b = b;
    return 0;
}

static int set_pen_width(int id, unsigned width) { device *d = get(id); if (!d) return -1; d->pen_width = width; return 0; }
static int set_pen_style(int id, unsigned style) { device *d = get(id); if (!d) return -1; d->pen_style = style; return 0; }

static int set_clip(int id, int clip, unsigned hm, unsigned vm)
{
    device *d = get(id);
    if (!d)
        return -1;
    d->clip = clip; d->hm = hm; d->vm = vm;
    return 0;
}

static int clear(int id) { device *d = get(id); if (!d) return -1; forget_ink(d); return 0; }

static int show(const char *name, int id, const char *what)
{
    if (!get(id))
        return -1;
    screen("%s: %s", name, what);
    return 0;
}

static int set_displayed_fp_image_at(int id, int cw, int ch, int l, int t, int w, int h)
{
    device *d = get(id);
    if (!d || l < 0 || t < 0 || w <= 0 || h <= 0 || l + w > cw || t + h > ch)
        return -1;
    d->fp_cw = cw; d->fp_ch = ch; d->fp_l = l; d->fp_t = t; d->fp_w = w; d->fp_h = h;
    return 0;
}

/* the fingerprint alone, or drawn, scaled to fit, into its rectangle on the canvas */
static char *fp_image_base64(int id, int format, int fp_only)
{
    device *d = get(id);
    image fp = read_fingerprint(), out = fp;
    buffer b = {0};
    char *text = NULL;
    if (!d || !fp.rgb) {
        free(fp.rgb);
        return NULL;
    }
    if (!fp_only) {
        out = render(d, 0);
        if (d->fp_w) {
            int l = d->fp_l * out.w / d->fp_cw, t = d->fp_t * out.h / d->fp_ch;
            int w = d->fp_w * out.w / d->fp_cw, h = d->fp_h * out.h / d->fp_ch;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    memcpy(out.rgb + 3 * ((t + y) * out.w + l + x), fp.rgb + 3 * (y * fp.h / h * fp.w + x * fp.w / w), 3);
        }
        free(fp.rgb);
    }
    if (!encode_image(&out, format, 96, &b))
        text = base64(b.data, b.len);
    free(out.rgb);
    free(b.data);
    return text;
}

/* the mean grey of each cell of an 8x8 grid over the fingerprint */
static char *fp_feature_base64(int id)
{
    image fp = read_fingerprint();
    unsigned char feature[64];
    if (!get(id) || !fp.rgb) {
        free(fp.rgb);
        return NULL;
    }
    for (int cell = 0; cell < 64; cell++) {
        int sum = 0, n = 0;
        for (int y = cell / 8 * fp.h / 8; y < (cell / 8 + 1) * fp.h / 8; y++)
            for (int x = cell % 8 * fp.w / 8; x < (cell % 8 + 1) * fp.w / 8; x++, n++)
                sum += fp.rgb[3 * (y * fp.w + x)];
        feature[cell] = n ? sum / n : 0;
    }
    free(fp.rgb);
    return base64(feature, sizeof feature);
}

#define COMMON(P)                                                                                                         \
    EXPORT int P##_InitialDevice(int id, void *hWnd, int x, int y, int w, int h) { return initial_device(id, w, h); }    \
    EXPORT void *P##_UnInitialDevice(int id) { return uninitial_device(id); }                                             \
    EXPORT int P##_getDeviceInfo(int id, int index, void *out) { return device_info(#P " stand-in", id, index, out); }   \
    EXPORT int P##_GetHWPadID(int id, char *padID) { if (!get(id)) return -1; snprintf(padID, 11, "PAD%07d", id); return 0; } \
    EXPORT int P##_GetTotalPacketsNumber(int id) { device *d = get(id); return d ? d->npts : 0; }                         \
    EXPORT int P##_getPackets(int id, packets *p) { return get_packets(id, p); }                                          \
    EXPORT char *P##_GetInkPointTime(int id, int index) { return ink_point_time(id, index); }                            \
    EXPORT void P##_FreeInkPointTime(int id, void *p) { free(p); }                                                        \
    EXPORT int P##_SaveDrawingImage(int id, unsigned format, const uint16_t *path, int dpi)                               \
    { return save_drawing_image(id, format, path, dpi); }                                                                 \
    EXPORT int P##_Clear(int id) { return clear(id); }                                                                    \
    EXPORT char *P##_PacketsBase64Encode(int id, int format) { return packets_base64_encode(id, format); }               \
    EXPORT void P##_PacketsBase64EncodeFree(int id, void *p) { free(p); }                                                 \
    EXPORT int P##_Base64Decode(int id, unsigned format, const uint16_t *text, const uint16_t *path)                     \
    { return base64_decode(id, format, text, path); }                                                                     \
    EXPORT int P##_GetTotalDecodePacketsNumber(int id) { return decode_packets_number(id); }                             \
    EXPORT int P##_GetDecodePacketsData(int id, int index, int type) { return decode_packets_data(id, index, type); }    \
    EXPORT int P##_SetPenColor(int id, unsigned r, unsigned g, unsigned b) { return set_pen_color(id, r, g, b); }        \
    EXPORT int P##_SetPenStyle(int id, unsigned style) { return set_pen_style(id, style); }                              \
    EXPORT int P##_SetPenWidth(int id, unsigned width) { return set_pen_width(id, width); }                              \
    EXPORT int P##_SetSaveCenterImageClip(int id, int clip, unsigned hm, unsigned vm) { return set_clip(id, clip, hm, vm); } \
    EXPORT void P##_AboutBox(void) { screen("%s: about", #P " stand-in"); }

#define IDS(P)                                                                                                            \
    EXPORT int P##_GetHWPenID(int id, char *buffer, unsigned len, unsigned *idLen)                                        \
    { snprintf(buffer, len, "PEN%06d", id); *idLen = strlen(buffer); return 0; }                                         \
    EXPORT int P##_GetHWVersionID(int id, char *version) { if (!get(id)) return -1; snprintf(version, 9, "VER%05d", id); return 0; }

#define STATUS_AND_LCD(P)                                                                                                 \
    EXPORT int P##_SignatureStatusCallback(int id, void (*fn)(int))                                                       \
    { device *d = get(id); if (!d) return -1; d->callback = fn; return 0; }                                               \
    EXPORT int P##_DisplayHWVersion(int id, int bVal) { return show(#P " stand-in", id, bVal ? "device info shown" : "device info hidden"); } \
    EXPORT int P##_OpenLed(int id) { return show(#P " stand-in", id, "LCD open"); }                                      \
    EXPORT int P##_CloseLed(int id) { return show(#P " stand-in", id, "LCD closed"); }

#define FINGERPRINT(P)                                                                                                    \
    EXPORT int P##_JS_SetDisplayedFPImageAt(int id, int cw, int ch, int l, int t, int w, int h)                          \
    { return set_displayed_fp_image_at(id, cw, ch, l, t, w, h); }                                                         \
    EXPORT char *P##_GetFPImageBase64Data(int id, int type, int fpOnly) { return fp_image_base64(id, type, fpOnly); }    \
    EXPORT void P##_FreeFPImageBase64Data(int id, void *p) { free(p); }

COMMON(PPL398) IDS(PPL398) STATUS_AND_LCD(PPL398)
COMMON(PPL500) IDS(PPL500) STATUS_AND_LCD(PPL500)
COMMON(PPLC700)
COMMON(PPE640)
COMMON(PPL401F) IDS(PPL401F) FINGERPRINT(PPL401F)
COMMON(PPL501F) IDS(PPL501F) FINGERPRINT(PPL501F)

EXPORT char *PPL401F_GetFPFeatureBase64Data(int id) { return fp_feature_base64(id); }
EXPORT void PPL401F_FreeFPFeatureBase64Data(int id, void *p) { free(p); }

EXPORT int PPL401F_SendTextToDevice(int id, const display_string_list *list, unsigned char r, unsigned char g, unsigned char b)
{
    if (!get(id) || list->ActualLength > 50)
        return -1;
    for (int i = 0; i < list->ActualLength; i++) {
        char *text = utf8(list->Items[i].Str, 64);
        screen("PPL401F stand-in: text %d \"%s\" align %d size %d color %d,%d,%d", i + 1, text,
               list->Items[i].Align, list->Items[i].DisplayWidth, r, g, b);
        free(text);
    }
    return 0;
}
