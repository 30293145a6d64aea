/*
 * Keeps the game's achievement counters in static fields, raises them as gameplay reports events,
 * and unlocks an achievement through AchievementManager once a counter reaches its threshold
 * constant. Counters change only through IncrementField or SetField. Both skip the change during a
 * cutscene and otherwise ask AchievementManager to store. The static constructor subscribes to
 * DNA, mutation, progression, level-loss and scene-load events, so those hooks go live only once
 * the class is first touched. Load resets the counters, then pulls lifetime totals from
 * GalaxyManager stats when a user is signed in, and Save writes them back under the same keys.
 */
using System.Collections.Generic;

using UnityEngine;

using com.spacepuppy;

public static class AchievementStats
{
    #region Consts

    /// <summary>
    /// Per-burst thresholds. The Kamikaze, Scream and ZombieCentipede counts are zeroed by the
    /// matching Reset*Count call, so each must be reached within one explosion, scream or
    /// attraction.
    /// </summary>
    public const int KamikazeCountNeeded = 4;
    public const int ScreamedCountNeeded = 6;
    public const int AttractedCountNeeded = 12;
    /// <summary>
    /// Seconds of falling, compared with the timespan passed to CheckFallTimer.
    /// </summary>
    public const int ZombieFallTime = 10;
    public const int DashKillNeeded = 7;
    public const int HumanKillTimingNeeded = 10;
    public const float HumanKillDuration = 15.0f;

    /// <summary>
    /// Compared with the totals passed to UpdatePlayerProgression, which ignores any value above
    /// these.
    /// </summary>
    public const int LevelsCompletionNeeded = 40;
    public const int ChallengesCompletionNeeded = 40;

    /// <summary>
    /// Lifetime thresholds checked against the totals that Save and Load mirror to GalaxyManager.
    /// </summary>
    public const int HumanKillNeeded = 10000;
    public const int ZombieKillNeeded = 1000;
    public const int DnaCollectionNeeded = 1000;
    public const int BarrelCollectionNeeded = 100;
    public const int ContaminationUseNeeded = 5;
    public const int DestroyedWallsNeeded = 256;
    public const int PaintWallNeeded = 9000;
    public const int DestroyedDoorsNeeded = 28;
    public const int CopKillNeeded = 50;
    public const int EatenHumansNeeded = 1337;
    public const int ZombieFallenNeeded = 66;
    /// <summary>
    /// AddCreditTime adds 1.0 per call, so this is reached on the 6240th call.
    /// </summary>
    public const float CreditTimeNeeded = 6240f;

    #endregion
    #region Static Fields

    /// <summary>
    /// Per-burst counters. Save does not store them, and both the Reset*Count methods and Reset
    /// zero them.
    /// </summary>
    private static int lastExplostionCount = 0;
    private static int lastScreamedCount = 0;
    private static int lastAttractedZombieCount = 0;
    /// <summary>
    /// Sliding window of the timestamps of the most recent bites, used by the FastFood check; it
    /// holds at most HumanKillTimingNeeded entries after each check.
    /// </summary>
    private static LinkedList<float> KilledHumansTiming = new LinkedList<float>();

    /// <summary>
    /// Lifetime totals stored under the string keys used in Save and Load.
    /// </summary>
    private static int killedHumans = 0;
    private static int killedZombies = 0;

    private static int collectedDna = 0;
    private static int collectedBarrels = 0;

    private static int usedContaminations = 0;

    private static int destroyedWalls = 0;
    private static int paintedBlood = 0;

    private static int destroyedDoors = 0;

    private static int killedCops = 0;
	private static int eatenHumans = 0;

	private static int levelsCompletion = 0;
    private static int challengesCompletion = 0;

    private static int fallenZombies = 0;
    private static float creditTime = 0.0f;
    /// <summary>
    /// Damage type of the most recently killed zombie. AddKilledZombies sets it, OnLoseLevel reads
    /// it for LastSacrifice, and each scene load clears it.
    /// </summary>
    private static DamageType lastZombieDeathType = DamageType.None;

