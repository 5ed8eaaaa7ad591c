/* Stand-in for the game's servers and sign-in services (web backend, patcher and news, quests, lobby, GameSpy
 * transport, presence, account and cloud save), which are not rebuilt, and for the licence server, which always
 * refuses. No network connection is ever opened: every request ends the way the C# handles an unreachable server. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define API __attribute__((visibility("default")))

/* Copy s into a caller's StringBuilder buffer of cap characters (+1 for the NUL). */
static void put(char *out, size_t cap, const char *s)
{
	size_t n = strlen(s);
	if (!out) return;
	if (n > cap) n = cap;
	memcpy(out, s, n);
	out[n] = 0;
}

/* ---- G11 KHTTP client: the client itself does nothing; no proxy is ever used. ---- */
API void khttpInit(void) {}
API void khttpQuit(void) {}
API void khttpSetServerType(int serverType) {}
API int khttpSetProxy(const char *server, int port) { return 0; }
API void khttpClearProxy(void) {}

/* ---- G11 Licence server: no KMF key is ever granted, so the models wait (IxleniaSelect.hasKMFKey,
 * GameSpyAccount.FixedUpdate, KWASAni.Start). The key request (IxleniaSelect.sendKeyRequest: khttpUIDSend, or
 * khttpKMFSend once a UID is had, which never happens) and every registration are refused with "regError|serialnum",
 * which IxleniaSelect.FixedUpdate [KWASAssets_dev]:453-466 shows as "Serial Number is invalid" in the registration
 * window. The refusal is the only reply there ever is; each request's is handed out once by khttpHasData and read
 * with khttpGetDataSize/khttpGetData. ---- */
static const char refusal[] = "regError|serialnum";
enum { REFUSAL_IDX = 1 };
static int reply;	/* the refusal: 0 none, 1 waiting for khttpHasData, 2 handed out until khttpCleanUp */

API int khttpHasKMFKey(void) { return 0; }
API int khttpHasRecievedKMFKey(void) { return 0; }
API void khttpClearKMFKey(void) {}
API int khttpREGSend(const char *username, const char *passwd, const char *serialNum, const char *email)
{
	reply = 1;
	return REFUSAL_IDX;
}
API void khttpKMFSend(const char *username, const char *passwd, const char *serialNum) { reply = 1; }
API int khttpUIDSend(const char *username, const char *passwd, const char *serialNum, const char *levelname,
	int gametype, int mapType, int modeType, const char *roomPass) { return khttpREGSend(0, 0, 0, 0); }

/* ---- G11 Request polling: every request is complete; Think counts the unread refusal (the only work there is);
 * HasData gives it once, then -1; other indices have size -1, so GameSpy.getData returns "". ---- */
API int khttpThink(void) { return reply == 1; }
API void khttpCleanUp(void) { if (reply == 2) reply = 0; }
API int khttpIsComplete(int index) { return 1; }
API int khttpHasData(void)
{
	if (reply != 1) return -1;
	reply = 2;
	return REFUSAL_IDX;
}
API int khttpGetDataSize(int index) { return index == REFUSAL_IDX && reply ? (int)sizeof refusal : -1; }
/* The caller's capacity is khttpGetDataSize (the text and its NUL) or 1024. */
API void khttpGetData(int index, char *outStr) { put(outStr, 1023, index == REFUSAL_IDX && reply ? refusal : ""); }
API int khttpGetImageSize(int index) { return 0; }
API void khttpGetImage(int index, void *imageData, int *outWidth, int *outHeight)
{
	if (outWidth) *outWidth = 0;
	if (outHeight) *outHeight = 0;
}

/* ---- G11 Request starters: -1 = the request failed; callers skip (news, quests) or keep waiting for a reply
 * (lobby, mobs) until httpMaster's time-out drops the connection. ---- */
API int khttpGetNews(void) { return -1; }
API int khttpGetQuest(const char *inPath) { return -1; }
API int khttpGetVersion(void) { return -1; }
API void khttpGetVersionInfo(int index, char *outStr) { put(outStr, 0, ""); }
API int khttpWho(int uid, int instance_id) { return -1; }
API int khttpZoneList(int uid, int instance_id, int gametype) { return -1; }
API int khttpJoin(int uid, int instance_id, int join_id) { return -1; }
API int khttpTeam(int uid, int instance_id, int joinerUID) { return -1; }
API int khttpTeamVal(int uid) { return -1; }
API int khttpMobControl(int uid, int instance_id) { return -1; }
API int khttpGetMob(int uid, int instance_id) { return -1; }
API int khttpDelMob(int uid, int instance_id, int mobIdx) { return -1; }
API int khttpUIDDel(int uid, int instance_id) { return -1; }
API int khttpSendGetSurface(int uid) { return -1; }
API int khttpSendInfo(void) { return -1; }
API int khttpSendSurfaces(int uid, int maxSurface, const int *surfaces, const float *colours) { return -1; }

