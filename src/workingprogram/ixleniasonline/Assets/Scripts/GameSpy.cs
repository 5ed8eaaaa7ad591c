/*
 * Wraps the native "UnityKWAS" library behind one Unity component, reached through the static net
 * property, so game code can make HTTP-style requests for patches, news, quests, versions, login
 * and registration. It also wraps a second channel (the kgt2 calls) for sending and receiving
 * realtime game packets. Request methods mostly return or discard the native int, and results are
 * read back later by index into StringBuilder or byte buffers. Awake stores the instance and
 * restarts the native session. Update pumps khttpThink every frame and pumps kgt2Think only after
 * gt2Connect has succeeded.
 */
using UnityEngine;
using System;
using System.Text;
using System.Runtime.InteropServices;

public class GameSpy : MonoBehaviour
{
    /// <summary>
    /// The explicit values matter because serverType casts them to int before passing them to the
    /// native side.
    /// </summary>
    public enum KHTTPServer { AUTH = 0, GAME2 = 1, GAME3 = 2 };

    /// <summary>
    /// Set in Awake with no check, so if two of these components wake, the last one wins.
    /// </summary>
    private static GameSpy instance;
    /// <summary>
    /// Becomes true only when kgt2Init and kgt2Connect both return 1, and gt2Close clears it. It
    /// gates kgt2Think in Update and stops gt2Connect from initialising twice.
    /// </summary>
    private bool kgt2Connected = false;

    #region Winsock
    /// <summary>
    /// Every extern below binds to the same native library, and strings use the default ANSI
    /// marshalling.
    /// </summary>
    [DllImport("UnityKWAS")] private static extern bool khttpSetProxy(string server, int port);
    [DllImport("UnityKWAS")] private static extern void khttpClearProxy();
    #endregion

    #region khttp functions..
    [DllImport("UnityKWAS")] private static extern int khttpGetPatcher(string version, string OStype);
    [DllImport("UnityKWAS")] private static extern void khttpGetPatcherInfo(int index, StringBuilder outStr);
    [DllImport("UnityKWAS")] private static extern int khttpGetPatcherFile(string fileName);
    [DllImport("UnityKWAS")] private static extern int khttpSavePatcherFile(int index, string fileName);

    [DllImport("UnityKWAS")] private static extern void khttpInit();
    [DllImport("UnityKWAS")] private static extern int khttpIsComplete(int index);
    [DllImport("UnityKWAS")] private static extern int khttpThink();
    [DllImport("UnityKWAS")] private static extern void khttpCleanUp();
    [DllImport("UnityKWAS")] private static extern void khttpQuit();

    [DllImport("UnityKWAS")] private static extern void khttpSetServerType(int serverType);
    [DllImport("UnityKWAS")] private static extern void khttpClearKMFKey();

    [DllImport("UnityKWAS")] private static extern int khttpGetImageSize(int index);
    /// <summary>
    /// imageData must point to at least khttpGetImageSize(index) bytes, and getImageBytes allocates
    /// exactly that many.
    /// </summary>
    [DllImport("UnityKWAS")] private static extern void khttpGetImage(int index, IntPtr imageData, out int outWidth, out int outHeight);

    [DllImport("UnityKWAS")] private static extern int khttpGetQuest(string inPath);
    [DllImport("UnityKWAS")] private static extern int khttpGetNews();

    [DllImport("UnityKWAS")] private static extern int khttpGetVersion();
    [DllImport("UnityKWAS")] private static extern void khttpGetVersionInfo(int index, StringBuilder outStr);
    [DllImport("UnityKWAS")] private static extern void khttpKMFSend(string username, string passwd, string serialNum);
    [DllImport("UnityKWAS")] private static extern int khttpUIDSend(string username, string passwd, string serialNum, string levelname, int gametype, int mapType, int modeType, string roomPass);
    [DllImport("UnityKWAS")] private static extern int khttpREGSend(string username, string passwd, string serialNum, string email);
    [DllImport("UnityKWAS")] private static extern int khttpHasData();
    [DllImport("UnityKWAS")] private static extern int khttpGetDataSize(int index);
    /// <summary>
    /// The native call writes into outStr, so the caller's StringBuilder capacity bounds how much
    /// text comes back.
    /// </summary>
    [DllImport("UnityKWAS")] private static extern void khttpGetData(int index, StringBuilder outStr);
    #endregion