    #endregion
    #region AchievementStats

    /// <summary>
    /// Runs once, before the first use of any static member, so the handlers are attached only
    /// after something touches this class. Nothing here unsubscribes them.
    /// </summary>
    static AchievementStats()
    {        
        MutationSelector.OnGainDna += OnGainDna;
        MutationSelector.OnUseNonDnaMutation += OnUseNonDnaMutation;
        PlayerProgression.OnSaveProgression += UpdatePlayerProgression;
        EndGameCondition.OnLoseLevel += OnLoseLevel;
        SceneLoader.OnLoadScene += OnLoadScene;
    }

    /// <summary>
    /// Clears only per-level state: the last zombie death type and the bite timing window. Lifetime
    /// totals and per-burst counts survive scene loads.
    /// </summary>
    private static void OnLoadScene()
    {
        lastZombieDeathType = DamageType.None;
        KilledHumansTiming.Clear();
    }

    /// <summary>
    /// Writes only the lifetime totals; per-burst counters and the bite window are not stored. Does
    /// nothing when no user is signed in.
    /// </summary>
    public static void Save()
    {
        if (GalaxyManager.IsUserSignedIn)
        {
            GalaxyManager.Instance.Stats.SetStatInt("killed_humans", killedHumans);
            GalaxyManager.Instance.Stats.SetStatInt("killed_zombies", killedZombies);

            GalaxyManager.Instance.Stats.SetStatInt("collected_dna", collectedDna);
            GalaxyManager.Instance.Stats.SetStatInt("collected_barrels", collectedBarrels);

            GalaxyManager.Instance.Stats.SetStatInt("used_contaminations", usedContaminations);

            GalaxyManager.Instance.Stats.SetStatInt("destroyed_walls", destroyedWalls);
            GalaxyManager.Instance.Stats.SetStatInt("painted_blood", paintedBlood);

            GalaxyManager.Instance.Stats.SetStatInt("destroyed_doors", destroyedDoors);

            GalaxyManager.Instance.Stats.SetStatInt("killed_cops", killedCops);

			GalaxyManager.Instance.Stats.SetStatInt("eaten_humans", eatenHumans);

			GalaxyManager.Instance.Stats.SetStatInt("levels_completion", levelsCompletion);
            GalaxyManager.Instance.Stats.SetStatInt("challenges_completion", challengesCompletion);

            GalaxyManager.Instance.Stats.SetStatInt("fallen_zombies", fallenZombies);
            GalaxyManager.Instance.Stats.SetStatFloat("credit_time", creditTime);
        }
    }

    /// <summary>
    /// Reset runs first, so a signed-out user ends with every counter at zero instead of keeping
    /// values from before.
    /// </summary>
    public static void Load()
    {
        Reset();
        if (GalaxyManager.IsUserSignedIn)
        {
            killedHumans = GalaxyManager.Instance.Stats.GetStatInt("killed_humans");
            killedZombies = GalaxyManager.Instance.Stats.GetStatInt("killed_zombies");

            collectedDna = GalaxyManager.Instance.Stats.GetStatInt("collected_dna");
            collectedBarrels = GalaxyManager.Instance.Stats.GetStatInt("collected_barrels");

            usedContaminations = GalaxyManager.Instance.Stats.GetStatInt("used_contaminations");

            destroyedWalls = GalaxyManager.Instance.Stats.GetStatInt("destroyed_walls");
            paintedBlood = GalaxyManager.Instance.Stats.GetStatInt("painted_blood");

            destroyedDoors = GalaxyManager.Instance.Stats.GetStatInt("destroyed_doors");

            killedCops = GalaxyManager.Instance.Stats.GetStatInt("killed_cops");

			eatenHumans = GalaxyManager.Instance.Stats.GetStatInt("eaten_humans");
			
            levelsCompletion = GalaxyManager.Instance.Stats.GetStatInt("levels_completion");
            challengesCompletion = GalaxyManager.Instance.Stats.GetStatInt("challenges_completion");

            fallenZombies = GalaxyManager.Instance.Stats.GetStatInt("fallen_zombies");
            creditTime = GalaxyManager.Instance.Stats.GetStatFloat("credit_time");
        }
    }

