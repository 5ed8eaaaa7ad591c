/*
 * Counts what the player has found in one scene and turns it into a score and an XP reward. Each
 * category pairs a total, the length of its inspector list, with a found count checked entry by
 * entry. getTotal and getScore add up the categories plus the quest item fields, and
 * getScorePercent and getSceneXP build on those two.
 */
using UnityEngine;

public class QuestScene : MonoBehaviour {

    public chestObject[]	chestObj;
    public BreakableFX[] 	breakableObj;
	public AISpawner[]		ais;
	public bookGUIPedastal[]	tomes;    

    private IxleniaSelect ks;
	public int		totalQuestItems;
	public	int		totalQuestItemsFound;
	public int		sceneXP = 100;

	// Use this for initialization
	void Start ()
    {
	    if(GameObject.Find("_PlayerSelect"))
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent( typeof(IxleniaSelect));
        }
	}

    public int total_Chests()
    {
        if(chestObj != null)
        {
            return chestObj.Length;
        }

        return 0;
    }

    public int totalFound_Chests()
    {
        int     total = 0;
        if(chestObj != null)
        {
            for(int i = 0; i < chestObj.Length; i++)
            {
                // A chest counts as found once its qty reference is null.
                if(chestObj[i].qty == null)
                {
                    total++;
                }
            }
        }

        return total;
    }

    public int total_Breakables()
    {
        if(breakableObj != null)
        {
            return breakableObj.Length;
        }

        return 0;
    }

    public int totalFound_Breakables()
    {
        int     total = 0;
        if(breakableObj != null)
        {
            for(int i = 0; i < breakableObj.Length; i++)
            {
                // A breakable counts as found when its slot reads null, which a Unity object does
                // once it has been destroyed.
                if(breakableObj[i] == null)
                {
                    total++;
                }
            }
        }

        return total;
    }

    public int total_Spawners()
    {
        if(ais != null)
        {
            return ais.Length;
        }

        return 0;
    }

    public int totalFound_Spawners()
    {
        int     total = 0;
        if(ais != null)
        {
            for(int i = 0; i < ais.Length; i++)
            {
                // Empty slots are skipped; only spawners whose destroy state is DONE count.
                if(ais[i] != null)
                {
                    if(ais[i].getDestroyState() == AISpawner.DESTROY_STATE.DONE)
                    {
                        total++;
                    }
                }
            }
        }

        return total;
    }

	public int		total_Tomes()
	{
		if(tomes != null)
		{
			return tomes.Length;
		}
		
		return 0;
	}
	
	public int		totalFound_Tomes()
	{
		int			total = 0;
		if(tomes != null)
		{
			for(int i = 0; i < tomes.Length; i++)
			{
				if(tomes[i].HasReadTome() == true)
				{
					total++;
				}
			}
		}
		
		return total;
	}
    
    public int getTotal()
    {
        int     total = 0;
        total += total_Chests();
        total += total_Breakables();
        total += total_Spawners();
		total += total_Tomes();

		total += totalQuestItems;

        return total;
    }

    public int getScore()
    {
        int     score = 0;
        score += totalFound_Chests();
        score += totalFound_Breakables();
        score += totalFound_Spawners();
		score += totalFound_Tomes();
		score += totalQuestItemsFound;

        return score;
    }

    public float getScorePercent()
    {
        float   total = 0;
        int     sceneTotal = getTotal();
        // With nothing to find, the result is 0 rather than a division by zero. Example: 3 of 4
        // chests, 1 of 2 tomes and nothing else gives 4 / 6, about 0.67.
        if(sceneTotal == 0)
        {
            return total;
        }
        total += ((float)getScore())/((float)sceneTotal);

        return total;
    }

    public int getSceneXP()
    {
        int     total = 0;

        // Scales with player 0's level and truncates: 0.5 of 100 XP at level 3 gives 150, and 0.25
        // gives 75.
        total = (int)(getScorePercent() *
                (sceneXP * ks.getLevel(0)));

        return total;
    }

    public void giveSceneXP()
    {
        // No XP is given when no IxleniaSelect was found in Start.
        if(ks)
        {
            ks.addToXP(0, getSceneXP());
        }
    }
}
