/*
 * Per-character component that turns character events (explosions, screams, falls, jumps,
 * knockback, landings and deaths) into calls on AchievementStats or direct unlocks on
 * AchievementManager. Flags set during a fall (repulsed, jumping, savedFromFallDeath) are read
 * when the character lands or dies, and are cleared on landing and on spawn. The fall timer starts
 * in StartFall, is polled each frame in Update, and is checked once more in HitGround.
 */
using System;

using UnityEngine;

public class AchievementTracker : BaseComponent
{
    #region Fields

    [SerializeField]
    Character character;

    /// <summary>
    /// Static, so every tracker shares it. Once any CheckFallTimer call made here returns true, no
    /// tracker starts or polls a fall timer again.
    /// </summary>
    private static bool longFallLocked = true;
    private bool savedFromFallDeath;
    private bool repulsed;
    private bool jumping;


    private Timer fallTimer;

    #endregion
    #region BaseComponent

    public void Update()
    {
        if (longFallLocked)
        {
            if (fallTimer.Started)
            {
                // True means LongFall is unlocked now or already was, so fall timing stops for
                // good.
                if (AchievementStats.CheckFallTimer(fallTimer.Timespan))
                {
                    longFallLocked = false;
                    fallTimer.Stop();
                }
            }
        }
    }

    #endregion
    #region Methods

    public void StartExplosion()
    {
        AchievementStats.ResetExplosionCount();
    }

    public void StartScream()
    {
        AchievementStats.ResetScreamedCount();
    }

    public void StartFall()
    {
        if (longFallLocked)
        {
            fallTimer.Start(float.MaxValue);
        }
    }

    public void StartJump()
    {
        jumping = true;
    }

    public void StartAttraction()
    {
        AchievementStats.ResetAttractedCount();
    }

    /// <summary>
    /// Only zombies hit by a Boomer count. The repulse saves the zombie from fall death if its
    /// vertical speed at that moment already meets the death threshold, for example a velocity.y of
    /// -25 against a threshold of 20.
    /// </summary>
    public void RepulseZombie(DamageType damageType)
    {
        if (character.CharacterType == CharacterType.Zombie)
        {
            if (damageType == DamageType.Boomer)
            {
                repulsed = true;
                // Test if repulse is active
                if (Mathf.Abs(character.Components.Body.velocity.y) >= character.Components.FallDamage.DeathVelocityThreshold)
                {
                    savedFromFallDeath = true;
                }
            }
        }
    }

    public void HitGround(float velocity)
    {
        // SoftLanding needs an earlier save by RepulseZombie and a landing speed below the death
        // threshold.
        if (savedFromFallDeath && velocity < character.Components.FallDamage.DeathVelocityThreshold)
        {
            AchievementManager.Instance.UnlockAchievement(AchievementType.SoftLanding);
        }

        savedFromFallDeath = false;
        if (fallTimer.Started)
        {
            AchievementStats.CheckFallTimer(fallTimer.Timespan);
        }

        // Stopped after the final check whether or not the timer had started.
        fallTimer.Stop();

        repulsed = false;
        jumping = false;
    }

    public void AddKilledHuman(Parameters damageParams)
    {
        DamageType damageType = damageParams.GetValue<DamageType>("DamageType");

        if (character == null)
        {
            Debug.LogException(new Exception("AchievementTracker.AddKilledHuman: character is null on object " + gameObject.name + " parent: " + transform.parent.gameObject.name));
            return;
        }

        // Only damage types listed in IsZombieAttacking count. Inhuman victims are left out of the
        // human, cop and eaten counts but still count toward Kamikaze on a Boomer kill. A cop
        // counts as both a cop and a human.
        if (IsZombieAttacking(damageType))
        {
			if(character.CharacterType != CharacterType.Inhuman)
			{
				if(character.CharacterType == CharacterType.Cop)
					AchievementStats.AddKilledCop();
				AchievementStats.AddKilledHuman();
				if(damageType == DamageType.Bite)
					AchievementStats.AddEatenHuman();
			}
            if (damageType == DamageType.Boomer)
            {
                AchievementStats.AddExplodedHuman();
            }
        }
    }

    public void AddKilledZombie(Parameters damageParams)
    {
        if (character.CharacterType == CharacterType.Zombie)
        {
            DamageType damageType = damageParams.GetValue<DamageType>("DamageType");
            AchievementStats.AddKilledZombies(damageType);

            // A fall or spike death gives RocketJump when the zombie was repulsed, which takes
            // precedence, and otherwise BaseJump when it had jumped.
            if (damageType == DamageType.Fall || damageType == DamageType.Spikes)
            {
                if (repulsed)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementType.RocketJump);
                }
                else if (jumping)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementType.BaseJump);
                }
            }
            else if (damageType == DamageType.Squashed)
            {
                // Pancake needs a squash death while the zombie's transformation is a
                // TankMutation.
                if (character.Components.Mutation.Transformation is TankMutation)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementType.Pancake);
                }
            }
        }
    }

    public void AddCollectedBarrel()
    {
        AchievementStats.AddCollectedBarrel();
    }

    public void AddDestroyedWall()
    {
        AchievementStats.AddDestroyedWall();
    }

    public void AddDestroyedDoor()
    {
        AchievementStats.AddDestroyedDoor();
    }

    public void AddScreamedHuman()
    {
        AchievementStats.AddScreamedHuman();
    }

    public void AddAttractedZombie()
    {
        AchievementStats.AddAttractedZombie();
    }

    private bool IsZombieAttacking(DamageType dmgType)
    {
        switch (dmgType)
        {
            case DamageType.Bite:
            case DamageType.Boomer:
            case DamageType.Crawler:
            case DamageType.Contamination:
            case DamageType.Tank:
            case DamageType.TankDash:
            case DamageType.Spit:
                return true;
            default:
                return false;
        }
    }
    #endregion
    #region Spawning

    /// <summary>
    /// Clears the per-life flags and the fall timer so nothing from an earlier life carries over.
    /// longFallLocked is static and is not reset here.
    /// </summary>
    private void OnSpawned()
    {
        savedFromFallDeath = false;
        repulsed = false;
        jumping = false;
        fallTimer.Stop();
    }

    #endregion
}
