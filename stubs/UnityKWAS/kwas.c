/* Stand-in for the KWAS animation engine of the game's native plugin (KWASEngine.cs). It draws nothing: it keeps,
 * per mesh instance, the animation, frame, direction, speed and node rotations, positions and scales, and advances
 * frames with time, so the game logic that waits for an animation's end frame or trigger frames goes on.
 * Missing .kmf/.kaf art is a blank placeholder, and no art is in the project (the real files were packed in
 * stuff.kdf, whose format is not known), so every mesh and animation is one:
 * - a .kmf mesh has the vertices the Unity mesh has, in rest pose, and a node for every name asked for
 *   (getNodeIDX); nodes are identity (rotation 0,0,0,1, position 0, scale 1) until set;
 * - a .kaf animation lasts 2 seconds at 30 frames a second (60 frames, 0..59; the cut-scenes wait for frames up to
 *   59, ogreTutorial.cs:374, Epicbattle2.cs:331), a jump (*jump*.kaf) 0.5 s (15 frames: it ends within the 0.63 s in the
 *   air, where IxleniaControls waits for its last frame to go on to KE_jumproot), and has one trigger at its middle
 *   frame (30, 1 second in; a jump's 7); the idles,
 *   without and with the weapon (root*.kaf, wroot*.kaf: KWASEngine's KE_ANI_IDLE_LOOP is KE_root;
 *   teellaliveTutorial.cs:718 waits for one to come round), loop; every other holds its last frame, as a non-cyclic
 *   KAF does.
 * Called from KWASEngine's worker thread and the main thread: all state is under one mutex. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define FRAMES 60	/* placeholder animation: frames */
#define FPS 30.0	/* placeholder animation: frames per second */
#define JUMPFRAMES 15	/* placeholder jump animation: frames */
#define NODES 256	/* nodes per mesh */

typedef struct { char *name; int nnodes; char *node[NODES]; } mesh_t;
typedef struct { float pos[3], rot[4], scale[3]; } node_t;
typedef struct {
	int used, ani, forward, timed;	/* timed: last is set; the first update after a change only takes the time */
	double pos, last;		/* pos: frames played since the start (kept 0..frames(m)-1); last: ms */
	float speed, base[3];
	node_t node[NODES];
} inst_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static mesh_t *meshes;
static int nmeshes;
static char **anis;
static int nanis;
static inst_t *inst;
static int ninst;

static char *dup(const char *s) { size_t n = strlen(s) + 1; char *d = malloc(n); return d ? memcpy(d, s, n) : NULL; }
static inst_t *get(int i) { return i >= 0 && i < ninst && inst[i].used ? &inst[i] : NULL; }
static node_t *node(int i, int n) { inst_t *m = get(i); return m && n >= 0 && n < NODES ? &m->node[n] : NULL; }
/* Frame shown: backward play runs from the last frame down to 0 (setKAFFrame sets the frames played). */
static const char *base(const inst_t *m) { const char *b = strrchr(anis[m->ani], '/'); return b ? b + 1 : anis[m->ani]; }
static int frames(const inst_t *m) { return m->ani >= 0 && strstr(base(m), "jump") ? JUMPFRAMES : FRAMES; }
static int frame(const inst_t *m) { return m->forward ? (int)m->pos : frames(m) - 1 - (int)m->pos; }
static int cyclic(const inst_t *m) { const char *b = base(m); return strncmp(b, "root", 4) == 0 || strncmp(b, "wroot", 5) == 0; }
static void clamp(inst_t *m) { if (m->pos < 0) m->pos = 0; if (m->pos > frames(m) - 1) m->pos = frames(m) - 1; }

/* LoadMesh / LoadAni: a handle per file name, the same one when it is loaded again; -1 only without a name. */
int LoadMesh(const char *kmfName)
{
	int i;
	if (!kmfName) return -1;
	pthread_mutex_lock(&mu);
	for (i = 0; i < nmeshes && strcmp(meshes[i].name, kmfName); i++);
	if (i == nmeshes) {
		mesh_t *p = realloc(meshes, (nmeshes + 1) * sizeof *p);
		char *s = dup(kmfName);
		if (p) meshes = p;
		if (!p || !s) { free(s); i = -1; }
		else { memset(&meshes[i], 0, sizeof *meshes); meshes[i].name = s; nmeshes++; }
	}
	pthread_mutex_unlock(&mu);
	return i;
}

int LoadAni(const char *kafName)
{
	int i;
	if (!kafName) return -1;
	pthread_mutex_lock(&mu);
	for (i = 0; i < nanis && strcmp(anis[i], kafName); i++);
	if (i == nanis) {
		char **p = realloc(anis, (nanis + 1) * sizeof *p), *s = dup(kafName);
		if (p) anis = p;
		if (!p || !s) { free(s); i = -1; }
		else anis[nanis++] = s;
	}
	pthread_mutex_unlock(&mu);
	return i;
}

