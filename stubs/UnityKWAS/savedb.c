/* Stand-in for the game's native plugin UnityKWAS, its local part: the save database, the texture cache and the
 * pixel scaling. ixlenias.kdf (ixlenias_demo.kdf in demo mode) keeps the characters, their stats and XP, appearance,
 * story progress, inventory and closet, action-bar slots, portals, spell realms and tome pages, and the language,
 * unlocked character types, stored user name/password, serial, GameSpy account and cloud-save sync time.
 * textureCache.kdf (textureCache_demo.kdf) holds cached images. Both live in the current working folder.
 *
 * The save database is a text file, one record a line, tab-separated fields (\t \n \r \\ escaped in strings),
 * read whole by openSaveDB and rewritten whole on each change (slots: on commitSlots):
 *	cur	<current ID>			lang	<language id>		sync	<last sync time>
 *	user	<name>	<password>		serial	<serial>		gp	<email>	<nick>	<password>
 *	unlock	<mtype> ("*" = all)
 *	ixlenia	<ID>	<mtype>	<name>		(a character of the roster; the lines below hold data of an ID)
 *	xp	<ID>	<level> <XP> <total XP> <XP to level> <BP> <SP> <Str> <Dex> <Int> <Wis> <Con> <Lck>
 *	game	<ID>	<level name>	<spawn name>	<pos x y z>	<rot x y z w>	<act>	<scene>	<game type>
 *	surf	<ID>	<surface>	<r g b a>
 *	inv|coh	<ID>	<prefab>	<qty> <equipped> <gui index> <has colours> <3 colours r g b a> <attr count> <type value>...
 *	slot	<ID>	<slot 0-11>	<text>		gate	<ID>	<gate id>	portal	<ID>	<level name>	<spawn name>
 *	realm	<ID>	<name>	<charges>	<owned>	page	<ID>	<page>
 * The texture cache is one image a line: <surface>	<key>	<bytes in hex>. */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <limits.h>
#include <unistd.h>

#define NSLOT 12	/* action-bar slots a character (slots.cs): 0-3 strikes, 4-7 skribes, 8-10 potions, 11 food */
#define NXP 64		/* XP slots loaded at once */

typedef struct { char *prefab; int qty, equip, gui, hasclr, nattr; float clr[12]; int *atype, *aval; } Row;
typedef struct { Row *v; int n; } Rows;
typedef struct { int *v; int n; } Ints;
typedef struct { char *name; int qty, owned; } Realm;
typedef struct { char *level, *spawn; float pos[3], rot[4]; int act, scene, type; } Game;
typedef struct {
	int id, roster;			/* roster: saved by saveIxlenia; other records only hold data kept for an ID */
	char *mtype, *name;
	int lvl, xp, total, xptolvl, bp, sp;
	float st[6];			/* base Str, Dex, Int, Wis, Con, Lck */
	int hasgame; Game game;
	int nsurf, *surf; float *sclr;
	Rows inv, coh;
	char *slot[NSLOT];
	Ints gates, pages;
	char *plevel, *pspawn;
	int nrealm; Realm *realm;
} Rec;

static char *dbname, *dbpath;	/* file the data below belongs to, as named and as a full path; NULL = none loaded */
static int isopen, batch, dirty;
static Rec **recs; static int nrec;
static int curid, langid, haslang;
static char *user, *pass, *serial, *gpmail, *gpnick, *gppass;
static long long synctime;
static char **unlock; static int nunlock;
static int xpdb[NXP], nxp;	/* XP slot i+1 holds the data of ID xpdb[i] */
static Game stage;		/* story progress read by loadGame and staged by save<Field> */
static int staged, gameid, hasgameid, spellid, hasspell;

static const char *S(const char *s) { return s ? s : ""; }
static char *sdup(const char *s) { return strdup(S(s)); }
static void set(char **p, const char *s) { free(*p); *p = sdup(s); }
static void out(char *buf, int cap, const char *s) { if (buf) snprintf(buf, cap, "%s", S(s)); }
static void *grow(void *p, size_t n) { return realloc(p, n ? n : 1); }
static int inthas(const Ints *a, int v) { for (int i = 0; i < a->n; i++) if (a->v[i] == v) return 1; return 0; }
static void intadd(Ints *a, int v) { if (!inthas(a, v)) { a->v = grow(a->v, (a->n + 1) * sizeof(int)); a->v[a->n++] = v; } }

static void load(const char *name, const char *path);
static void freeall(void);
static void save(void);

/* name in the current working folder */
static void fullpath(char *path, size_t n, const char *name)
{
	char cwd[4096];
	if (name[0] == '/' || !getcwd(cwd, sizeof cwd)) snprintf(path, n, "%s", name);
	else snprintf(path, n, "%s/%s", cwd, name);
}

/* Loads the file name of the current working folder unless it is the one loaded (a new working folder, as each
 * test has, loads afresh). */
static void use(const char *name)
{
	char path[8192], nm[4096];
	fullpath(path, sizeof path, name);
	if (dbpath && !strcmp(dbpath, path)) return;
	snprintf(nm, sizeof nm, "%s", name);
	if (dirty) save();
	freeall();
	load(nm, path);
}

/* Some getters (hasDBLangID through hasLanguageID) run before any openSaveDB: they use ixlenias.kdf. */
static void need(void) { use(dbname ? dbname : "ixlenias.kdf"); }
static void changed(void) { dirty = 1; if (!batch) save(); }

static Rec *find(int id)
{
	need();
	for (int i = 0; i < nrec; i++) if (recs[i]->id == id) return recs[i];
	return NULL;
}

static Rec *rec(int id)
{
	Rec *r = find(id);
	if (r) return r;
	r = calloc(1, sizeof *r);
	r->id = id; r->mtype = sdup(""); r->name = sdup("");
	/* Starting values lived in the plugin. Here: level 1, XP to level = level * 3 (what addToXP sets on level-up,
	 * XP_PER_LEVEL), no build or skill points, and 10 for each base stat, for every mesh type. */
	r->lvl = 1; r->xptolvl = 3;
	for (int k = 0; k < 6; k++) r->st[k] = 10;
	recs = grow(recs, (nrec + 1) * sizeof *recs);
	recs[nrec++] = r;
	return r;
}

