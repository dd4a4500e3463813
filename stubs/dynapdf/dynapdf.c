/*
 * Stand-in for the DynaPDF native library, which is not available here.
 * It keeps each instance's pages, imported file and settings, and writes a plain valid PDF
 * (one page per page appended or imported, with the texts written on it) when the output is
 * closed. Page contents (EMF, images, templates, imported page contents) are not rendered, and
 * passwords and encryption are not applied.
 * The licence key is always refused. Strings declared LPWStr arrive as UTF-16; the others as UTF-8.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* A page; an empty one is a slot left by a page move, filled by the next import. */
typedef struct { double width, height; char source[256]; char *content; size_t length; int empty; } page_t;
typedef struct { double box[4]; int rotate; } in_page_t;

typedef struct {
    page_t *pages; int count, capacity, current;
    char output[1024]; int in_memory, open;
    char import[1024]; int import_pages, import_version; in_page_t *import_boxes;
    int version, templates, fonts;
    char info[6][256];
    double page_width, page_height;
    char error[512];
    unsigned char *buffer; size_t buffer_size;
} pdf_t;

static void utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        uint16_t c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* Paths come with Windows separators. */
static void path_copy(char *dest, const char *src, size_t size)
{
    size_t i;
    snprintf(dest, size, "%s", src ? src : "");
    for (i = 0; dest[i]; i++) if (dest[i] == '\\') dest[i] = '/';
}

static int fail(pdf_t *pdf, const char *message, const char *detail)
{
    snprintf(pdf->error, sizeof pdf->error, "%s %s", message, detail ? detail : "");
    return 0;
}

static page_t *add_page(pdf_t *pdf, int position, const char *source)
{
    page_t *page;
    if (pdf->count == pdf->capacity) {
        pdf->capacity = pdf->capacity ? pdf->capacity * 2 : 8;
        pdf->pages = realloc(pdf->pages, pdf->capacity * sizeof(page_t));
    }
    if (position < 0 || position > pdf->count) position = pdf->count;
    memmove(pdf->pages + position + 1, pdf->pages + position, (pdf->count - position) * sizeof(page_t));
    page = pdf->pages + position;
    memset(page, 0, sizeof *page);
    page->width = pdf->page_width;
    page->height = pdf->page_height;
    snprintf(page->source, sizeof page->source, "%s", source);
    pdf->count++;
    pdf->current = position;
    return page;
}

static void append_content(page_t *page, const char *text)
{
    size_t n = strlen(text);
    page->content = realloc(page->content, page->length + n + 1);
    memcpy(page->content + page->length, text, n + 1);
    page->length += n;
}

/* Reads "key [a b c d]" or "key n" between start and end. */
static int read_numbers(const char *start, const char *end, const char *key, double *values, int count)
{
    const char *k = memmem(start, end - start, key, strlen(key));
    if (!k) return 0;
    return count == 4 ? sscanf(k + strlen(key), " [%lf %lf %lf %lf", values, values + 1, values + 2, values + 3) == 4
                      : sscanf(k + strlen(key), " %lf", values) == 1;
}

/* Pages of a PDF file: its page objects, counted as "/Type /Page" not followed by "s", each with
 * its media box (its own, else the first of the file, else A4) and rotation. */
