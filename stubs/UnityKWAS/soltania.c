/* Stand-in for the game's native plugin UnitySOLTANIA, its local part: the colour queue of TextureTracker.cs.
 * It recolours a texture (textures/<mtype>/<tex>.png) through colour masks (textures/<mtype>/masks/<mask>.png) with
 * the caller's colours, by the arithmetic of the managed IxleniaSelect.applySoftClrMask (IxleniaMainFLA), and hands
 * the result back as PNG bytes for Texture2D.LoadImage: an uncompressed PNG (zlib "stored" blocks, CRC and Adler
 * computed here, no libraries). It keeps the finished jobs in memory only; it reads the image files, writes none.
 * The art is not in the repository: a missing or unreadable image is a blank placeholder, opaque white (a blank
 * mask therefore colours every pixel), of the size the caller gives (64 x 64 when it gives none). */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

/* ---- reading PNG files: 8-bit grey, grey + alpha, RGB or RGBA, not interlaced ---- */

typedef struct { const unsigned char *p, *e; unsigned long bits; int cnt, err; } In;
typedef struct { short cnt[16], sym[320]; } Huff;

static int getbits(In *s, int n)
{
	int v;
	while (s->cnt < n) {
		if (s->p >= s->e) { s->err = 1; return 0; }
		s->bits |= (unsigned long)*s->p++ << s->cnt;
		s->cnt += 8;
	}
	v = (int)(s->bits & ((1UL << n) - 1));
	s->bits >>= n;
	s->cnt -= n;
	return v;
}

/* canonical Huffman code from code lengths (as in zlib's puff.c) */
static void build(Huff *h, const unsigned char *len, int n)
{
	short off[16];
	memset(h->cnt, 0, sizeof h->cnt);
	for (int i = 0; i < n; i++) h->cnt[len[i]]++;
	h->cnt[0] = 0;
	off[1] = 0;
	for (int i = 1; i < 15; i++) off[i + 1] = off[i] + h->cnt[i];
	for (int i = 0; i < n; i++) if (len[i]) h->sym[off[len[i]]++] = i;
}

static int decode(In *s, const Huff *h)
{
	int code = 0, first = 0, index = 0;
	for (int l = 1; l < 16; l++) {
		code |= getbits(s, 1);
		if (code - h->cnt[l] < first) return h->sym[index + code - first];
		index += h->cnt[l];
		first = (first + h->cnt[l]) << 1;
		code <<= 1;
	}
	s->err = 1;
	return 0;
}

/* zlib data without its 2-byte header into dst; returns the bytes written, -1 on bad data */
static long inflate(const unsigned char *src, size_t n, unsigned char *dst, size_t cap)
{
	static const short lbase[29] = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
	static const short lext[29] = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
	static const short dbase[30] = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
	static const short dext[30] = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };
	static const unsigned char order[19] = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
	In s = { src, src + n, 0, 0, 0 };
	size_t o = 0;
	int last;
	do {
		Huff lit, dist;
		unsigned char len[320];
		int type;
		last = getbits(&s, 1);
		type = getbits(&s, 2);
		if (type == 0) {		/* stored: from the next byte boundary */
			size_t k;
			s.bits = 0; s.cnt = 0;
			if (s.e - s.p < 4) return -1;
			k = s.p[0] | s.p[1] << 8;
			s.p += 4;
			if ((size_t)(s.e - s.p) < k || cap - o < k) return -1;
			memcpy(dst + o, s.p, k);
			s.p += k; o += k;
			continue;
		}
		if (type == 1) {		/* fixed codes */
			for (int i = 0; i < 288; i++) len[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
			build(&lit, len, 288);
			memset(len, 5, 30);
			build(&dist, len, 30);
		} else if (type == 2) {		/* dynamic codes */
			int nl = getbits(&s, 5) + 257, nd = getbits(&s, 5) + 1, nc = getbits(&s, 4) + 4;
			memset(len, 0, 19);
			for (int i = 0; i < nc; i++) len[order[i]] = getbits(&s, 3);
			build(&lit, len, 19);
			for (int i = 0; i < nl + nd && !s.err;) {
				int sym = decode(&s, &lit), rep, v = 0;
				if (sym < 16) { len[i++] = sym; continue; }
				if (sym == 16) { if (!i) return -1; v = len[i - 1]; rep = 3 + getbits(&s, 2); }
				else if (sym == 17) rep = 3 + getbits(&s, 3);
				else rep = 11 + getbits(&s, 7);
				if (i + rep > nl + nd) return -1;
				while (rep--) len[i++] = v;
			}
			build(&lit, len, nl);
			build(&dist, len + nl, nd);
		} else
			return -1;
		for (;;) {
			int sym = decode(&s, &lit);
			size_t k, d;
			if (s.err) return -1;
			if (sym < 256) { if (o == cap) return -1; dst[o++] = sym; continue; }
			if (sym == 256) break;
			if ((sym -= 257) >= 29) return -1;
			k = lbase[sym] + getbits(&s, lext[sym]);
			if ((sym = decode(&s, &dist)) >= 30) return -1;
			d = dbase[sym] + getbits(&s, dext[sym]);
			if (s.err || d > o || cap - o < k) return -1;
			for (; k; k--, o++) dst[o] = dst[o - d];
		}
	} while (!last && !s.err);
	return s.err ? -1 : (long)o;
}

