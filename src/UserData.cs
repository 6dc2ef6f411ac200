/*
 * Keeps player progress in a file-backed SaveData that is opened lazily by the data property.
 * Awake repairs the save through FixSaveData, then subscribes a store handler. That handler skips
 * duplicate receipts, grants ad removal or coins, saves, and raises onPurchased. SaveLevel keeps
 * best results and unlocks the next level. Save dereferences file, which only the data getter
 * creates, so data must be read before the first Save; FixSaveData does this in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Lanroro;

[Serializable]
public class LevelState
{
    public int stars;
    public int score;
    public int plays;
    public bool unlocked;
}

[Serializable]
public class SaveData
{
    public List<LevelState> levels = new List<LevelState>(); 
    public int nextLevel;

    public bool soundOff = false;
    public bool musicOff = false;

    public int coins = 0;

    public int startTimes = 0;

    public bool noAds = false;

    public Dictionary<string,int> receipts = new Dictionary<string, int>();

    public bool reviewed = false;

    public bool reviewing = false;
}

public class UserData : MonoBehaviour
{
    public static bool[] boosts = new bool[] { false, false, false };
    public bool fakeData = false;

    private FastSecurityFile<SaveData> file;
	public static GameLevel CurrentLevel;
	public static int level;
	
	public static bool firstRun = false;

    public static Action onPurchased;
    public static float[] achievementStars = new float[] {15,30,60,120,200};

    private GameData _gameData; 

    /// <summary>
    /// A value of -1 means the star total is stale; the stars getter sums every saved level once
    /// and caches it until ReportStars resets it.
    /// </summary>
    public int _stars = -1;
    public int stars
    {
        get
        {
            if(_stars==-1)
            {
                _stars = 0;
                foreach (var levelData in data.levels)
                {
                    if (levelData!=null)
                    {
                        _stars += levelData.stars;
                    }
                }
            }

            return _stars;
        }
    }

    public SaveData data
    {
        get
        {
            if(file==null)
                file = new FastSecurityFile<SaveData>("userdata.bin");

            return file.content;
        }
    }

    public GameData gameData
    {
        get
        {
            if(_gameData==null)
            {
                _gameData = GameObject.FindObjectOfType(typeof(GameData)) as GameData;
            }

            return _gameData;
        }
    }

	public void FixSaveData () {
		bool save = false;
		// Grows the saved list up to the level count but never shrinks it. The first
		// level's check below needs at least one entry.
		for (int i = data.levels.Count; i < gameData.levels.Length; i++) {
            data.levels.Add(new LevelState());
            save = true;
		}
		if (!data.levels[0].unlocked) {
            data.levels[0].unlocked = true;
            data.nextLevel = 1;
            save = true;
        }

        

        for (int i = 1; i < data.levels.Count; i++)
        {
            // A level unlocks once the previous one is unlocked and scored above zero. With
            // fakeData, levels below index 70 unlock with a random 1 to 3 stars, because the
            // integer Range excludes 4.
            if ((!data.levels[i].unlocked && data.levels[i-1].unlocked && data.levels[i-1].score>0) || (fakeData && i<70))
            {
                data.levels[i].unlocked = true;
                if (fakeData)
                {
                    data.levels[i].stars = UnityEngine.Random.Range(1,4);
                }
                save = true;
            }
        }


		// On first launch this goes 0→1 and sets firstRun. The next launch goes 1→2 and saves.
		// After that it stays 2, so nothing is written.
		if (data.startTimes == 0) {
			data.startTimes = 1;
			save = true;
			firstRun = true;
		} else if (data.startTimes != 2) {
			data.startTimes = 2;
			save = true;
		}

        if(data.receipts==null)
        {
            data.receipts = new Dictionary<string, int>();
        }

        if (save) {
            Save();
        }

        // A review that was started but never rewarded is granted silently on the next launch.
        if(data.reviewing && !data.reviewed)
        {
            BonusReview(true);
        }
    }

   

	// Use this for initialization
	public void Awake () {


		FixSaveData();

        StoreManager.onPurchased += (productKey,receipt) =>
        {
            if(!string.IsNullOrEmpty(receipt))
            {
                string key = StoreManager.Instance.GetReceiptKey(receipt);
                // A receipt already seen returns early, skipping the grant and onPurchased. An
                // empty receipt bypasses this check and still grants.
                if(data.receipts.ContainsKey(key))
                {
                    return;
                }
                data.receipts[key] = 1;
                StoreManager._NotifyFulfill(productKey, receipt);
            }
                

    
            if (productKey=="popstaradv.removeads")
            {
                data.noAds = true;
                Save();
                
            }
            else
            {
                var p = StoreManager.Instance.GetConfigProduct(productKey);
                if (p!=null)
                {
                    if(p.type==StoreManager.Type.CONSUMABLE)
                    {
                        switch (p.name)
                        {
                            case "coins":
                                // A consumable named "coins" adds its configured count, for
                                // example 500 more coins per purchase.
                                data.coins += p.count;
                                Save();
                                break;
                        }
                    }
                }
            }
                


            if(UserData.onPurchased!=null)
            {
                UserData.onPurchased();
            }
        };

	}

    public void Save()
    {
        file.Save();
    }

	/* LEVEL */

    public void SaveLevel(int level, int score, int stars, int plays, bool unlockNext) {
		LevelState levelState = GetLevelState(level);
        bool starChanged = false;
		
        // Score and stars keep the best value ever reached, while plays accumulates.
        if(score>levelState.score)
        {
            levelState.score = score;    
        }
		if (stars > levelState.stars) {
            levelState.stars = stars;
			starChanged = true;
		}
		
		levelState.plays += plays;
		
		// Levels are numbered from 1, so index level is the next level. The bound check stops the
		// final level from indexing past the list.
		if (unlockNext && level < data.levels.Count) {
            data.levels[level].unlocked = true;
            data.nextLevel = level + 1;
		}
        Save();
          
		if (starChanged) {
			ReportStars();
		}
	}
	
	public LevelState GetLevelState(int level) {
        // Level numbers start at 1; passing 0 or a number above the list count throws.
        return data.levels[level-1];
	}

   
    public void ReportStars()
    {
        _stars = -1;

        GameCenter.Instance.ReportAscScore("stars", stars);
        for (int i = 0; i < achievementStars.Length; i++)
        {
            // Progress is the star total over each threshold, capped at 1 and scaled to percent.
            // For example, 45 stars against 60 reports 75.
            GameCenter.Instance.ReportAchievement("popstaradv.achievement" + (i + 1), Mathf.Clamp01(stars / achievementStars[i]) * 100f);
        }
    }

    public void BonusReview(bool mute = false)
    {
        data.reviewed = true;
        data.coins += 3000;
        if(!mute) { 
            SoundManager.Instance.PlaySound("Purchase");
        }
        Save();
    }


}