/* ---- G11 Batched records: dropped (khttpSendInfo never sends them). ---- */
API void khttpStoreGamePack(int i, int uid, int instance_id, const char *type, int tuid, const char *iconname,
	const char *msg, float health, float mana, float stam, const char *mobtype, float deltatime) {}
API void khttpStoreMobSpawners(int i, int uid, int instance_id, int mobIdx, const char *spawnerName,
	const float *spawnerPos, int spawnTypeIdx, const char *spawnerType, int spawnerQty) {}

/* ---- G12 Patcher: the patch list request fails (-1), so patcher.getPatcher sets patcherChecked and shows Play;
 * no file is ever downloaded, so the file operations have nothing to do and touch no file. ---- */
API int khttpGetPatcher(const char *version, const char *OStype) { return -1; }
API void khttpGetPatcherInfo(int index, char *outStr) { put(outStr, 0, ""); }
API int khttpGetPatcherFile(const char *fileName) { return -1; }
API int khttpSavePatcherFile(int index, const char *fileName) { return 0; }
API int khttpUnBZipPatcherFile(const char *fileName) { return 0; }
API int khttpPatcherBytesReceived(void) { return 0; }
API int khttpPatcherTotalSize(void) { return 0; }
API void patchRename(const char *from, const char *to, const char *old) {}
API void patchNRestart(const char *inPath) {}
API void WindowsRemoveOld(const char *inPath) {}

/* ---- G13 GT2 transport: Init and Connect fail (0), so GameSpy.gt2Connect never marks it connected; nothing is
 * ever received (-1). ---- */
API int kgt2Init(void) { return 0; }
API int kgt2Connect(void) { return 0; }
API void kgt2Think(void) {}
API void kgt2Close(void) {}
API void kgt2SendInfo(void) {}
API void kgt2StoreInfo(int i, const char *type, const char *prefab, const char *myname, int instance_id, int uid,
	const float *pos, const float *rot, int ani, float horzKey, float vertKey, float mSpeed, float vSpeed, int jump,
	int didLand, int weapon, int isRunning, int isFireing, int isBlocking, const char *isCombatMagic, float timeDelta) {}
API void kgt2StoreClient(int i, int uid, int instance_id, const char *packet) {}
API void kgt2StoreGamePack(int i, int uid, int instance_id, const char *type, int tuid, const char *iconname,
	const char *msg, float health, float mana, float stam, const char *mobtype, float deltatime) {}
API int kgt2HasData(void) { return -1; }
API int kgt2GetDataSize(int i) { return -1; }
API void kgt2GetData(int i, char *outStr) { put(outStr, 0, ""); }
API void kgt2Send(const char *inData, int inLen) {}

/* ---- G14 GP presence: InitThink -1, which comrade.FixedUpdate logs as "GSI Back End Unavailable" and stops
 * polling. ---- */
API void GP_Init(void) {}
API int GP_InitThink(void) { return -1; }
API int GP_Connect(const char *nick, const char *email, const char *passwd) { return 0; }
API void GP_ProcessConn(void) {}
API void GP_GetBuddyList(void) {}
API void GP_Disconnect(void) {}

/* ---- G15 Account: InitThink -1, which GameSpyAccount.FixedUpdate logs as "GSI Back End Unavailable" and ends the
 * attempt (the login window stays with its Cancel); every other call fails (0, the C# tests == 1). ---- */
API void Account_Init(void) {}
API int Account_InitThink(void) { return -1; }
API int Account_GPInit(void) { return 0; }
API int Account_IsUserValid(const char *nick, const char *email, const char *passwd) { return 0; }
API int Account_IsEmailValid(const char *email) { return 0; }
API int Account_GetNicks(const char *email, const char *passwd, const char *nick) { return 0; }
API int Account_NewAccount(const char *email, const char *passwd, const char *nick) { return 0; }
API int Account_UniqueNick(const char *email, const char *passwd, const char *nick, const char *unick) { return 0; }
API int Account_GPGetUniqueNick(char *outNick) { put(outNick, 0, ""); return 0; }
API void Account_DisConnect(void) {}
API void Account_Shutdown(void) {}

/* ---- G16 SAKE (online part): Sake.Start calls Init when a GameSpy account is stored; InitThink 3 =
 * SAKEStartupResult_NOT_AVAILABLE, which Sake.FixedUpdate logs and then finishes (allDone); nothing is ever
 * returned, posted or transferred. ---- */