    /// <summary>
    /// Assigns zero directly, bypassing SetField, so it works inside a cutscene and does not
    /// request storing.
    /// </summary>
    public static void Reset()
    {
        KilledHumansTiming.Clear();

        lastExplostionCount = 0;
        lastScreamedCount = 0;
        lastAttractedZombieCount = 0;

        killedHumans = 0;
        eatenHumans = 0;
        killedCops = 0;
        killedZombies = 0;
        fallenZombies = 0;

        usedContaminations = 0;

        collectedDna = 0;
        collectedBarrels = 0;

        destroyedWalls = 0;
        destroyedDoors = 0;
        paintedBlood = 0;

        levelsCompletion = 0;
        challengesCompletion = 0;

        creditTime = 0;

        lastZombieDeathType = DamageType.None;
    }

    public static void ResetExplosionCount()
    {
        lastExplostionCount = 0;
    }

    public static void ResetScreamedCount()
    {
        lastScreamedCount = 0;
    }

    public static void ResetAttractedCount()
    {
        lastAttractedZombieCount = 0;
    }

    public static void AddKilledHuman()
    {
        // The result of IncrementField is ignored. In a cutscene the count stays the same, but the
        // threshold check still runs on the old value.
        IncrementField(ref killedHumans);

        if (killedHumans >= AchievementStats.HumanKillNeeded)
        {
            UnlockAchievement(AchievementType.KilledHumans);
        }
    }

    public static void AddExplodedHuman()
    {
        // The && chain short-circuits. Once Kamikaze is unlocked nothing is counted, and during a
        // cutscene IncrementField returns false, so the kill neither counts nor unlocks. Example:
        // the fourth exploded human since the last ResetExplosionCount makes lastExplostionCount
        // 4, which meets KamikazeCountNeeded.
        if (IsAchievementLocked(AchievementType.Kamikaze) &&
            IncrementField(ref lastExplostionCount) && lastExplostionCount >= AchievementStats.KamikazeCountNeeded)
        {
            UnlockAchievement(AchievementType.Kamikaze);
        }
    }

    public static void AddScreamedHuman()
    {
        // Same pattern as AddExplodedHuman: six screamed humans since ResetScreamedCount unlock
        // Scream.
        if (IsAchievementLocked(AchievementType.Scream) &&
            IncrementField(ref lastScreamedCount) && lastScreamedCount >= AchievementStats.ScreamedCountNeeded)
        {
            UnlockAchievement(AchievementType.Scream);
        }
    }

    public static void AddAttractedZombie()
    {
        // Same pattern: twelve attracted zombies since ResetAttractedCount unlock ZombieCentipede.
        if (IsAchievementLocked(AchievementType.ZombieCentipede) &&
            IncrementField(ref lastAttractedZombieCount) && lastAttractedZombieCount >= AchievementStats.AttractedCountNeeded)
        {
            UnlockAchievement(AchievementType.ZombieCentipede);
        }
    }

	public static void AddEatenHuman()
    {
        IncrementField(ref eatenHumans);

        if (eatenHumans >= AchievementStats.EatenHumansNeeded)
        {
            UnlockAchievement(AchievementType.EatenHumans);
        }

        // The FastFood window is fed even in a cutscene, because CheckFastFoodAchievement does not
        // go through SetField.
        CheckFastFoodAchievement();
    }

    public static void AddKilledCop()
    {
        IncrementField(ref killedCops);

        if (killedCops >= AchievementStats.CopKillNeeded)
        {
            UnlockAchievement(AchievementType.KilledCops);
        }
    }