/* XP slots are 1-based (shareTrigger treats idx <= 0 as invalid) */
static Rec *slotrec(int idx) { need(); return idx >= 1 && idx <= nxp ? find(xpdb[idx - 1]) : NULL; }

static Row *addrow(Rows *l)
{
	l->v = grow(l->v, (l->n + 1) * sizeof(Row));
	memset(&l->v[l->n], 0, sizeof(Row));
	l->v[l->n].gui = -1;
	return &l->v[l->n++];
}

static void freerows(Rows *l)
{
	for (int i = 0; i < l->n; i++) { free(l->v[i].prefab); free(l->v[i].atype); free(l->v[i].aval); }
	free(l->v);
}

static Realm *realm(Rec *r, const char *name)
{
	for (int i = 0; i < r->nrealm; i++) if (!strcmp(r->realm[i].name, S(name))) return &r->realm[i];
	r->realm = grow(r->realm, (r->nrealm + 1) * sizeof(Realm));
	r->realm[r->nrealm] = (Realm){ sdup(name), 0, 0 };
	return &r->realm[r->nrealm++];
}

static void freerec(Rec *r)
{
	free(r->mtype); free(r->name); free(r->game.level); free(r->game.spawn); free(r->surf); free(r->sclr);
	freerows(&r->inv); freerows(&r->coh);
	for (int k = 0; k < NSLOT; k++) free(r->slot[k]);
	free(r->gates.v); free(r->pages.v); free(r->plevel); free(r->pspawn);
	for (int k = 0; k < r->nrealm; k++) free(r->realm[k].name);
	free(r->realm); free(r);
}

static void freeall(void)
{
	for (int i = 0; i < nrec; i++) freerec(recs[i]);
	for (int i = 0; i < nunlock; i++) free(unlock[i]);
	free(recs); free(unlock); free(user); free(pass); free(serial); free(gpmail); free(gpnick); free(gppass);
	free(stage.level); free(stage.spawn); free(dbname); free(dbpath);
	recs = NULL; unlock = NULL; user = pass = serial = gpmail = gpnick = gppass = dbname = dbpath = NULL;
	memset(&stage, 0, sizeof stage);
	nrec = nunlock = curid = langid = haslang = nxp = staged = hasgameid = hasspell = isopen = batch = dirty = 0;
	synctime = 0;
}

/* ---- file ---- */

static void put(FILE *o, const char *s)
{
	fputc('\t', o);
	for (s = S(s); *s; s++)
		if (*s == '\\' || *s == '\t' || *s == '\n' || *s == '\r')
			fprintf(o, "\\%c", *s == '\t' ? 't' : *s == '\n' ? 'n' : *s == '\r' ? 'r' : '\\');
		else
			fputc(*s, o);
}

static void putrows(FILE *o, const char *tag, int id, const Rows *l)
{
	for (int i = 0; i < l->n; i++) {
		const Row *w = &l->v[i];
		if (!w->prefab[0]) continue;	/* emptied rows keep their row number only while the process runs */
		fprintf(o, "%s\t%d", tag, id); put(o, w->prefab);
		fprintf(o, "\t%d\t%d\t%d\t%d", w->qty, w->equip, w->gui, w->hasclr);
		for (int k = 0; k < 12; k++) fprintf(o, "\t%.9g", w->clr[k]);
		fprintf(o, "\t%d", w->nattr);
		for (int k = 0; k < w->nattr; k++) fprintf(o, "\t%d\t%d", w->atype[k], w->aval[k]);
		fputc('\n', o);
	}
}

static void save(void)
{
	char tmp[4096];
	FILE *o;
	if (!dbpath) return;
	snprintf(tmp, sizeof tmp, "%s.tmp", dbpath);
	if (!(o = fopen(tmp, "w"))) return;
	fprintf(o, "cur\t%d\n", curid);
	if (haslang) fprintf(o, "lang\t%d\n", langid);
	if (synctime) fprintf(o, "sync\t%lld\n", synctime);
	if (user) { fputs("user", o); put(o, user); put(o, pass); fputc('\n', o); }
	if (serial) { fputs("serial", o); put(o, serial); fputc('\n', o); }
	if (gpnick) { fputs("gp", o); put(o, gpmail); put(o, gpnick); put(o, gppass); fputc('\n', o); }
	for (int i = 0; i < nunlock; i++) { fputs("unlock", o); put(o, unlock[i]); fputc('\n', o); }
	for (int i = 0; i < nrec; i++) {
		Rec *r = recs[i];
		if (r->roster) { fprintf(o, "ixlenia\t%d", r->id); put(o, r->mtype); put(o, r->name); fputc('\n', o); }
		fprintf(o, "xp\t%d\t%d\t%d\t%d\t%d\t%d\t%d", r->id, r->lvl, r->xp, r->total, r->xptolvl, r->bp, r->sp);
		for (int k = 0; k < 6; k++) fprintf(o, "\t%.9g", r->st[k]);
		fputc('\n', o);
		if (r->hasgame) {
			Game *g = &r->game;
			fprintf(o, "game\t%d", r->id); put(o, g->level); put(o, g->spawn);
			fprintf(o, "\t%.9g\t%.9g\t%.9g\t%.9g\t%.9g\t%.9g\t%.9g\t%d\t%d\t%d\n", g->pos[0], g->pos[1], g->pos[2],
				g->rot[0], g->rot[1], g->rot[2], g->rot[3], g->act, g->scene, g->type);
		}
		for (int k = 0; k < r->nsurf; k++)
			fprintf(o, "surf\t%d\t%d\t%.9g\t%.9g\t%.9g\t%.9g\n", r->id, r->surf[k],
				r->sclr[k * 4], r->sclr[k * 4 + 1], r->sclr[k * 4 + 2], r->sclr[k * 4 + 3]);
		putrows(o, "inv", r->id, &r->inv);
		putrows(o, "coh", r->id, &r->coh);
		for (int k = 0; k < NSLOT; k++)
			if (r->slot[k]) { fprintf(o, "slot\t%d\t%d", r->id, k); put(o, r->slot[k]); fputc('\n', o); }
		for (int k = 0; k < r->gates.n; k++) fprintf(o, "gate\t%d\t%d\n", r->id, r->gates.v[k]);
		if (r->plevel) { fprintf(o, "portal\t%d", r->id); put(o, r->plevel); put(o, r->pspawn); fputc('\n', o); }
		for (int k = 0; k < r->nrealm; k++) {
			fprintf(o, "realm\t%d", r->id); put(o, r->realm[k].name);
			fprintf(o, "\t%d\t%d\n", r->realm[k].qty, r->realm[k].owned);
		}
		for (int k = 0; k < r->pages.n; k++) fprintf(o, "page\t%d\t%d\n", r->id, r->pages.v[k]);
	}
	if (fclose(o) == 0) rename(tmp, dbpath);
	dirty = 0;
}