API void SAKE_Init(void) {}
API int SAKE_InitThink(void) { return 3; }
API void SAKE_Shutdown(void) {}
API void ksakeLogin(const char *nick, const char *email, const char *passwd) {}
API int ksakeThink(void) { return 0; }
API int ksakeGHTTPThink(void) { return 0; }
API void ksakeGHTTPCleanUp(void) {}
API int ksakePostObjects(void) { return 0; }
API int ksakePostTotalObjects(void) { return 0; }
API int ksakeHasInfo(void) { return 0; }
API int ksakeHasInfoReturned(void) { return 0; }
API void ksakeGetIxleniasInfo(void) {}
API void ksakeUploadIxlenias(void) {}
API void ksakeDownloadIxlenias(void) {}
API void ksakeCreate(int kUID, const char *ixleniaName, const char *mtype, int XP) {}
API void ksakeUpdate(int kUID, const char *ixleniaName, const char *mtype, int XP) {}
API void ksakeReadIxleniasInfo(int *kUID, char *kname, char *mtype, int *XP, int64_t *dateAndTime)
{
	if (kUID) *kUID = 0;
	if (XP) *XP = 0;
	if (dateAndTime) *dateAndTime = 0;
	put(kname, 0, "");
	put(mtype, 0, "");
}

/* ---- G17 Game board: a real local table of lobby rows (empty, since no server sends "zones|"); IDs come back
 * sorted by GameBoard's column (0 room type, 1 map name, 2 map type, 3 players, 4 mode, 5 last column). ---- */
typedef struct { int id, roomType, mapType, num, mode; char map[1024], last[1024]; } GameRow;
static GameRow *rows;
static int nRows, capRows, sortCol;

static GameRow *findRow(int id)
{
	for (int i = 0; i < nRows; i++) if (rows[i].id == id) return &rows[i];
	return NULL;
}
static int cmpRows(const void *pa, const void *pb)
{
	const GameRow *a = *(const GameRow *const *)pa, *b = *(const GameRow *const *)pb;
	int c = 0;
	switch (sortCol) {
	case 0: c = (a->roomType > b->roomType) - (a->roomType < b->roomType); break;
	case 1: c = strcmp(a->map, b->map); break;
	case 2: c = (a->mapType > b->mapType) - (a->mapType < b->mapType); break;
	case 3: c = (a->num > b->num) - (a->num < b->num); break;
	case 4: c = (a->mode > b->mode) - (a->mode < b->mode); break;
	case 5: c = strcmp(a->last, b->last); break;
	}
	return c ? c : (a->id > b->id) - (a->id < b->id);
}

API int GL_Count(void) { return nRows; }
API void GL_clearGameInfo(void) { nRows = 0; }
API void GL_setGameInfo(int gameID, int roomType, const char *mapName, int mapType, int numIxlenias, int modeType,
	const char *lastCol)
{
	GameRow *r = findRow(gameID);
	if (!r) {
		if (nRows == capRows) {
			int nc = capRows ? capRows * 2 : 16;
			GameRow *nr = realloc(rows, (size_t)nc * sizeof *nr);
			if (!nr) return;
			rows = nr;
			capRows = nc;
		}
		r = &rows[nRows++];
	}
	r->id = gameID; r->roomType = roomType; r->mapType = mapType; r->num = numIxlenias; r->mode = modeType;
	put(r->map, sizeof r->map - 1, mapName ? mapName : "");
	put(r->last, sizeof r->last - 1, lastCol ? lastCol : "");
}
/* gameIDs holds GL_Count() ints. */
API void GL_getGameIDs(int *gameIDs, int colToSortBy)
{
	GameRow **order;
	if (!gameIDs || nRows == 0 || !(order = malloc((size_t)nRows * sizeof *order))) return;
	for (int i = 0; i < nRows; i++) order[i] = &rows[i];
	sortCol = colToSortBy;
	qsort(order, (size_t)nRows, sizeof *order, cmpRows);
	for (int i = 0; i < nRows; i++) gameIDs[i] = order[i]->id;
	free(order);
}
/* Four int[1] buffers and two StringBuilders of capacity 1024; an unknown ID gives zeros and "". */
API void GL_getGameInfo(int gameID, int *roomType, char *mapName, int *mapType, int *numIxlenias, int *modeType,
	char *lastCol)
{
	GameRow *r = findRow(gameID);
	if (roomType) *roomType = r ? r->roomType : 0;
	if (mapType) *mapType = r ? r->mapType : 0;
	if (numIxlenias) *numIxlenias = r ? r->num : 0;
	if (modeType) *modeType = r ? r->mode : 0;
	put(mapName, 1023, r ? r->map : "");
	put(lastCol, 1023, r ? r->last : "");
}