static int count_pages(const char *file, int *version, in_page_t **boxes)
{
    FILE *f = fopen(file, "rb");
    char *data, *p;
    long size;
    int pages = 0;
    double inherited[4] = { 0, 0, 595.0, 842.0 }, rotate;
    if (!f) return -1;
    fseek(f, 0, SEEK_END); size = ftell(f); fseek(f, 0, SEEK_SET);
    data = calloc(size + 1, 1);
    if (fread(data, 1, size, f) != (size_t)size || size < 8 || memcmp(data, "%PDF-1.", 7) != 0) { fclose(f); free(data); return -1; }
    fclose(f);
    *version = data[7] - '0';
    read_numbers(data, data + size, "/MediaBox", inherited, 4);
    for (p = data; (p = memmem(p, data + size - p, "/Type", 5)) != NULL; p += 5) {
        char *q = p + 5, *start = p, *end;
        while (*q == ' ' || *q == '\r' || *q == '\n') q++;
        if (strncmp(q, "/Page", 5) != 0 || q[5] == 's') continue;
        while (start > data && memcmp(start, " obj", 4) != 0) start--;
        end = memmem(q, data + size - q, "endobj", 6);
        if (!end) end = data + size;
        *boxes = realloc(*boxes, (pages + 1) * sizeof(in_page_t));
        if (!read_numbers(start, end, "/MediaBox", (*boxes)[pages].box, 4)) memcpy((*boxes)[pages].box, inherited, sizeof inherited);
        (*boxes)[pages].rotate = read_numbers(start, end, "/Rotate", &rotate, 1) ? (int)rotate : 0;
        pages++;
    }
    free(data);
    return pages;
}

static void pdf_escape(const char *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 3 < size; in++) {
        if (*in == '(' || *in == ')' || *in == '\\') out[n++] = '\\';
        out[n++] = *in;
    }
    out[n] = 0;
}

/* Writes the document: catalog, page tree, a Helvetica font, the pages and their contents, the info dictionary. */
static int write_pdf(pdf_t *pdf)
{
    static const char *keys[6] = { "Author", "Producer", "Keywords", "Creator", "Subject", "Title" };
    char *out = NULL, text[600];
    size_t size = 0, *offsets;
    int objects = 4 + 2 * pdf->count, i;
    FILE *f = open_memstream(&out, &size);
    offsets = calloc(objects + 1, sizeof(size_t));
    fprintf(f, "%%PDF-1.%d\n", pdf->version ? pdf->version : 4);
    offsets[1] = ftell(f); fprintf(f, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    offsets[2] = ftell(f); fprintf(f, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", pdf->count);
    for (i = 0; i < pdf->count; i++) fprintf(f, " %d 0 R", 5 + 2 * i);
    fprintf(f, " ] >>\nendobj\n");
    offsets[3] = ftell(f); fprintf(f, "3 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>\nendobj\n");
    offsets[4] = ftell(f); fprintf(f, "4 0 obj\n<<%s", pdf->info[1][0] ? "" : " /Producer (dynapdf stand-in)");
    for (i = 0; i < 6; i++) if (pdf->info[i][0]) { pdf_escape(pdf->info[i], text, sizeof text); fprintf(f, " /%s (%s)", keys[i], text); }
    fprintf(f, " >>\nendobj\n");
    for (i = 0; i < pdf->count; i++) {
        page_t *page = pdf->pages + i;
        pdf_escape(page->empty ? "page vide" : page->source, text, sizeof text);
        offsets[5 + 2 * i] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %.2f %.2f] /Resources << /Font << /F1 3 0 R >> >> /Contents %d 0 R >>\nendobj\n",
                5 + 2 * i, page->width, page->height, 6 + 2 * i);
        offsets[6 + 2 * i] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Length %zu >>\nstream\n%% %s\n%s\nendstream\nendobj\n", 6 + 2 * i,
                strlen(text) + 3 + page->length, text, page->content ? page->content : "");
    }
    {
        long xref = ftell(f);
        fprintf(f, "xref\n0 %d\n0000000000 65535 f \n", objects + 1);
        for (i = 1; i <= objects; i++) fprintf(f, "%010zu 00000 n \n", offsets[i]);
        fprintf(f, "trailer\n<< /Size %d /Root 1 0 R /Info 4 0 R >>\nstartxref\n%ld\n%%%%EOF\n", objects + 1, xref);
    }
    fclose(f);
    free(offsets);
    free(pdf->buffer);
    pdf->buffer = (unsigned char *)out;
    pdf->buffer_size = size;
    if (!pdf->in_memory) {
        FILE *file = fopen(pdf->output, "wb");
        if (!file) return fail(pdf, "Impossible d'écrire le fichier", pdf->output);
        fwrite(out, 1, size, file);
        fclose(file);
    }
    pdf->open = 0;
    return 1;
}