/* split a line at tabs, undoing the escapes in place */
static int split(char *s, char **f, int max)
{
	int n = 0, end;
	s[strcspn(s, "\r\n")] = 0;
	for (;;) {
		char *d = s;
		f[n++] = d;
		for (; *s && *s != '\t'; s++)
			if (*s == '\\' && s[1]) { s++; *d++ = *s == 't' ? '\t' : *s == 'n' ? '\n' : *s == 'r' ? '\r' : *s; }
			else *d++ = *s;
		end = !*s;
		*d = 0;
		if (end || n == max) return n;
		s++;
	}
}

static void load(const char *name, const char *path)
{
	char *line = NULL, *f[256];
	size_t cap = 0;
	FILE *in;
	dbname = sdup(name);
	dbpath = sdup(path);
	if (!(in = fopen(path, "r"))) return;
	while (getline(&line, &cap, in) > 0) {
		int n = split(line, f, 256);
		const char *t = f[0];
#define T(k) ((k) < n ? f[k] : "")
#define I(k) atoi(T(k))
#define D(k) ((float)strtod(T(k), NULL))
		Rec *r;
		if (!strcmp(t, "cur")) { curid = I(1); continue; }
		if (!strcmp(t, "lang")) { langid = I(1); haslang = 1; continue; }
		if (!strcmp(t, "sync")) { synctime = strtoll(T(1), NULL, 10); continue; }
		if (!strcmp(t, "user")) { set(&user, T(1)); set(&pass, T(2)); continue; }
		if (!strcmp(t, "serial")) { set(&serial, T(1)); continue; }
		if (!strcmp(t, "gp")) { set(&gpmail, T(1)); set(&gpnick, T(2)); set(&gppass, T(3)); continue; }
		if (!strcmp(t, "unlock")) { unlock = grow(unlock, (nunlock + 1) * sizeof(char *)); unlock[nunlock++] = sdup(T(1)); continue; }
		if (n < 2) continue;
		r = rec(I(1));
		if (!strcmp(t, "ixlenia")) { r->roster = 1; set(&r->mtype, T(2)); set(&r->name, T(3)); }
		else if (!strcmp(t, "xp")) {
			r->lvl = I(2); r->xp = I(3); r->total = I(4); r->xptolvl = I(5); r->bp = I(6); r->sp = I(7);
			for (int k = 0; k < 6; k++) r->st[k] = D(8 + k);
		} else if (!strcmp(t, "game")) {
			Game *g = &r->game;
			r->hasgame = 1; set(&g->level, T(2)); set(&g->spawn, T(3));
			for (int k = 0; k < 3; k++) g->pos[k] = D(4 + k);
			for (int k = 0; k < 4; k++) g->rot[k] = D(7 + k);
			g->act = I(11); g->scene = I(12); g->type = I(13);
		} else if (!strcmp(t, "surf")) {
			r->surf = grow(r->surf, (r->nsurf + 1) * sizeof(int));
			r->sclr = grow(r->sclr, (r->nsurf + 1) * 4 * sizeof(float));
			r->surf[r->nsurf] = I(2);
			for (int k = 0; k < 4; k++) r->sclr[r->nsurf * 4 + k] = D(3 + k);
			r->nsurf++;
		} else if (!strcmp(t, "inv") || !strcmp(t, "coh")) {
			Row *w = addrow(t[0] == 'i' ? &r->inv : &r->coh);
			w->prefab = sdup(T(2)); w->qty = I(3); w->equip = I(4); w->gui = I(5); w->hasclr = I(6);
			for (int k = 0; k < 12; k++) w->clr[k] = D(7 + k);
			w->nattr = I(19);
			if (w->nattr > (n - 20) / 2) w->nattr = (n - 20) / 2;
			if (w->nattr < 0) w->nattr = 0;
			w->atype = malloc((w->nattr + 1) * sizeof(int)); w->aval = malloc((w->nattr + 1) * sizeof(int));
			for (int k = 0; k < w->nattr; k++) { w->atype[k] = I(20 + 2 * k); w->aval[k] = I(21 + 2 * k); }
		} else if (!strcmp(t, "slot")) { if (I(2) >= 0 && I(2) < NSLOT) set(&r->slot[I(2)], T(3)); }
		else if (!strcmp(t, "gate")) intadd(&r->gates, I(2));
		else if (!strcmp(t, "portal")) { set(&r->plevel, T(2)); set(&r->pspawn, T(3)); }
		else if (!strcmp(t, "realm")) { Realm *m = realm(r, T(2)); m->qty = I(3); m->owned = I(4); }
		else if (!strcmp(t, "page")) intadd(&r->pages, I(2));
#undef T
#undef I
#undef D
	}
	free(line);
	fclose(in);
}

/* ---- G1 save database and character roster ---- */