    public static void AddKilledZombies(DamageType damageType)
    {
        IncrementField(ref killedZombies);

        if (killedZombies >= AchievementStats.ZombieKillNeeded)
        {
            UnlockAchievement(AchievementType.KilledZombies);
        }

        // A fall death counts toward both killedZombies and fallenZombies.
        if (damageType == DamageType.Fall)
        {
            IncrementField(ref fallenZombies);
        }

        // This check runs on every zombie death, not only falls, so once the total is at 66 any
        // kill requests the unlock again.
        if (fallenZombies >= AchievementStats.ZombieFallenNeeded)
        {
            UnlockAchievement(AchievementType.FallenZombies);
        }

        // Recorded after the checks so OnLoseLevel can tell how the last zombie died.
        lastZombieDeathType = damageType;
    }

    /// <summary>
    /// Unlocks when HumanKillTimingNeeded bites fall within HumanKillDuration seconds. Each new
    /// bite is appended; past 10 entries the oldest is dropped, and the first and last of the
    /// 10 are compared, e.g. 3.0 and 17.5 give 14.5, which is within 15.
    /// </summary>
    private static void CheckFastFoodAchievement()
    {
        if (IsAchievementLocked(AchievementType.FastFood))
        {
            bool check = false;
            // Time.timeSinceLevelLoad restarts with each level, so OnLoadScene clears the list too.
            KilledHumansTiming.AddLast(Time.timeSinceLevelLoad);

            if (KilledHumansTiming.Count == AchievementStats.HumanKillTimingNeeded)
            {
                check = true;
            }
            else if (KilledHumansTiming.Count > AchievementStats.HumanKillTimingNeeded)
            {
                KilledHumansTiming.RemoveFirst();
                check = true;
            }

            if (check)
            {
                // Last minus First is the time spanned by the latest 10 bites. With fewer than 10
                // entries this comparison is never reached.
                if (KilledHumansTiming.Last.Value - KilledHumansTiming.First.Value <= AchievementStats.HumanKillDuration)
                {
                    UnlockAchievement(AchievementType.FastFood);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when this fall caused the unlock or LongFall was already unlocked, which tells
    /// callers they can stop timing. False means keep timing. Example: a timespan of 9.5 returns
    /// false, and 10.0 unlocks and returns true.
    /// </summary>
    public static bool CheckFallTimer(float timespan)
    {
        if (IsAchievementLocked(AchievementType.LongFall))
        {
            if (timespan >= ZombieFallTime)
            {
                UnlockAchievement(AchievementType.LongFall);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true;
        }
    }
    
    /// <summary>
    /// Unlocks LastSacrifice when the level is lost with no zombie alive, at least one dead, and
    /// the most recent zombie death caused by Sacrifice.
    /// </summary>
    private static void OnLoseLevel()
    {
        if(IsAchievementLocked(AchievementType.LastSacrifice))
        {
            // Skipped when there is no GameManager instance.
            if(GameManager.Instance != null)
            {
                var endGameConditions = EndGameCondition.Instance;
                if(endGameConditions.ZombiesRemainingCondition.Alive == 0 && endGameConditions.ZombiesRemainingCondition.Dead > 0)
                {
                    if(lastZombieDeathType == DamageType.Sacrifice)
                    {
                        UnlockAchievement(AchievementType.LastSacrifice);
                    }
                }
            }
        }
    }

    private static void OnGainDna(int dna, int dnaMax, int prevDna)
    {
        // Counts only gains. Going from 30 to 45 DNA adds 15 to collectedDna, while a drop (dna
        // below prevDna) adds nothing.
        int gainedDna = dna - prevDna;
        if (gainedDna > 0)
        {
            IncrementField(ref collectedDna, gainedDna);

            if (collectedDna >= AchievementStats.DnaCollectionNeeded)
            {
                UnlockAchievement(AchievementType.CollectedDna);
            }
        }
    }

    public static void AddCollectedBarrel()
    {
        IncrementField(ref collectedBarrels);

        if (collectedBarrels >= AchievementStats.BarrelCollectionNeeded)
        {
            UnlockAchievement(AchievementType.CollectedBarrels);
        }
    }

    public static void AddCreditTime()
    {
        IncrementField(ref creditTime);
        if(creditTime >= AchievementStats.CreditTimeNeeded)
        {
            UnlockAchievement(AchievementType.CreditTime);
        }
    }

    private static void OnUseNonDnaMutation(MutationType mutationType, int count)
    {
        // Only Contamination uses count, one per call, so the fifth use unlocks
        // UsedContaminations.
        if(mutationType == MutationType.Contamination)
        {
            IncrementField(ref usedContaminations);

            if(usedContaminations >= AchievementStats.ContaminationUseNeeded)
            {
                UnlockAchievement(AchievementType.UsedContaminations);
            }
        }
    }

    /// <summary>
    /// Receives completed totals, not increments, and stores them with SetField. A value above 40
    /// is ignored and leaves the stored count as it was; exactly 40 stores the count and unlocks.
    /// </summary>
    private static void UpdatePlayerProgression(int levels, int challenges)
    {
        if(levels <= AchievementStats.LevelsCompletionNeeded)
        {
            SetField(ref levelsCompletion, levels);

            if(levelsCompletion >= AchievementStats.LevelsCompletionNeeded)
            {
                UnlockAchievement(AchievementType.CompleteLevels);
            }
        }

        if(challenges <= AchievementStats.ChallengesCompletionNeeded)
        {
            SetField(ref challengesCompletion, challenges);

            if(challengesCompletion >= AchievementStats.ChallengesCompletionNeeded)
            {
                UnlockAchievement(AchievementType.CompleteChallenges);
            }
        }
    }

    public static void AddDestroyedWall()
    {
        IncrementField(ref destroyedWalls);

        if(destroyedWalls >= AchievementStats.DestroyedWallsNeeded)
        {
            UnlockAchievement(AchievementType.DestroyedWalls);
        }
    }

    public static void AddPaintedBlood()
    {
        IncrementField(ref paintedBlood);

        if(paintedBlood >= AchievementStats.PaintWallNeeded)
        {
            UnlockAchievement(AchievementType.PaintedBlood);
        }
    }

    public static void AddDestroyedDoor()
    {
        IncrementField(ref destroyedDoors);

        if(destroyedDoors >= AchievementStats.DestroyedDoorsNeeded)
        {
            UnlockAchievement(AchievementType.DestroyedDoors);
        }
    }

    /// <summary>
    /// Both IncrementField overloads return the result of SetField: false during a cutscene with
    /// the field unchanged, true otherwise.
    /// </summary>
    private static bool IncrementField(ref int field, int increment = 1)
    {
        return SetField(ref field, field + increment);
    }

    private static bool IncrementField(ref float field, float increment = 1.0f)
    {
        return SetField(ref field, field + increment);
    }

    /// <summary>
    /// Every counter change passes through here, so each accepted change asks AchievementManager to
    /// store. The default value of 1 applies only when a caller omits it.
    /// </summary>
    private static bool SetField(ref int field, int value = 1)
    {
        // no achievements as long we are inside a cutscene
		
		if(GameManager.InCutscene())
			return false;
		
		field = value;
        AchievementManager.Instance.RequestStoring();        
        return true;
    }

    private static bool SetField(ref float field, float value = 1.0f)
    {
        // no achievements as long we are inside a cutscene
		
		if(GameManager.InCutscene())
			return false;
		
		field = value;
        AchievementManager.Instance.RequestStoring();        
        return true;
    }

    private static void UnlockAchievement(AchievementType type)
    {        
        AchievementManager.Instance.UnlockAchievement(type);
    }

    /// <summary>
    /// True while the achievement is not yet unlocked. Callers use it to skip counting toward
    /// achievements already earned.
    /// </summary>
    private static bool IsAchievementLocked(AchievementType type)
    {            
        return AchievementManager.Instance.IsAchievementLocked(type);
    }
	
    #endregion
}