void *pdfNewPDF(void) { pdf_t *pdf = calloc(1, sizeof(pdf_t)); pdf->page_width = 595.0; pdf->page_height = 842.0; pdf->current = -1; return pdf; }

/* Frees the document; the instance stays usable. */
int pdfFreePDF(pdf_t *pdf)
{
    int i;
    if (!pdf) return 0;
    for (i = 0; i < pdf->count; i++) free(pdf->pages[i].content);
    free(pdf->pages); free(pdf->buffer);
    pdf->pages = NULL; pdf->buffer = NULL; pdf->buffer_size = 0;
    pdf->count = pdf->capacity = 0; pdf->current = -1; pdf->open = 0;
    return 1;
}
int pdfDeletePDF(pdf_t *pdf) { if (!pdf) return 0; pdfFreePDF(pdf); free(pdf->import_boxes); free(pdf); return 1; }

int pdfSetLicenseKey(pdf_t *pdf, const char *key) { return fail(pdf, "Clé de licence refusée :", key); }

static int create(pdf_t *pdf, const char *path)
{
    int i;
    for (i = 0; i < pdf->count; i++) free(pdf->pages[i].content);
    pdf->count = 0; pdf->current = -1; pdf->open = 1;
    pdf->in_memory = !path || !*path;
    path_copy(pdf->output, path, sizeof pdf->output);
    return 1;
}
int pdfCreateNewPDFW(pdf_t *pdf, const uint16_t *path) { char p[1024]; utf16_to_utf8(path, p, sizeof p); return create(pdf, path ? p : NULL); }
int pdfOpenOutputFileW(pdf_t *pdf, const uint16_t *path)
{
    char p[1024];
    utf16_to_utf8(path, p, sizeof p);
    path_copy(pdf->output, p, sizeof pdf->output);
    pdf->in_memory = 0;
    return 1;
}
int pdfHaveOpenDoc(pdf_t *pdf) { return pdf->open; }

int pdfOpenImportFile(pdf_t *pdf, const char *file, int pwdType, const char *password)
{
    path_copy(pdf->import, file, sizeof pdf->import);
    pdf->import_pages = count_pages(pdf->import, &pdf->import_version, &pdf->import_boxes);
    if (pdf->import_pages < 0) { pdf->import[0] = 0; return -1 + fail(pdf, "Fichier PDF illisible :", file); }
    return 0;
}
int pdfOpenImportFileW(pdf_t *pdf, const uint16_t *file, int pwdType, const uint16_t *password)
{
    char path[1024];
    utf16_to_utf8(file, path, sizeof path);
    return pdfOpenImportFile(pdf, path, pwdType, NULL);
}
int pdfCloseImportFile(pdf_t *pdf) { pdf->import[0] = 0; pdf->import_pages = 0; free(pdf->import_boxes); pdf->import_boxes = NULL; return 1; }
int pdfGetInPageCount(pdf_t *pdf) { return pdf->import[0] ? pdf->import_pages : 0; }
int pdfGetInPDFVersion(pdf_t *pdf) { return pdf->import[0] ? pdf->import_version : -1; }
int pdfImportDocInfo(pdf_t *pdf) { return pdf->import[0] != 0; }
/* Page pageNum (1-based) of the import file, or NULL with the error set. */
static in_page_t *in_page(pdf_t *pdf, int pageNum)
{
    if (!pdf->import[0] || pageNum < 1 || pageNum > pdf->import_pages) { fail(pdf, "Page introuvable.", NULL); return NULL; }
    return pdf->import_boxes + pageNum - 1;
}
int pdfGetInBBox(pdf_t *pdf, int pageNum, int boundary, double *box)
{
    in_page_t *page = in_page(pdf, pageNum);
    if (page) memcpy(box, page->box, sizeof page->box);
    return page != NULL;
}
int pdfGetInOrientation(pdf_t *pdf, int pageNum) { in_page_t *page = in_page(pdf, pageNum); return page ? page->rotate : -1; }

/* Imports every page of the import file into the free slots from DestPage (1-based) on: the empty
 * pages left by page moves, then the end of the document; the pages in place are kept. Returns the
 * number of the last page imported. */