/* The data stays loaded after closeSaveDB: calls made before openSaveDB or after closeSaveDB use it, and the row
 * numbers the C# holds stay valid. Opening another file (demo) switches to that file; opening a closed one reads
 * it again from its file (closeSaveDB wrote it), as a game started again does. */
void openSaveDB(const char *name)
{
	if (!isopen && !dirty) { free(dbpath); dbpath = NULL; }
	use(name && *name ? name : "ixlenias.kdf");
	isopen = 1;
}

void closeSaveDB(void) { need(); if (dirty) save(); isopen = 0; }
int IsSaveDBOpen(void) { need(); return isopen; }

void getMType(int ID, char *outStr) { Rec *r = find(ID); out(outStr, 256, r && r->roster ? r->mtype : ""); }

int getIxleniaName(int ID, char *outStr)
{
	Rec *r = find(ID);
	const char *s = r && r->roster ? r->name : "";
	out(outStr, 256, s);
	return *s != 0;
}

void setIxleniaName(int ID, const char *inStr) { set(&rec(ID)->name, inStr); changed(); }

int getMaxID(void)
{
	int m = 0;
	need();
	for (int i = 0; i < nrec; i++) if (recs[i]->roster && recs[i]->id > m) m = recs[i]->id;
	return m;
}

/* next ID after ID, 0 = none */
int getNextID(int ID)
{
	int b = INT_MAX;
	need();
	for (int i = 0; i < nrec; i++) if (recs[i]->roster && recs[i]->id > ID && recs[i]->id < b) b = recs[i]->id;
	return b == INT_MAX ? 0 : b;
}

/* previous ID before ID, -1 = none (shareTrigger: getPrevID(0) is -10 once the shared stash exists) */
int getPrevID(int ID)
{
	int b = INT_MIN;
	need();
	for (int i = 0; i < nrec; i++) if (recs[i]->roster && recs[i]->id < ID && recs[i]->id > b) b = recs[i]->id;
	return b == INT_MIN ? -1 : b;
}

int getCurrentID(void) { need(); return curid; }
void saveCurrentID(int ID) { need(); curid = ID; changed(); }

/* A new character also gets its colour surfaces, which the game reads back to mount its armour (setArmour,
 * setupArmour): ColourEngine's groups of three, uncoloured: skin 1, make-up 3-8, body parts 9-17, ear cuffs 18, bracers 19. */
void saveIxlenia(int ID, const char *mtype)
{
	static const int type[] = { 1, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 };
	Rec *r = rec(ID);
	r->roster = 1;
	set(&r->mtype, mtype);
	if (!r->nsurf) {
		r->nsurf = 3 * (int)(sizeof type / sizeof *type);
		r->surf = grow(r->surf, r->nsurf * sizeof(int));
		r->sclr = grow(r->sclr, r->nsurf * 4 * sizeof(float));
		memset(r->sclr, 0, r->nsurf * 4 * sizeof(float));
		for (int i = 0; i < r->nsurf; i++) r->surf[i] = type[i / 3];
	}
	changed();
}

/* removes the character and everything kept for its ID */
void deleteIxlenia(int ID)
{
	Rec *r = find(ID);
	if (!r) return;
	for (int i = 0; i < nrec; i++)
		if (recs[i] == r) { memmove(&recs[i], &recs[i + 1], (nrec - i - 1) * sizeof *recs); nrec--; break; }
	freerec(r);
	changed();
}

int getDBLangID(void) { need(); return langid; }
void setDBLangID(int id) { need(); langid = id; haslang = 1; changed(); }
int hasDBLangID(void) { need(); return haslang; }

/* unlocked character types ("*" = all); IsLockedIxlenia, their reader, is never called */
void RemoveLockedIxlenia(const char *mtype)
{
	need();
	for (int i = 0; i < nunlock; i++) if (!strcmp(unlock[i], S(mtype))) return;
	unlock = grow(unlock, (nunlock + 1) * sizeof(char *));
	unlock[nunlock++] = sdup(mtype);
	changed();
}

void RemoveAllLockedIxlenia(void) { RemoveLockedIxlenia("*"); }

/* ---- G2 appearance ---- */

int getMaxSurfaces(int ID) { Rec *r = find(ID); return r ? r->nsurf : 0; }

void getSurfaces(int ID, int *surfaces, float *colours)
{
	Rec *r = find(ID);
	if (!r || !r->nsurf) return;
	if (surfaces) memcpy(surfaces, r->surf, r->nsurf * sizeof(int));
	if (colours) memcpy(colours, r->sclr, r->nsurf * 4 * sizeof(float));
}

void saveSurfaces(int ID, const int *surfaces, const float *colours, int maxSurfaces)
{
	Rec *r = rec(ID);
	int n = maxSurfaces > 0 ? maxSurfaces : 0;
	r->surf = grow(r->surf, n * sizeof(int));
	r->sclr = grow(r->sclr, n * 4 * sizeof(float));
	for (int i = 0; i < n; i++) {
		r->surf[i] = surfaces ? surfaces[i] : 0;
		for (int k = 0; k < 4; k++) r->sclr[i * 4 + k] = colours ? colours[i * 4 + k] : 0;
	}
	r->nsurf = n;
	changed();
}

/* No code stores bone sizes (no setter is declared), so there are none. */
int getMaxSizes(int ID) { (void)ID; return 0; }
void getSizes(int ID, int *surfaces, float *sizes) { (void)ID; (void)surfaces; (void)sizes; }

/* ---- G3 story progress ---- */

/* loadGame reads the saved progress of an XP slot; save<Field> stage fields; saveGame writes what was staged to
 * the character of the last loadGame, else of XP slot 1 (IxleniaSelect's main player, loaded first after closeXP).
 * A saveGame with nothing staged (saveBuild, CloseDB) keeps the saved progress. */