    #region kgt2 functions

    [DllImport("UnityKWAS")] private static extern int kgt2Init();
    [DllImport("UnityKWAS")] private static extern int kgt2Connect();
    [DllImport("UnityKWAS")] private static extern void kgt2Think();
    [DllImport("UnityKWAS")] private static extern void kgt2Close();


    [DllImport("UnityKWAS")] private static extern void kgt2SendInfo();
    /// <summary>
    /// The Vector3 and Quaternion arrays are blittable structs, so they marshal as flat float
    /// arrays.
    /// </summary>
    [DllImport("UnityKWAS")] private static extern void kgt2StoreInfo(int i, string type, string prefab, string myname, int instance_id, int uid, Vector3[] pos, Quaternion[] rot, int ani, float horzKey, float vertKey, float mSpeed, float vSpeed, int jump, int didLand, int weapon, int isRunning, int isFireing, int isBlocking, string isCombatMagic, float timeDelta);
    [DllImport("UnityKWAS")] private static extern void kgt2StoreClient(int i, int uid, int instance_id, string packet);
    [DllImport("UnityKWAS")] private static extern void kgt2StoreGamePack(int i, int uid, int instance_id, string type, int tuid, string iconname, string msg, float health, float mana, float stam, string mobtype, float deltatime);

    [DllImport("UnityKWAS")] private static extern int kgt2HasData();
    [DllImport("UnityKWAS")] private static extern int kgt2GetDataSize(int i);
    [DllImport("UnityKWAS")] private static extern void kgt2GetData(int i, StringBuilder outStr);

    [DllImport("UnityKWAS")] private static extern void kgt2Send(string inData, int inLen);
    #endregion

    #region khttp peer to peer functions..
    [DllImport("UnityKWAS")] private static extern int khttpWho(int uid, int instance_id);
    [DllImport("UnityKWAS")] private static extern int khttpZoneList(int uid, int instance_id, int gametype);
    [DllImport("UnityKWAS")] private static extern int khttpJoin(int uid, int instance_id, int join_id);
    [DllImport("UnityKWAS")] private static extern int khttpTeam(int uid, int instance_id, int joinerUID);
    [DllImport("UnityKWAS")] private static extern int khttpTeamVal(int uid);
    [DllImport("UnityKWAS")] private static extern int khttpMobControl(int uid, int instance_id);
    [DllImport("UnityKWAS")] private static extern int khttpGetMob(int uid, int instance_id);
    [DllImport("UnityKWAS")] private static extern int khttpDelMob(int uid, int instance_id, int mobIdx);
    [DllImport("UnityKWAS")] private static extern int khttpUIDDel(int uid, int instance_id);
    [DllImport("UnityKWAS")] private static extern int khttpSendGetSurface(int uid);
    [DllImport("UnityKWAS")] private static extern int khttpSendInfo();
    [DllImport("UnityKWAS")] private static extern void khttpStoreInfo(int i, string type, string prefab, string myname, int instance_id, int uid, Vector3[] pos, Quaternion[] rot, int ani, float horzKey, float vertKey, float mSpeed, float vSpeed, int jump, int didLand, int weapon, int isRunning, int isFireing, int isBlocking, string isCombatMagic, float timeDelta);
    [DllImport("UnityKWAS")] private static extern int khttpSendSurfaces(int uid, int maxSurface, int[] surfaces, Vector4[] colours);
    [DllImport("UnityKWAS")] private static extern void khttpStoreGamePack(int i, int uid, int instance_id, string type, int tuid, string iconname, string msg, float health, float mana, float stam, string mobtype, float deltatime);
    [DllImport("UnityKWAS")] private static extern void khttpStoreMobSpawners(int i, int uid, int instance_id, int mobIdx, string spawnerName, Vector3[] spawnerPos, int spawnTypeIdx, string spawnerType, int spawnerQty);
    [DllImport("UnityKWAS")] private static extern void khttpStoreClient(int i, int uid, int instance_id, string packet);
    #endregion