/* Node index by name for a mesh type; the placeholder skeleton gets a node for each new name, -1 when full. */
int getNodeIDX(int meshType, const char *nodeName)
{
	int i = -1;
	pthread_mutex_lock(&mu);
	if (nodeName && meshType >= 0 && meshType < nmeshes) {
		mesh_t *t = &meshes[meshType];
		for (i = 0; i < t->nnodes && strcmp(t->node[i], nodeName); i++);
		if (i == t->nnodes) {
			if (i < NODES && (t->node[i] = dup(nodeName))) t->nnodes++;
			else i = -1;
		}
	}
	pthread_mutex_unlock(&mu);
	return i;
}

/* An animated instance of a mesh type, with no animation and identity nodes; -1 for an unknown type. */
int GetMeshIndex(int meshType)
{
	int i = -1, n;
	pthread_mutex_lock(&mu);
	if (meshType >= 0 && meshType < nmeshes) {
		for (i = 0; i < ninst && inst[i].used; i++);
		if (i == ninst) {
			inst_t *p = realloc(inst, (ninst + 16) * sizeof *p);
			if (p) { inst = p; memset(inst + ninst, 0, 16 * sizeof *p); ninst += 16; }
			else i = -1;
		}
		if (i >= 0) {
			inst_t *m = &inst[i];
			memset(m, 0, sizeof *m);
			m->used = 1; m->ani = -1; m->forward = 1; m->speed = 1;
			for (n = 0; n < NODES; n++) m->node[n].rot[3] = m->node[n].scale[0] = m->node[n].scale[1] = m->node[n].scale[2] = 1;
		}
	}
	pthread_mutex_unlock(&mu);
	return i;
}

void ClearMeshIndex(int meshIndex)
{
	pthread_mutex_lock(&mu);
	if (get(meshIndex)) inst[meshIndex].used = 0;
	pthread_mutex_unlock(&mu);
}

/* KWASEngine.OnDisable: the scene's instances go; loaded names keep their handles. */
void clearKAF(void)
{
	int i;
	pthread_mutex_lock(&mu);
	for (i = 0; i < ninst; i++) inst[i].used = 0;
	pthread_mutex_unlock(&mu);
}

/* A new animation starts from its beginning at speed 1 (speeds are set relative to it: teellaTutorial.cs:1125).
 * Blending changes only the pose, which is not drawn. */
void setKAFAni(int meshIndex, int aniIndex, float blendStr, int blendIt, int blendFrame)
{
	inst_t *m;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex)) && aniIndex >= 0 && aniIndex < nanis) {
		m->ani = aniIndex; m->pos = 0; m->timed = 0; m->speed = 1;
	}
	pthread_mutex_unlock(&mu);
}

void setKAFFrame(int meshIndex, int frameNum)
{
	inst_t *m;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex))) { m->pos = frameNum; clamp(m); m->timed = 0; }
	pthread_mutex_unlock(&mu);
}

void setKAFForward(int meshIndex, int playForward)
{
	inst_t *m;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex))) m->forward = playForward != 0;
	pthread_mutex_unlock(&mu);
}

/* Speed is a multiplier of the animation's own rate, 1 when it starts. */
float getAniSpeed(int meshIndex)
{
	inst_t *m;
	float s;
	pthread_mutex_lock(&mu);
	s = (m = get(meshIndex)) ? m->speed : 0;
	pthread_mutex_unlock(&mu);
	return s;
}

void setAniSpeed(int meshIndex, float speed)
{
	inst_t *m;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex))) m->speed = speed;
	pthread_mutex_unlock(&mu);
}

/* Seconds the current animation plays at its speed (httpMaster.cs:2355 adds 0.1 s to it). */
float getAniDuration(int meshIndex)
{
	inst_t *m;
	float d = 0;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex)) && m->ani >= 0) d = (float)(frames(m) / FPS / (m->speed > 0 ? m->speed : 1));
	pthread_mutex_unlock(&mu);
	return d;
}

/* Triggers of the current animation, numbered from 0 (KWASAnimate.fireTriggers, spells.cs:1008). */
int getTriggerAniCount(int meshIndex)
{
	int n;
	pthread_mutex_lock(&mu);
	n = get(meshIndex) && inst[meshIndex].ani >= 0;
	pthread_mutex_unlock(&mu);
	return n;
}

int getTriggerFrame(int meshIndex, int triggerNum)
{
	int f;
	pthread_mutex_lock(&mu);
	f = get(meshIndex) && inst[meshIndex].ani >= 0 && triggerNum == 0 ? frames(&inst[meshIndex]) / 2 : 0;
	pthread_mutex_unlock(&mu);
	return f;
}