void loadGame(int idx)
{
	Rec *r = slotrec(idx);
	free(stage.level); free(stage.spawn);
	memset(&stage, 0, sizeof stage);
	if (r && r->hasgame) stage = r->game;
	stage.level = sdup(stage.level); stage.spawn = sdup(stage.spawn);
	gameid = r ? r->id : 0;
	hasgameid = r != NULL;
	staged = 0;
}

void saveGame(void)
{
	Rec *r = hasgameid ? find(gameid) : slotrec(1);
	if (staged && r) {
		free(r->game.level); free(r->game.spawn);
		r->game = stage;
		r->game.level = sdup(stage.level); r->game.spawn = sdup(stage.spawn);
		r->hasgame = 1;
		staged = 0;
		changed();
	}
	if (dirty) save();
}

/* stats and inventory are written as they change */
void savePlayerOnly(void) { need(); if (dirty) save(); }

static Game *stg(void) { need(); staged = 1; return &stage; }
void saveLevelName(const char *levelName) { set(&stg()->level, levelName); }
void saveSpawnName(const char *spawername) { set(&stg()->spawn, spawername); }
void savePos(float x, float y, float z) { float *p = stg()->pos; p[0] = x; p[1] = y; p[2] = z; }
void saveRot(float x, float y, float z, float w) { float *p = stg()->rot; p[0] = x; p[1] = y; p[2] = z; p[3] = w; }
void saveAct(int act) { stg()->act = act; }
void saveScene(int scene) { stg()->scene = scene; }
void saveGameType(int gameType) { stg()->type = gameType; }
int getAct(void) { need(); return stage.act; }
int getScene(void) { need(); return stage.scene; }
void getLevelName(char *outStr) { need(); out(outStr, 1024, stage.level); }
void getSpawnName(char *outStr) { need(); out(outStr, 1024, stage.spawn); }

/* ---- G4 XP and stats ---- */

int getIdxFromDB_ID(int inDBID)
{
	need();
	for (int i = 0; i < nxp; i++) if (xpdb[i] == inDBID) return i + 1;
	return 0;
}

/* loads (or creates) the data of ID db into an XP slot; type (mesh type) is not used: same starting values */
int initXP(int db, int type)
{
	int i = getIdxFromDB_ID(db);
	(void)type;
	if (i) return i;
	if (nxp == NXP) return 0;
	rec(db);
	xpdb[nxp++] = db;
	return nxp;
}

void closeXP(void) { need(); nxp = 0; hasgameid = 0; staged = 0; }

#define XGET(fn, f) int fn(int idx) { Rec *r = slotrec(idx); return r ? r->f : 0; }
#define XSET(fn, f) int fn(int idx, int v) { Rec *r = slotrec(idx); if (!r) return 0; r->f = v; changed(); return v; }
#define XADD(fn, f, op) int fn(int idx, int v) { Rec *r = slotrec(idx); if (!r) return 0; r->f op v; changed(); return r->f; }
XGET(getXP, xp)
XGET(getTotalXP, total)
XGET(getXPtoLvl, xptolvl)
XGET(getLvl, lvl)
XGET(getBP, bp)
XSET(setXPtoLvl, xptolvl)
XSET(setLvl, lvl)
XSET(setBP, bp)
XADD(addXP, xp, +=)
XADD(subXP, xp, -=)
XADD(addToTotalXP, total, +=)
XADD(addBP, bp, +=)
XADD(addSP, sp, +=)

static float base(int idx, int k) { Rec *r = slotrec(idx); return r ? r->st[k] : 0; }
static float setbase(int idx, int k, float v) { Rec *r = slotrec(idx); if (!r) return 0; r->st[k] = v; changed(); return v; }
#define STAT(get, setfn, k) float get(int idx) { return base(idx, k); } float setfn(int idx, float v) { return setbase(idx, k, v); }
STAT(getStr, setStr, 0)
STAT(getDex, setDex, 1)
STAT(getInt, setInt, 2)
STAT(getWis, setWis, 3)
STAT(getCon, setCon, 4)
STAT(getLck, setLck, 5)

/* Derived stats from base stats and level, by the formulas IxleniaAttack.initMonsterDefaults uses (the same weights
 * getFullHeal, getAttackDamage, getTotalAC and getTotalAR give the managed stat mods). Computed when read, so
 * reFreshStats has nothing left to do. */
static float derived(int idx, int k)
{
	Rec *r = slotrec(idx);
	if (!r) return 0;
	float S = r->st[0], D = r->st[1], I = r->st[2], W = r->st[3], C = r->st[4], L = r->st[5], lv = r->lvl, m = 4.5f + lv * 0.5f;
	switch (k) {
	case 0: return (C + S * 0.5f) * m;			/* full health */
	case 1: return S * 2.5f + D + lv * 2;			/* attack damage */
	case 2: return S + D * 0.5f + L * 0.25f + lv * 2;	/* armour class */
	case 3: return D + S * 0.5f + L * 0.25f + lv * 2;	/* attack rating */
	case 4: return (I + W * 0.5f) * m;			/* max mana */
	default: return (S + C * 0.5f) * m;			/* max stamina */
	}
}
float getFullHealth(int idx) { return derived(idx, 0); }
float getAD(int idx) { return derived(idx, 1); }
float getAC(int idx) { return derived(idx, 2); }
float getAR(int idx) { return derived(idx, 3); }
float getMaxMana(int idx) { return derived(idx, 4); }
float getMaxStam(int idx) { return derived(idx, 5); }
void reFreshStats(int idx) { (void)idx; }

/* The "C" and "P" parts: nothing in the C# or here gives them a value, so 0. */
#define ZERO(fn) float fn(int idx) { (void)idx; return 0; }
ZERO(getCFullHealth) ZERO(getPFullHealth) ZERO(getCStr) ZERO(getPStr) ZERO(getCDex) ZERO(getPDex)
ZERO(getCInt) ZERO(getPInt) ZERO(getCWis) ZERO(getPWis) ZERO(getCCon) ZERO(getPCon) ZERO(getCLck) ZERO(getPLck)
ZERO(getCAD) ZERO(getPAD) ZERO(getCAC) ZERO(getPAC) ZERO(getCAR) ZERO(getPAR)
ZERO(getCMaxMana) ZERO(getPMaxMana) ZERO(getCMaxStam) ZERO(getPMaxStam)