int pdfImportPDFFile(pdf_t *pdf, int destPage, double scaleX, double scaleY)
{
    int i, position = destPage < 1 ? 0 : destPage - 1;
    if (!pdf->import[0]) return -1 + fail(pdf, "Aucun fichier à importer.", NULL);
    for (i = 0; i < pdf->import_pages; i++, position++) {
        page_t *page;
        while (position < pdf->count && !pdf->pages[position].empty) position++;
        page = position < pdf->count ? pdf->pages + position : add_page(pdf, pdf->count, "");
        position = page - pdf->pages;
        page->empty = 0;
        page->width = pdf->import_boxes[i].box[2] - pdf->import_boxes[i].box[0];
        page->height = pdf->import_boxes[i].box[3] - pdf->import_boxes[i].box[1];
        snprintf(page->source, sizeof page->source, "%s page %d", pdf->import, i + 1);
    }
    return position;
}

/* Imports one page of the import file into the current page; 0 when done. */
int pdfImportPageEx(pdf_t *pdf, int pageNum, double scaleX, double scaleY)
{
    char source[300];
    if (!in_page(pdf, pageNum) || pdf->current < 0) return -1 + fail(pdf, "Page introuvable.", NULL);
    snprintf(source, sizeof source, "%s page %d", pdf->import, pageNum);
    snprintf(pdf->pages[pdf->current].source, sizeof pdf->pages[pdf->current].source, "%s", source);
    return 0;
}

int pdfAppend(pdf_t *pdf) { if (!pdf->open) return fail(pdf, "Aucun document ouvert.", NULL); add_page(pdf, pdf->count, "page ajoutée"); return 1; }
int pdfEndPage(pdf_t *pdf) { return pdf->current >= 0; }
/* Moves a page to Dest, into an empty page or past the end (empty pages fill the gap), else
 * before the page there; its place stays as an empty page. */
int pdfMovePage(pdf_t *pdf, int source, int dest)
{
    page_t page;
    if (source < 1 || source > pdf->count || dest < 1) return fail(pdf, "Page introuvable.", NULL);
    page = pdf->pages[source - 1];
    memset(pdf->pages + source - 1, 0, sizeof(page_t));
    pdf->pages[source - 1].empty = 1;
    pdf->pages[source - 1].width = page.width;
    pdf->pages[source - 1].height = page.height;
    while (pdf->count < dest) add_page(pdf, pdf->count, "")->empty = 1;
    if (pdf->pages[dest - 1].empty) pdf->pages[dest - 1] = page;
    else *add_page(pdf, dest - 1, "") = page;
    return 1;
}

int pdfSetBBox(pdf_t *pdf, int boundary, double leftX, double leftY, double rightX, double rightY)
{
    if (pdf->current < 0) return fail(pdf, "Aucune page ouverte.", NULL);
    pdf->pages[pdf->current].width = rightX > leftX ? rightX - leftX : leftX - rightX;
    pdf->pages[pdf->current].height = rightY > leftY ? rightY - leftY : leftY - rightY;
    return 1;
}
int pdfSetPageWidth(pdf_t *pdf, double value) { pdf->page_width = value; if (pdf->current >= 0) pdf->pages[pdf->current].width = value; return value > 0; }
int pdfSetPageHeight(pdf_t *pdf, double value) { pdf->page_height = value; if (pdf->current >= 0) pdf->pages[pdf->current].height = value; return value > 0; }
double pdfGetPageWidth(pdf_t *pdf) { return pdf->current >= 0 ? pdf->pages[pdf->current].width : pdf->page_width; }
double pdfGetPageHeight(pdf_t *pdf) { return pdf->current >= 0 ? pdf->pages[pdf->current].height : pdf->page_height; }

int pdfSetDocInfoW(pdf_t *pdf, int info, const uint16_t *value)
{
    if (info < 0 || info > 5) return fail(pdf, "Information inconnue.", NULL);
    utf16_to_utf8(value, pdf->info[info], sizeof pdf->info[info]);
    return 1;
}
int pdfSetPDFVersion(pdf_t *pdf, int version) { pdf->version = version >= 0 && version <= 7 ? version : 4; return 1; }