/* Seconds from the animation's start to the trigger: KWASAnimate.aniTrigger1 waits that long (WaitForSeconds). */
float getTriggerFrameTime(int meshIndex, int triggerNum)
{
	inst_t *m;
	float t = 0;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex)) && m->ani >= 0 && triggerNum == 0) t = (float)(frames(m) / 2 / FPS / (m->speed > 0 ? m->speed : 1));
	pthread_mutex_unlock(&mu);
	return t;
}

/* Advance to inTime (ms, Time.time*1000) and write the frame shown and the end frame (the frame count: the last
 * frame is endFrame-1, which the callers wait for: KWASAnimate.IsHit, spells.cs:1022). Time that goes back (after
 * ForceAniMesh's look-ahead) advances nothing. Invalid or idle instances get 0 and 0, since the worker reuses one
 * pair of buffers for all meshes. No vertices are written: the vertex count is not passed, and the placeholder mesh
 * in rest pose is the Unity mesh's own vertices and normals, which the caller's buffers already hold. */
int updateAni(int meshType, int meshIndex, float inTime, int *frameNum, int *endFrame, float *verts, float *norms)
{
	inst_t *m;
	int f = 0, n = 0, changed = 0;
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex)) && m->ani >= 0) {
		int old = frame(m);
		if (m->timed && inTime > m->last) m->pos += (inTime - m->last) * FPS / 1000 * m->speed;
		while (cyclic(m) && m->pos >= frames(m)) m->pos -= frames(m);
		if (!cyclic(m)) clamp(m);	/* a loop wraps: only a held animation stops at its last frame */
		changed = !m->timed || frame(m) != old;
		m->timed = 1; m->last = inTime;
		f = frame(m); n = frames(m);
	}
	pthread_mutex_unlock(&mu);
	if (frameNum) *frameNum = f;
	if (endFrame) *endFrame = n;
	return changed;
}

/* Nodes: rot is a Quaternion (x, y, z, w), pos and scale a Vector3. */
void setNodeInfo(int meshIndex, int nodeNum, const float *rot)
{
	node_t *d;
	pthread_mutex_lock(&mu);
	if (rot && (d = node(meshIndex, nodeNum))) memcpy(d->rot, rot, sizeof d->rot);
	pthread_mutex_unlock(&mu);
}

void setNodeInfoScale(int meshIndex, int nodeNum, const float *scale)
{
	node_t *d;
	pthread_mutex_lock(&mu);
	if (scale && (d = node(meshIndex, nodeNum))) memcpy(d->scale, scale, sizeof d->scale);
	pthread_mutex_unlock(&mu);
}

/* Unknown instances or nodes read as identity, so a mount is never given a zero quaternion. */
void getNodeInfo(int meshIndex, int nodeNum, float *pos, float *rot)
{
	static const node_t id = { { 0, 0, 0 }, { 0, 0, 0, 1 }, { 1, 1, 1 } };
	node_t d, *n;
	pthread_mutex_lock(&mu);
	d = (n = node(meshIndex, nodeNum)) ? *n : id;
	pthread_mutex_unlock(&mu);
	if (pos) memcpy(pos, d.pos, sizeof d.pos);
	if (rot) memcpy(rot, d.rot, sizeof d.rot);
}

void setNodeBasePos(int meshIndex, const float *pos)
{
	inst_t *m;
	pthread_mutex_lock(&mu);
	if (pos && (m = get(meshIndex))) memcpy(m->base, pos, sizeof m->base);
	pthread_mutex_unlock(&mu);
}

void getNodeBasePos(int meshIndex, float *pos)
{
	inst_t *m;
	float b[3] = { 0, 0, 0 };
	pthread_mutex_lock(&mu);
	if ((m = get(meshIndex))) memcpy(b, m->base, sizeof b);
	pthread_mutex_unlock(&mu);
	if (pos) memcpy(pos, b, sizeof b);
}

/* Ragdoll poses (KWASAnimate.updateDoll, KWASAni.FixedUpdate) become the nodes' positions and rotations. */
static void setPose(int meshIndex, int nodeNum, const float *pos, const float *rot)
{
	node_t *d;
	pthread_mutex_lock(&mu);
	if ((d = node(meshIndex, nodeNum))) {
		if (pos) memcpy(d->pos, pos, sizeof d->pos);
		if (rot) memcpy(d->rot, rot, sizeof d->rot);
	}
	pthread_mutex_unlock(&mu);
}

void setCurrentNodes(int meshType, int meshIndex, int nodeNum, const float *pos, const float *rot) { setPose(meshIndex, nodeNum, pos, rot); }
void setRagDollNodes(int meshType, int meshIndex, int nodeNum, const float *pos, const float *rot) { setPose(meshIndex, nodeNum, pos, rot); }

/* Skinning to the ragdoll writes no vertices, for the reason given at updateAni. */
void updateRagDollNodes(int meshType, int meshIndex, float *verts, float *norms) {}

/* The asset archive stuff.kdf: no art is read from it (its format is not known); the placeholders need nothing. */
void openDBFS(const char *dbname) {}
void closeDBFS(void) {}