/* ---- G5 inventory (inv) and closet (coh) of an XP slot; rows are addressed by their number ---- */

static Row *row(int idx, int i, int coh)
{
	Rec *r = slotrec(idx);
	Rows *l = r ? (coh ? &r->coh : &r->inv) : NULL;
	return l && i >= 0 && i < l->n ? &l->v[i] : NULL;
}

/* usable = a plain stackable item (no colours, no attributes): potions, foods; no C# logic reads the flag */
static int useable(const Row *w) { return w->prefab[0] && !w->hasclr && !w->nattr; }

#define ROWGET(fn, coh, expr, def) int fn(int idx, int i) { Row *w = row(idx, i, coh); return w ? (expr) : (def); }
ROWGET(getInvQty, 0, w->qty, 0)
ROWGET(getCOHQty, 1, w->qty, 0)
ROWGET(IsEquipped, 0, w->equip, 0)
ROWGET(HasColour, 0, w->hasclr, 0)
ROWGET(HasCOHColour, 1, w->hasclr, 0)
ROWGET(IsUseable, 0, useable(w), 0)
ROWGET(IsCOHUseable, 1, useable(w), 0)
ROWGET(getGuiIdx, 0, w->gui, -1)
ROWGET(getCOHGuiIdx, 1, w->gui, -1)
ROWGET(getInvAttrCount, 0, w->nattr, 0)
ROWGET(getCOHAttrCount, 1, w->nattr, 0)

/* setIsLoaded / setIsCOHLoaded are never called, so no row is ever marked loaded */
int IsLoaded(int idx, int i) { (void)idx; (void)i; return 0; }
int IsCOHLoaded(int idx, int i) { (void)idx; (void)i; return 0; }

int getInvSize(int idx) { Rec *r = slotrec(idx); return r ? r->inv.n : 0; }
int getCOHSize(int idx) { Rec *r = slotrec(idx); return r ? r->coh.n : 0; }

void getPrefabByRow(int idx, int i, char *outStr) { Row *w = row(idx, i, 0); out(outStr, 1024, w ? w->prefab : ""); }
void getCoHPrefabByRow(int idx, int i, char *outStr) { Row *w = row(idx, i, 1); out(outStr, 1024, w ? w->prefab : ""); }

static void getclr(int idx, int i, int coh, float *clrs)
{
	Row *w = row(idx, i, coh);
	if (w && clrs) memcpy(clrs, w->clr, sizeof w->clr);
}
void GetColours(int idx, int i, float *colours) { getclr(idx, i, 0, colours); }
void GetCOHColours(int idx, int i, float *clrs) { getclr(idx, i, 1, clrs); }

static int attr(int idx, int i, int n, int coh, int val)
{
	Row *w = row(idx, i, coh);
	if (!w || n < 0 || n >= w->nattr) return 0;
	return val ? w->aval[n] : w->atype[n];
}
int getInvAttr(int idx, int i, int n) { return attr(idx, i, n, 0, 0); }
int getInvAttrVal(int idx, int i, int n) { return attr(idx, i, n, 0, 1); }
int getCOHAttr(int idx, int i, int n) { return attr(idx, i, n, 1, 0); }
int getCOHAttrVal(int idx, int i, int n) { return attr(idx, i, n, 1, 1); }

static void setgui(int idx, int i, int coh, int gui) { Row *w = row(idx, i, coh); if (w) { w->gui = gui; changed(); } }
void saveGuiIdx(int idx, int i, int guiIdx) { setgui(idx, i, 0, guiIdx); }
void saveCOHGuiIdx(int idx, int i, int guiIdx) { setgui(idx, i, 1, guiIdx); }

static void equip(int idx, int i, int on) { Row *w = row(idx, i, 0); if (w) { w->equip = on; changed(); } }
void equipInv(int idx, int i) { equip(idx, i, 1); }
void unEquipInv(int idx, int i) { equip(idx, i, 0); }

/* The callers pass the quantity left plus one ("0 is index 1 is dbval"): trash and drop pass left + 1,
 * useSlotItem the old quantity, shareTrigger.taken 1, trashKaRaJewel 0. With nothing left the row is emptied
 * (empty prefab, which the callers skip) but keeps its place, since the C# holds row numbers. */
static void del(int idx, int i, int coh, int qty)
{
	Row *w = row(idx, i, coh);
	if (!w) return;
	w->qty = qty - 1;
	if (w->qty <= 0) {
		free(w->prefab); free(w->atype); free(w->aval);
		memset(w, 0, sizeof *w);
		w->prefab = sdup("");
		w->gui = -1;
	}
	changed();
}
void delInv(int idx, int i, int qty) { del(idx, i, 0, qty); }
void delCoh(int idx, int i, int qty) { del(idx, i, 1, qty); }

/* Moves qty of row i between the inventory and the closet (addToCOHFromInv into the closet, addToInvFromCOH back): a
 * plain item stacks on a plain unequipped row of the same prefab, any other gets a row of its own, with no place in
 * the grid yet; the row left behind keeps the rest. Returns the row it went to, -1 if nothing moved. */