    /// <summary>
    /// Calling resetConnection here quits any earlier native session before initialising a new one.
    /// </summary>
    private void Awake()
    {
        instance = this;
        resetConnection();
    }
    /// <summary>
    /// Logs an error when no instance has woken yet but still returns null, so callers must not
    /// assume a value.
    /// </summary>
    public static GameSpy net
    {
        get
        {
            if (instance == null)
            {
                Debug.LogError("Attempt to access MonoBehaviour singleton before Start or without singleton being attached.");
            }
            return instance;
        }
    }
    public bool setProxy(string server, int port)
    {
        return khttpSetProxy(server, port);
    }
    public void clearProxy()
    {
        khttpClearProxy();
    }
    public int getPatcher(string version, string OStype)
    {
        return khttpGetPatcher(version, OStype);
    }
    /// <summary>
    /// Reads the patcher text for an index into a fixed 8192-character buffer.
    /// </summary>
    public string getPatcherString(int index)
    {
        StringBuilder sb = new StringBuilder(8192);
        khttpGetPatcherInfo(index, sb);
        return (sb.ToString());
    }
    public int downloadPatchFile(string fileName)
    {
        return (khttpGetPatcherFile(fileName));
    }
    /// <summary>
    /// Only a native result of exactly 1 counts as success, so 0, -1 or any other value returns
    /// false.
    /// </summary>
    public bool savePatchFile(int index, string fileName)
    {
        if (khttpSavePatcherFile(index, fileName) == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    // Update is called once per frame
    void Update()
    {
        // A zero from khttpThink triggers khttpCleanUp in the same frame.
        if (khttpThink() == 0)
        {
            khttpCleanUp();
        }
        if (kgt2Connected)
        {
            kgt2Think();
        }
    }
    /// <summary>
    /// Blocks the calling thread for about 500 ms, ten pumps 50 ms apart, to let pending requests
    /// advance without relying on Update.
    /// </summary>
    public void Thinking()
    {
        for (int n = 0; n < 10; n++)
        {
            if (khttpThink() == 0)
            {
                khttpCleanUp();
            }
            System.Threading.Thread.Sleep(50);
        }
    }
    /// <summary>
    /// Pumps the same way as Thinking, then calls khttpQuit once the ten passes are done.
    /// </summary>
    public void Quiting()
    {
        for (int n = 0; n < 10; n++)
        {
            if (khttpThink() == 0)
            {
                khttpCleanUp();
            }
            System.Threading.Thread.Sleep(50);
        }
        khttpQuit();
    }
    /// <summary>
    /// Unity calls OnApplicationQuit before OnDisable, so the key is cleared before OnDisable runs
    /// khttpQuit.
    /// </summary>
    void OnApplicationQuit()
    {
        khttpClearKMFKey();
    }
    void OnDisable()
    {
        khttpQuit();
    }
    /// <summary>
    /// Quitting first means repeated calls, including the one in Awake, leave a single freshly
    /// initialised session.
    /// </summary>
    public void resetConnection()
    {
        khttpQuit();
        khttpInit();
    }
    public void serverType(KHTTPServer inType)
    {
        khttpSetServerType((int)inType);
    }

    /// <summary>
    /// Any nonzero native result, negative values included, counts as complete.
    /// </summary>
    public bool IsComplete(int index)
    {
        if (khttpIsComplete(index) == 0)
        {
            // not completed
            return false;
        }
        else
        {
            // completed
            return true;
        }
    }
    /// <summary>
    /// Returns null with width and height 0 when the reported size is 0 or less. Otherwise it
    /// allocates exactly that many bytes, for example 4096 for a reported size of 4096. It pins the
    /// array so the garbage collector cannot move it while native code writes through the raw
    /// pointer, then frees the pin.
    /// </summary>
    public byte[] getImageBytes(int index, out int outWidth, out int outHeight)
    {
        outHeight = 0;
        outWidth = 0;
        int inSize = khttpGetImageSize(index);
        if (inSize > 0)
        {
            int w = 0;
            int h = 0;
            byte[] imageData = new byte[inSize];
            GCHandle pinnedArray = GCHandle.Alloc(imageData, GCHandleType.Pinned);
            IntPtr pointer = pinnedArray.AddrOfPinnedObject();
            khttpGetImage(index, pointer, out w, out h);
            pinnedArray.Free();
            outWidth = w;
            outHeight = h;
            return (imageData);
        }
        else
        {
            return null;
        }
    }
    public int getQuest(string pathToGet)
    {
        return (khttpGetQuest(pathToGet));
    }
    public int getNews()
    {
        return (khttpGetNews());
    }

    public int getVersion()
    {
        return (khttpGetVersion());
    }
    public string getVersionString(int index)
    {
        StringBuilder sb = new StringBuilder(1024);

        khttpGetVersionInfo(index, sb);
        return (sb.ToString());
    }
    public void authKMF(string username, string passwd, string serialNum)
    {
        khttpKMFSend(username, passwd, serialNum);
    }
    /// <summary>
    /// The GameBoard enums are passed as their int values, and the native return value is
    /// discarded.
    /// </summary>
    public void auth(string username, string passwd, string serialNum, string levelname, GameBoard.GAMETYPES gametype, GameBoard.MAPTYPES mapType, GameBoard.MODETYPES modeType, string roomPass)
    {
        khttpUIDSend(username, passwd, serialNum, levelname, (int)gametype, (int)mapType, (int)modeType, roomPass);
    }
    public void register(string username, string passwd, string serialNum, string email)
    {
        khttpREGSend(username, passwd, serialNum, email);
    }

    public int hasData()
    {
        return (khttpHasData());
    }
    /// <summary>
    /// A size of -1 or below yields an empty string without fetching. A size of 0 or 1 becomes a
    /// 1024-character buffer, while a size of 500 gives a buffer of 500.
    /// </summary>
    public string getData(int index)
    {
        int inSize = khttpGetDataSize(index);
        string dataString = "";
        if (inSize > -1)
        {
            // very simple buffer overflow protection.
            if (inSize <= 1)
            {
                inSize = 1024;
            }

            StringBuilder sb = new StringBuilder(inSize);
            khttpGetData(index, sb);
            dataString = sb.ToString();
        }
        return (dataString);
    }

    /// <summary>
    /// Null, empty and one-character packets are dropped, and the length sent is the string's
    /// character count.
    /// </summary>
    public void gt2Send(string packet)
    {
        if (packet != null && packet.Length > 1)
        {
            kgt2Send(packet, packet.Length);
        }
    }
    /// <summary>
    /// The &amp;&amp; short-circuits: when already connected nothing native runs, and kgt2Connect
    /// runs only if kgt2Init returned 1.
    /// </summary>
    public void gt2Connect()
    {
        if (!kgt2Connected && kgt2Init() == 1 && kgt2Connect() == 1)
        {
            kgt2Connected = true;
        }
    }

    /// <summary>
    /// Closes unconditionally and clears the flag, so Update stops calling kgt2Think.
    /// </summary>
    public void gt2Close()
    {
        kgt2Close();
        kgt2Connected = false;
    }
    public void gt2StoreInfo(int i, string type, string prefab, string myname, int instance_id, int uid, Vector3[] pos, Quaternion[] rot, int ani, float horzKey, float vertKey, float mSpeed, float vSpeed, int jump, int didLand, int weapon, int isRunning, int isFireing, int isBlocking, string isCombatMagic, float timeDelta)
    {
        kgt2StoreInfo(i, type, prefab, myname, instance_id, uid, pos, rot, ani, horzKey, vertKey, mSpeed, vSpeed, jump, didLand, weapon, isRunning, isFireing, isBlocking, isCombatMagic, timeDelta);
    }

    public void gt2StoreClient(int i, int uid, int instance_id, string packet)
    {
        kgt2StoreClient(i, uid, instance_id, packet);
    }
    public void gt2StoreGame(int i, int uid, int instance_id, string type, int tuid, string iconname, string msg, float health, float mana, float stam, string mobtype, float deltatime)
    {
        kgt2StoreGamePack(i, uid, instance_id, type, tuid, iconname, msg, health, mana, stam, mobtype, deltatime);
    }
    public void gt2SendInfo()
    {
        kgt2SendInfo();
    }

    public int gt2HasData()
    {
        return (kgt2HasData());
    }
    /// <summary>
    /// Uses the same sizing as getData: -1 or below returns an empty string, and 0 or 1 becomes a
    /// 1024-character buffer.
    /// </summary>
    public string gt2GetData(int index)
    {
        int inSize = kgt2GetDataSize(index);
        string dataString = "";
        if (inSize > -1)
        {
            // very simple buffer overflow protection.
            if (inSize <= 1)
            {
                inSize = 1024;
            }

            StringBuilder sb = new StringBuilder(inSize);
            kgt2GetData(index, sb);
            dataString = sb.ToString();
        }
        return (dataString);
    }

    #region khttp rest
    /// <summary>
    /// The wrappers below forward to the native calls and throw away their int results, so callers
    /// cannot see whether a request failed.
    /// </summary>
    public void delMob(int uid, int instance_id, int mobIdx)
    {
        khttpDelMob(uid, instance_id, mobIdx);
    }
    public void getMob(int uid, int instance_id)
    {
        khttpGetMob(uid, instance_id);
    }
    public void mobControl(int uid, int instance_id)
    {
        khttpMobControl(uid, instance_id);
    }
    public void team(int uid, int instance_id, int joinerUID)
    {
        khttpTeam(uid, instance_id, joinerUID);
    }
    public void teamVal(int uid)
    {
        khttpTeamVal(uid);
    }
    public void join(int uid, int instance_id, int join_id)
    {
        khttpJoin(uid, instance_id, join_id);
    }
    public void zoneList(int uid, int instance_id, int gametype)
    {
        khttpZoneList(uid, instance_id, gametype);
    }
    public void who(int uid, int instance_id)
    {
        khttpWho(uid, instance_id);
    }
    public void delUID(int uid, int instance_id)
    {
        khttpUIDDel(uid, instance_id);
    }

    public void getSurface(int uid)
    {
        khttpSendGetSurface(uid);
    }

    /// <summary>
    /// Forwards one mob spawner record, with its position passed as a Vector3 array, to the native
    /// store.
    /// </summary>
    public void storeMobs(int i, int uid, int instance_id, int mobIdx, string spawnerName, Vector3[] spawnerPosition, int spawnTypeIdx, string spawnerType, int spawnerQty)
    {
        khttpStoreMobSpawners(i, uid, instance_id, mobIdx, spawnerName, spawnerPosition, spawnTypeIdx, spawnerType, spawnerQty);
    }

    public void sendInfo()
    {
        khttpSendInfo();
    }

    /// <summary>
    /// maxSurface is passed separately from the arrays, so the native side relies on it to know how
    /// many surfaces and colours to read.
    /// </summary>
    public void sendSurface(int uid, int maxSurface, int[] surfaces, Vector4[] colours)
    {
        khttpSendSurfaces(uid, maxSurface, surfaces, colours);
    }

    public void storeGame(int i, int uid, int instance_id, string type, int tuid, string iconname, string msg, float health, float mana, float stam, string mobtype, float deltatime)
    {
        khttpStoreGamePack(i, uid, instance_id, type, tuid, iconname, msg, health, mana, stam, mobtype, deltatime);
    }
    #endregion
}