static unsigned long be32(const unsigned char *p) { return (unsigned long)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

/* RGBA floats 0..1 of a PNG file, top row first; NULL when missing or of a kind not read here */
static float *readpng(const char *path, int *pw, int *ph)
{
	static const int chans[7] = { 1, 0, 3, 0, 2, 0, 4 };	/* by PNG colour type */
	unsigned char *buf = NULL, *z = NULL, *raw = NULL;
	float *px = NULL;
	size_t n, nz = 0, stride, size;
	long w = 0, h = 0, ch = 0;
	FILE *f = path ? fopen(path, "rb") : NULL;
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	n = ftell(f) > 0 ? (size_t)ftell(f) : 0;
	rewind(f);
	buf = malloc(n + 1);
	n = fread(buf, 1, n, f);
	fclose(f);
	if (n < 8 || memcmp(buf, "\x89PNG\r\n\x1a\n", 8)) goto done;
	for (size_t p = 8; p + 12 <= n;) {
		size_t len = be32(buf + p);
		const unsigned char *t = buf + p + 4, *d = buf + p + 8;
		if (len > n - p - 12) break;
		if (!memcmp(t, "IHDR", 4) && len >= 13) {
			w = be32(d); h = be32(d + 4);
			ch = d[8] == 8 && !d[12] && d[9] < 7 ? chans[d[9]] : 0;
		} else if (!memcmp(t, "IDAT", 4)) {
			z = realloc(z, nz + len + 1);
			memcpy(z + nz, d, len);
			nz += len;
		} else if (!memcmp(t, "IEND", 4))
			break;
		p += len + 12;
	}
	if (!ch || w < 1 || h < 1 || w > 16384 || h > 16384 || nz < 2) goto done;
	stride = w * ch;
	size = (stride + 1) * h;
	if (size / 1032 > nz) goto done;	/* more than deflate can expand to */
	raw = malloc(size);
	if (inflate(z + 2, nz - 2, raw, size) != (long)size) goto done;
	for (long y = 0; y < h; y++) {		/* undo the row filters */
		unsigned char *row = raw + y * (stride + 1) + 1, *up = y ? row - stride - 1 : NULL;
		int ft = row[-1];
		if (ft > 4) goto done;
		for (size_t i = 0; i < stride; i++) {
			int a = i >= (size_t)ch ? row[i - ch] : 0, b = up ? up[i] : 0, c = up && i >= (size_t)ch ? up[i - ch] : 0;
			int p = a + b - c, pa = abs(p - a), pb = abs(p - b), pc = abs(p - c);
			row[i] += ft == 1 ? a : ft == 2 ? b : ft == 3 ? (a + b) / 2 : ft == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
		}
	}
	px = malloc(w * h * 4 * sizeof(float));
	for (long i = 0; i < w * h; i++) {
		const unsigned char *s = raw + (i / w) * (stride + 1) + 1 + (i % w) * ch;
		float *o = px + 4 * i;
		o[0] = s[0] / 255.0f;
		o[1] = s[ch >= 3 ? 1 : 0] / 255.0f;
		o[2] = s[ch >= 3 ? 2 : 0] / 255.0f;
		o[3] = ch == 2 ? s[1] / 255.0f : ch == 4 ? s[3] / 255.0f : 1;
	}
	*pw = (int)w; *ph = (int)h;
done:
	free(buf); free(z); free(raw);
	return px;
}

/* the image of path, fitted to w x h (nearest pixel), or the blank placeholder */
static float *image(const char *path, int w, int h)
{
	int sw = 0, sh = 0;
	float *src = readpng(path, &sw, &sh), *px = malloc((size_t)w * h * 4 * sizeof(float));
	for (long y = 0; y < h; y++)
		for (long x = 0; x < w; x++) {
			float *o = px + (y * w + x) * 4;
			if (src) memcpy(o, src + ((y * sh / h) * sw + x * sw / w) * 4, 4 * sizeof(float));
			else o[0] = o[1] = o[2] = o[3] = 1;
		}
	free(src);
	return px;
}

/* ---- writing PNG: 8-bit RGBA, filter 0, zlib stored blocks ---- */

static void put32(unsigned char *p, unsigned long v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }

static unsigned long crc(const unsigned long *t, const unsigned char *p, size_t n)
{
	unsigned long c = 0xffffffffUL;
	while (n--) c = t[(c ^ *p++) & 0xff] ^ c >> 8;
	return c ^ 0xffffffffUL;
}

static unsigned char *png(const float *px, int w, int h, long *plen)
{
	size_t stride = (size_t)w * 4 + 1, raw = stride * h, nblk = (raw + 65534) / 65535, zlen = 2 + raw + 5 * nblk + 4;
	unsigned char *o = malloc(8 + 25 + 12 + zlen + 12), *r = malloc(raw), *p = o, *q;
	unsigned long t[256], a = 1, b = 0;
	for (unsigned long i = 0; i < 256; i++) {
		unsigned long c = i;
		for (int k = 0; k < 8; k++) c = c & 1 ? 0xedb88320UL ^ c >> 1 : c >> 1;
		t[i] = c;
	}
	for (long y = 0; y < h; y++) {
		r[y * stride] = 0;
		for (long i = 0; i < (long)w * 4; i++) {
			float v = px[y * w * 4 + i] * 255 + 0.5f;
			r[y * stride + 1 + i] = v < 0 ? 0 : v > 255 ? 255 : (unsigned char)v;
		}
	}
	memcpy(p, "\x89PNG\r\n\x1a\n", 8);
	p += 8;
	put32(p, 13); memcpy(p + 4, "IHDR", 4); put32(p + 8, w); put32(p + 12, h);
	p[16] = 8; p[17] = 6; p[18] = p[19] = p[20] = 0;	/* 8 bits, RGBA, deflate, filter 0, not interlaced */
	put32(p + 21, crc(t, p + 4, 17));
	p += 25;
	put32(p, zlen); memcpy(p + 4, "IDAT", 4);
	q = p + 8;
	*q++ = 0x78; *q++ = 0x01;
	for (size_t off = 0; off < raw;) {
		size_t k = raw - off < 65535 ? raw - off : 65535;
		*q++ = off + k == raw;
		q[0] = k; q[1] = k >> 8; q[2] = ~k; q[3] = ~k >> 8;
		memcpy(q + 4, r + off, k);
		q += 4 + k; off += k;
	}
	for (size_t i = 0; i < raw; i++) { a = (a + r[i]) % 65521; b = (b + a) % 65521; }
	put32(q, b << 16 | a);
	put32(q + 4, crc(t, p + 4, 4 + zlen));
	p = q + 8;
	put32(p, 0); memcpy(p + 4, "IEND", 4); put32(p + 8, crc(t, p + 4, 4));
	*plen = p + 12 - o;
	free(r);
	return o;
}

/* ---- the colour work ---- */

/* Base image, then for each colour c: where the mask's r, g and b are all non-zero,
 * rgb = (mixIt[c] ? rgb * (1 - mask) : 0) + mask * clr[c]; alpha and unmasked pixels stay. */
static unsigned char *colour(const char *tex, char **masks, int w, int h, const float *clrs, int n, const int *mix, long *len)
{
	float *px;
	unsigned char *out;
	if (w <= 0 || h <= 0) w = h = 64;
	px = image(tex, w, h);
	for (int c = 0; c < n && clrs; c++) {
		float *m = image(masks ? masks[c] : NULL, w, h);
		for (long i = 0; i < (long)w * h; i++) {
			float *p = px + 4 * i, *k = m + 4 * i;
			if (k[0] != 0 && k[1] != 0 && k[2] != 0)
				for (int j = 0; j < 3; j++) p[j] = (mix && mix[c] ? p[j] * (1 - k[j]) : 0) + k[j] * clrs[4 * c + j];
		}
		free(m);
	}
	out = png(px, w, h, len);
	free(px);
	return out;
}

/* ---- the queue: jobs run at once in queueClrSend; finished ones wait here until queueClrData fetches them ---- */

typedef struct { int id; long len; unsigned char *data; } Job;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Job *jobs;
static int njobs;
static unsigned char *imm;	/* result of the last queueClrDoImmediate */
static long immlen;

static Job *job(int id)
{
	for (int i = 0; i < njobs; i++) if (jobs[i].id == id) return &jobs[i];
	return NULL;
}

/* clrs: Color[clrCnt] (4 floats each); masks: clrCnt paths; mixIt: int[clrCnt] */
int queueClrDoImmediate(int textureID, const char *orgTexName, char **masks, int width, int height, const float *clrs, int clrCnt, const int *mixIt)
{
	long len;
	unsigned char *d = colour(orgTexName, masks, width, height, clrs, clrCnt, mixIt, &len);
	(void)textureID;
	pthread_mutex_lock(&mu);
	free(imm);
	imm = d;
	immlen = len;
	pthread_mutex_unlock(&mu);
	return (int)len;
}

void queueClrImmediateData(unsigned char *textureData)
{
	pthread_mutex_lock(&mu);
	if (imm && textureData) memcpy(textureData, imm, immlen);
	pthread_mutex_unlock(&mu);
}

/* no worker to start: queueClrSend does the work itself */
void queueClrInit(void) { }

void queueClrSend(int textureID, const char *orgTexName, char **masks, int width, int height, const float *clrs, int clrCnt, const int *mixIt)
{
	long len;
	unsigned char *d = colour(orgTexName, masks, width, height, clrs, clrCnt, mixIt, &len);
	Job *j;
	pthread_mutex_lock(&mu);
	if (!(j = job(textureID))) {
		jobs = realloc(jobs, (njobs + 1) * sizeof(Job));
		j = &jobs[njobs++];
		j->data = NULL;
	}
	free(j->data);
	*j = (Job){ textureID, len, d };
	pthread_mutex_unlock(&mu);
}

/* > -1 once job textureID has finished */
int queueClrCheck(int textureID)
{
	int r;
	pthread_mutex_lock(&mu);
	r = job(textureID) ? 1 : -1;
	pthread_mutex_unlock(&mu);
	return r;
}

/* encoded size of a finished job; 0 for none (TextureTracker asks for -1 while its queue is empty) */
int queueClrDataSize(int textureID)
{
	Job *j;
	int n;
	pthread_mutex_lock(&mu);
	j = job(textureID);
	n = j ? (int)j->len : 0;
	pthread_mutex_unlock(&mu);
	return n;
}

/* copies a finished job's bytes and forgets the job */
int queueClrData(int textureID, unsigned char *textureData)
{
	Job *j;
	int n = 0;
	pthread_mutex_lock(&mu);
	if ((j = job(textureID))) {
		if (textureData) memcpy(textureData, j->data, j->len);
		n = (int)j->len;
		free(j->data);
		*j = jobs[--njobs];
	}
	pthread_mutex_unlock(&mu);
	return n;
}

void queueClrStop(void)
{
	pthread_mutex_lock(&mu);
	for (int i = 0; i < njobs; i++) free(jobs[i].data);
	free(jobs); free(imm);
	jobs = NULL; imm = NULL; njobs = 0; immlen = 0;
	pthread_mutex_unlock(&mu);
}