static int move(int idx, int i, int qty, int tocoh)
{
	Rec *r = slotrec(idx);
	Row *w = row(idx, i, !tocoh), *t = NULL;
	Rows *to = r ? (tocoh ? &r->coh : &r->inv) : NULL;
	int k = 0, plain;
	if (!w || !w->prefab[0] || qty <= 0 || qty > w->qty) return -1;
	plain = !w->hasclr && !w->nattr;
	for (; plain && k < to->n; k++)
		if (!to->v[k].hasclr && !to->v[k].nattr && !to->v[k].equip && !strcmp(to->v[k].prefab, w->prefab)) { t = &to->v[k]; break; }
	if (!t) {
		t = addrow(to);
		k = to->n - 1;
		t->prefab = sdup(w->prefab); t->hasclr = w->hasclr; t->nattr = w->nattr;
		memcpy(t->clr, w->clr, sizeof t->clr);
		t->atype = malloc((w->nattr + 1) * sizeof(int)); t->aval = malloc((w->nattr + 1) * sizeof(int));
		for (int n = 0; n < w->nattr; n++) { t->atype[n] = w->atype[n]; t->aval[n] = w->aval[n]; }
	}
	t->qty += qty;
	del(idx, i, !tocoh, w->qty - qty + 1);
	return k;
}
int addToCOHFromInv(int idx, int invIDX, int qty) { return move(idx, invIDX, qty, 1); }
int addToInvFromCOH(int idx, int cohIDX, int qty) { return move(idx, cohIDX, qty, 0); }

/* Adds qty (may be negative: setKrajules passes a change) and returns the row number. A plain item (no colours,
 * no attributes) goes on a plain unequipped row of the same prefab; any other gets a row of its own. clrs is
 * 3 Vector4 or NULL; attrType/attrVal are int[maxAttr] or NULL. */
int pickUp(int idx, const char *prefab, int qty, const float *clrs, int maxAttr, const int *attrType, const int *attrVal)
{
	Rec *r = slotrec(idx);
	int plain = !clrs && (maxAttr <= 0 || !attrType);
	Row *w;
	if (!r || !prefab || !*prefab) return -1;
	if (plain)
		for (int i = 0; i < r->inv.n; i++) {
			w = &r->inv.v[i];
			if (!w->hasclr && !w->nattr && !w->equip && !strcmp(w->prefab, prefab)) { w->qty += qty; changed(); return i; }
		}
	w = addrow(&r->inv);
	w->prefab = sdup(prefab);
	w->qty = qty;
	if (clrs) { w->hasclr = 1; memcpy(w->clr, clrs, sizeof w->clr); }
	w->nattr = plain || !attrType ? 0 : maxAttr;
	w->atype = malloc((w->nattr + 1) * sizeof(int)); w->aval = malloc((w->nattr + 1) * sizeof(int));
	for (int k = 0; k < w->nattr; k++) { w->atype[k] = attrType[k]; w->aval[k] = attrVal ? attrVal[k] : 0; }
	changed();
	return r->inv.n - 1;
}

/* ---- G6 texture cache and network cache ---- */

/* Encoded images keyed by name and surface: a character's finished textures (PNG), written by
 * ColourEngine.saveColourTexture when its colours are saved, and whatever else the file holds. */
typedef struct { char *key; int surf, len; unsigned char *data; } Img;
static char *cachename;
static Img *cache; static int ncache;

static void cachefree(void)
{
	for (int i = 0; i < ncache; i++) { free(cache[i].key); free(cache[i].data); }
	free(cache); free(cachename);
	cache = NULL; cachename = NULL; ncache = 0;
}

void openCacheDB(const char *dbname_)
{
	char *line = NULL, *f[4], path[8192];
	size_t cap = 0;
	FILE *in;
	fullpath(path, sizeof path, S(dbname_));
	if (cachename && !strcmp(cachename, path)) return;
	cachefree();
	cachename = sdup(path);
	if (!(in = fopen(cachename, "r"))) return;
	while (getline(&line, &cap, in) > 0) {
		if (split(line, f, 3) < 3) continue;
		Img m = { sdup(f[1]), atoi(f[0]), (int)(strlen(f[2]) / 2), NULL };
		m.data = malloc(m.len + 1);
		for (int k = 0; k < m.len; k++) { unsigned v; sscanf(f[2] + 2 * k, "%2x", &v); m.data[k] = v; }
		cache = grow(cache, (ncache + 1) * sizeof(Img));
		cache[ncache++] = m;
	}
	free(line);
	fclose(in);
}

void closeCacheDB(void) { cachefree(); }

static Img *cached(const char *fname, int surface)
{
	for (int i = 0; i < ncache; i++) if (cache[i].surf == surface && !strcmp(cache[i].key, S(fname))) return &cache[i];
	return NULL;
}

int getTextureCacheSize(const char *fname, int surface) { Img *m = cached(fname, surface); return m ? m->len : 0; }

void readTextureCache(const char *fname, int in_size, int surface, unsigned char *tdata)
{
	Img *m = cached(fname, surface);
	if (m && tdata) memcpy(tdata, m->data, in_size < m->len ? (in_size > 0 ? in_size : 0) : m->len);
}

static void cachesave(void)
{
	FILE *o;
	if (!cachename || !(o = fopen(cachename, "w"))) return;
	for (int i = 0; i < ncache; i++) {
		fprintf(o, "%d", cache[i].surf);
		put(o, cache[i].key);
		fputc('\t', o);
		for (int k = 0; k < cache[i].len; k++) fprintf(o, "%02x", cache[i].data[k]);
		fputc('\n', o);
	}
	fclose(o);
}

/* deletes every surface of fname and rewrites the file */
void delFromTextureCache(const char *fname)
{
	int n = 0;
	for (int i = 0; i < ncache; i++)
		if (!strcmp(cache[i].key, S(fname))) { free(cache[i].key); free(cache[i].data); }
		else cache[n++] = cache[i];
	if (n == ncache) return;
	ncache = n;
	cachesave();
}

/* stores in_size bytes of an encoded image as fname's surface (replacing the one it had) and rewrites the file */
void saveTextureCache(const char *fname, int in_size, int surface, const unsigned char *tdata)
{
	Img *m = cached(fname, surface);
	if (!tdata || in_size <= 0) return;
	if (!m) {
		cache = grow(cache, (ncache + 1) * sizeof(Img));
		m = &cache[ncache++];
		*m = (Img){ sdup(fname), surface, 0, NULL };
	}
	free(m->data);
	m->data = malloc(in_size);
	memcpy(m->data, tdata, in_size);
	m->len = in_size;
	cachesave();
}