int pdfWriteAngleTextW(pdf_t *pdf, const uint16_t *text, double angle, double x, double y, double radius, double yOrigin)
{
    char utf8[512], escaped[1100], line[1300];
    if (pdf->current < 0) return fail(pdf, "Aucune page ouverte.", NULL);
    utf16_to_utf8(text, utf8, sizeof utf8);
    pdf_escape(utf8, escaped, sizeof escaped);
    snprintf(line, sizeof line, "BT /F1 12 Tf %.2f %.2f Td (%s) Tj ET\n", x, y, escaped);
    append_content(pdf->pages + pdf->current, line);
    return 1;
}

int pdfBeginTemplate(pdf_t *pdf, double width, double height) { return pdf->templates++; }
int pdfEndTemplate(pdf_t *pdf) { return 1; }
int pdfPlaceTemplate(pdf_t *pdf, int handle, double x, double y, double w, double h) { return handle >= 0 && handle < pdf->templates; }
int pdfLoadFont(pdf_t *pdf, const void *buffer, int size, int style, double fontSize, int embed, int cp) { return pdf->fonts++; }
int pdfSetFontW(pdf_t *pdf, const uint16_t *name, int style, double size, int embed, int cp) { return pdf->fonts++; }
int pdfInsertMetafileEx(pdf_t *pdf, const void *buffer, int size, double x, double y, double w, double h) { return pdf->current >= 0 && size > 0; }
int pdfInsertImageEx(pdf_t *pdf, double x, double y, double w, double h, const char *file, int index)
{
    char path[1024];
    FILE *f;
    path_copy(path, file, sizeof path);
    if (!(f = fopen(path, "rb"))) return fail(pdf, "Image introuvable :", file);
    fclose(f);
    return 1;
}

static int close_file(pdf_t *pdf) { return pdf->open ? write_pdf(pdf) : fail(pdf, "Aucun document ouvert.", NULL); }
int pdfCloseFile(pdf_t *pdf) { return close_file(pdf); }
int pdfCloseFileEx(pdf_t *pdf, const char *openPwd, const char *ownerPwd, int keyLen, int restrict_) { return close_file(pdf); }
void *pdfGetBuffer(pdf_t *pdf, uint32_t *size) { *size = (uint32_t)pdf->buffer_size; return pdf->buffer; }
const char *pdfGetErrorMessage(pdf_t *pdf) { return pdf->error; }

/* Settings that the stand-in accepts and does not use. */
int pdfSetErrorMode(pdf_t *pdf, int v) { return 1; }
int pdfSetViewerPreferences(pdf_t *pdf, int v, int a) { return 1; }
int pdfSetTextDrawMode(pdf_t *pdf, int v) { return 1; }
int pdfSetStrokeColor(pdf_t *pdf, int v) { return 1; }
int pdfSetFillColor(pdf_t *pdf, int v) { return 1; }
int pdfSetPageMode(pdf_t *pdf, int v) { return 1; }
int pdfSetPageLayout(pdf_t *pdf, int v) { return 1; }
int pdfSetPageCoords(pdf_t *pdf, int v) { return 1; }
int pdfSetOrientation(pdf_t *pdf, int v) { return 1; }
int pdfSetMetaConvFlags(pdf_t *pdf, int v) { return 1; }
int pdfSetJPEGQuality(pdf_t *pdf, int v) { return 1; }
int pdfSetImportFlags(pdf_t *pdf, int v) { return 1; }
int pdfSetDefBitsPerPixel(pdf_t *pdf, int v) { return 1; }
int pdfSetCompressionLevel(pdf_t *pdf, int v) { return 1; }
int pdfSetCompressionFilter(pdf_t *pdf, int v) { return 1; }
int pdfSetColorSpace(pdf_t *pdf, int v) { return 1; }
int pdfSaveGraphicState(pdf_t *pdf) { return 1; }
int pdfRestoreGraphicState(pdf_t *pdf) { return 1; }
