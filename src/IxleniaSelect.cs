/*
 * Holds the nested data types of the player-select component and a coroutine that plays an
 * item-use action on the first main player. played loads the named item from the "worldinventory"
 * resources through LoadResource and spawns it at that player's position and rotation. It strips
 * the item's Rigidbody, moves it to layer 8, parents it to the player and mounts it on
 * "r_hand_mount". It then freezes input and movement and forces the eat animation, and after 1.2
 * seconds gives control back, returns to the root animation and unmounts the item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class IxleniaSelect : MonoBehaviour
{
  struct spellforge_s
  {
    internal bool hasRealm;
    internal int qty;
  };
  /// <summary>
  /// Per-player modifier set, stored in player_s.mods.
  /// </summary>
  private struct attr_mod_s
  {
    internal float Str;
    internal float Dex;
    internal float Int;
    internal float Wis;
    internal float Con;
    internal float Lck;
    internal float Health;
    internal float Stam;
    internal float Mana;
    internal float AC;
    internal float AR;
    internal float AD;
    internal float Speed;
    internal float hpotion;
    internal float mpotion;
    internal float spotion;
  } // attr_mod_s
  public struct groupStat_s
  {
    internal string name;
    internal int Level;
    internal int fullHealthPoints;
    internal int Str;
    internal int Dex;
    internal int Int;
    internal int Wis;
    internal int Con;
    internal int Lck;
    internal int AC;
    internal int AR;
    internal int maxMana;
    internal int maxStam;
    internal int attackHitPoints;
  };
  public struct battlezone_s
  {
    internal float nextRoundTimer;
    internal int battleCount;
    internal int currentFight;
    internal int maxFights;
    internal bool incBattleCount;
    internal int currentRound;
    internal int maxRounds;
    internal float maxTimer;
    internal float timer;
    internal bool[] winRound;
    internal float[] timeLeft;
    internal GameObject battleZoneSpawner;
    internal GameObject teamZoneSpawner;
  };
  private struct applySoft_s
  {
    public Color[] clr;
    public Texture2D[] tex;
    public Texture2D[] origTex;
    public Texture2D[] mask; //Mask for blending each base color
    public int[] mixIt;
    public int clrCnt;
  }
  /// <summary>
  /// Per-player bundle of the live stat values, the spawned GameObject and its animation, attack,
  /// control and camera components; played reaches all of them through mainPlayer[0].
  /// </summary>
  private struct player_s
  {
    internal int ID;
    internal int idx;
    internal float currentHealth;
    internal float currentStam;
    internal float currentMana;
    internal float XP_percent;
    internal GameObject ixlenia;
    internal string name;
    internal KWASAnimate kwas;
    internal IxleniaAttack ka;
    internal IxleniaControls kc;
    internal Camera avatarCam;
    internal AvatarHudCam ahc;
    internal GameObject paperDoll;
    internal attr_mod_s mods;
  }
  public struct skin_clr_s
  {
    internal Vector2 pos;
    internal int realm;
    internal int clrnum;
    internal Color clr;
    internal Texture2D img;
  };
  /// <summary>
  /// Only NULL and SINGLE_STORY have explicit values; the rest count up from there, so ARCADE is 2
  /// and BATTLEGROUNDS is 7.
  /// </summary>
  public enum KE_GAMES
  {
    NULL = 0,
    SINGLE_STORY = 1,
    ARCADE,
    VS,
    TEAMVS,
    TEAMARCADE,
    SURVIVAL,
    BATTLEGROUNDS,
  } // KE_GAMES
  /// <summary>
  /// Values start at 1, so CLERIA is 12 and MAX is 13, one past the last mesh.
  /// </summary>
  public enum KE_MESH
  {
    DORBERA = 1,
    TEELLA,
    KREI,
    OGRE,
    NTFIMP,
    NTFCOMMANDER,
    NTFNINJA,
    NTFSKELETON,
    DORBERA_KID,
    TEELLA_KID,
    TEELLA_LIVE,
    CLERIA,
    MAX
  }
  /// <summary>
  /// A coroutine, so it must be run with StartCoroutine.
  /// </summary>
  IEnumerator played(string itemName) { 
    var obj = (GameObject) Instantiate(LoadResource("worldinventory", itemName, typeof(GameObject)),
      mainPlayer[0].ixlenia.transform.position, mainPlayer[0].ixlenia.transform.rotation);
    if(obj) {
      // Removing the Rigidbody stops physics from moving the item once it is parented to the
      // player and mounted.
      Rigidbody r = (Rigidbody)obj.GetComponent(typeof(Rigidbody));
      if(r) {
        Destroy(r);
      }
      obj.layer = 8;
      obj.transform.parent = mainPlayer[0].ixlenia.transform;
      mainPlayer[0].kwas.mount(obj.transform, "r_hand_mount");
    }

    IxleniaControls gameControl = (IxleniaControls)mainPlayer[0].ixlenia.GetComponent(typeof(IxleniaControls));
    if(gameControl) {
      gameControl.setNoControl(true);
    }
    // The override animation, mix flag and strength are stored on the controls and then passed to
    // setAnimation together with the frame the player is currently on.
    gameControl.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_eat;
    gameControl.overRideMix = true;
    gameControl.overRideStr = 1.00f;
    gameControl.setMoveSpeed(0.0f);
    int aniStopFrame = mainPlayer[0].kwas.getCurrentFrame();
    mainPlayer[0].kwas.setAnimation(gameControl.overRideAni, gameControl.overRideMix, gameControl.overRideStr, aniStopFrame);

    // How long input stays locked and the item stays in the hand.
    yield return new WaitForSeconds(1.2f);
    if(gameControl) {
      gameControl.setNoControl(false);
    }
    gameControl.clearOverRideAni();
    aniStopFrame = mainPlayer[0].kwas.getCurrentFrame();
    mainPlayer[0].kwas.setAnimation(mainPlayer[0].kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root), true, 1.00f, aniStopFrame);
    // The item is only unmounted here; this coroutine does not destroy it.
    if(obj) {
      mainPlayer[0].kwas.unmount(obj.transform);
    }
  }
} // IxleniaSelect