/* The stand-in keeps no network cache (no function fills one), so there is nothing to erase. */
void deleteNetworkCache(void) { }

/* ---- G7 action-bar slots, per ID: "strikes|foods|potions|spells|skribes|isAKey|iconName|key" ---- */

void beginSlots(void) { need(); batch = 1; }
void commitSlots(void) { batch = 0; if (dirty) save(); }

void saveSlots(int DBID, int slotID, const char *inStr)
{
	if (slotID < 0 || slotID >= NSLOT) return;
	set(&rec(DBID)->slot[slotID], inStr);
	changed();
}

void loadSlots(int DBID, int slotID, char *outStr)
{
	Rec *r = find(DBID);
	out(outStr, 1024, r && slotID >= 0 && slotID < NSLOT ? r->slot[slotID] : "");
}

int getSlotsCount(int DBID)
{
	Rec *r = find(DBID);
	int n = 0;
	for (int k = 0; r && k < NSLOT; k++) n += r->slot[k] != NULL;
	return n;
}

/* ---- G8 portals: activated gate ids and the active portal, per ID ---- */

int isPortalOn(int DBID, int id) { Rec *r = find(DBID); return r && inthas(&r->gates, id); }

void setPortalActive(int DBID, int id, const char *LevelName, const char *spawnPoint)
{
	Rec *r = rec(DBID);
	intadd(&r->gates, id);
	set(&r->plevel, LevelName);
	set(&r->pspawn, spawnPoint);
	changed();
}

void getActivePortal(int DBID, char *LevelName, char *spawnPoint)
{
	Rec *r = find(DBID);
	out(LevelName, 256, r ? r->plevel : "");
	out(spawnPoint, 256, r ? r->pspawn : "");
}

/* ---- G9 spell realms of the ID chosen by setSpell_DBID, and tome pages read ---- */

void setSpell_DBID(int DBID) { spellid = DBID; hasspell = 1; }
void destroy_SpellSystem(void) { hasspell = 0; }

static Realm *ss(const char *realmName, int create)
{
	Rec *r = !hasspell ? NULL : create ? rec(spellid) : find(spellid);
	if (!r || create) return r ? realm(r, realmName) : NULL;
	for (int i = 0; i < r->nrealm; i++) if (!strcmp(r->realm[i].name, S(realmName))) return &r->realm[i];
	return NULL;
}

void ss_setRealmQty(const char *realmName, int inQty) { Realm *m = ss(realmName, 1); if (m) { m->qty = inQty; changed(); } }
int ss_getRealmQty(const char *realmName) { Realm *m = ss(realmName, 0); return m ? m->qty : 0; }
int ss_hasRealm(const char *realmName) { Realm *m = ss(realmName, 0); return m ? m->owned : 0; }
void ss_addRealm(const char *realmName) { Realm *m = ss(realmName, 1); if (m) { m->owned = 1; changed(); } }

void setReadBookPage(int DBID, int page) { intadd(&rec(DBID)->pages, page); changed(); }
int hasReadBookPage(int DBID, int page) { Rec *r = find(DBID); return r && inthas(&r->pages, page); }

/* ---- G10 stored credentials and serial; false = nothing stored ---- */

void saveUserPass(const char *inUsername, const char *inPasswd) { need(); set(&user, inUsername); set(&pass, inPasswd); changed(); }

int getUserNamePasswd(char *inUsername, char *inPasswd)
{
	need();
	out(inUsername, 1024, user); out(inPasswd, 1024, pass);
	return user && *user;
}

void saveSerial(const char *inSerial) { need(); set(&serial, inSerial); changed(); }
int getSerial(char *inSerial) { need(); out(inSerial, 1024, serial); return serial && *serial; }

void saveGP(const char *email, const char *nick, const char *passwd)
{
	need();
	set(&gpmail, email); set(&gpnick, nick); set(&gppass, passwd);
	changed();
}

int getGP(char *email, char *nick, char *passwd)
{
	need();
	out(email, 1024, gpmail); out(nick, 1024, gpnick); out(passwd, 1024, gppass);
	return (gpnick && *gpnick) || (gpmail && *gpmail);
}

/* ---- G16 cloud-save sync time (local) ---- */

void updateLastSyncTime(int64_t inTime) { need(); synctime = inTime; changed(); }
int validateLastSyncTime(int64_t inTime) { need(); return synctime == inTime; }
int isGreaterLastSyncTime(int64_t inTime) { need(); return inTime > synctime; }

/* ---- G19 pixel scaling (TextureResize.cs imports it from UnityKWAS) ---- */

/* Bilinear rescale of Color[] pixels (4 floats RGBA each). Format/format (3 in the only call) do not change the
 * layout: GetPixels always gives 4 floats a pixel. */
void copyToScaling(const float *Data, int Width, int Height, int Format, float *target, int width, int height, int format)
{
	(void)Format; (void)format;
	if (!Data || !target || Width <= 0 || Height <= 0) return;
	for (int y = 0; y < height; y++) {
		float fy = (y + 0.5f) * Height / height - 0.5f;
		if (fy < 0) fy = 0;
		int y0 = (int)fy, y1 = y0 + 1 < Height ? y0 + 1 : y0;
		float ty = fy - y0;
		for (int x = 0; x < width; x++) {
			float fx = (x + 0.5f) * Width / width - 0.5f;
			if (fx < 0) fx = 0;
			int x0 = (int)fx, x1 = x0 + 1 < Width ? x0 + 1 : x0;
			float tx = fx - x0;
			const float *a = Data + (y0 * Width + x0) * 4, *b = Data + (y0 * Width + x1) * 4;
			const float *c = Data + (y1 * Width + x0) * 4, *d = Data + (y1 * Width + x1) * 4;
			for (int k = 0; k < 4; k++)
				target[(y * width + x) * 4 + k] = (a[k] * (1 - tx) + b[k] * tx) * (1 - ty) + (c[k] * (1 - tx) + d[k] * tx) * ty;
		}
	}
}
