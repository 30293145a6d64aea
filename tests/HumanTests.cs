/*
 * Checks how a human's behaviour state, movement and senses respond to zombies, damage, screams,
 * grabs, explosions and alerts from others. Each test builds a fresh scene and places humans and
 * zombies by x, using y steps of 20 to keep groups apart. It ticks once, then triggers an event
 * through Scene helpers or the human's own methods. States records every distinct state a human
 * passes through over a given time, frame by frame, so a test can assert the whole sequence and
 * not just the last state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HumanTests
{
    static HumanBehaviour Human(float x, HumanAttitude attitude = HumanAttitude.Neutral, float y = 0f)
    {
        // The name includes x, so a human at x = 2 is named Human2. Attitude defaults to Neutral.
        return Scene.Human("Human" + x, new Vector3(x, y), attitude);
    }

    static Character Zombie(float x, float y = 0f)
    {
        return Scene.Zombie("Zombie" + x, new Vector3(x, y));
    }

    /// <summary>The states it passes through over these seconds.</summary>
    static List<BehaviourState> States(HumanBehaviour human, float seconds)
    {
        // The list starts with the current state and gains a state only when it differs from the
        // last one listed. A state left and entered again appears twice; a state held for many
        // frames appears once.
        var states = new List<BehaviourState> { human.State };
        // This runs about seconds / Scene.Frame ticks, and the last tick may pass seconds by part
        // of a frame.
        for (float t = 0; t < seconds; t += Scene.Frame)
        {
            Scene.Tick();
            if (states[states.Count - 1] != human.State)
                states.Add(human.State);
        }
        return states;
    }

    [Fact]
    public void AnIdleHumanAlertsAndRelaysTheAlert()
    {
        Scene.Start();
        var zombie = Zombie(0f);
        var combative = Human(2f, HumanAttitude.Combative);
        var neutral = Human(3f);
        var fearful = Human(4f, HumanAttitude.Fearfull);
        var near = Human(5.5f);
        var far = Human(10f);
        Scene.Tick();
        // Only the three nearest humans get the zombie in their danger zones. Near, at x 5.5, is
        // expected to be alerted by relay within 0.6 seconds; far, at x 10, is not alerted at all.
        foreach (var human in new[] { combative, neutral, fearful })
            Scene.Enter(human.DangerZone, zombie);
        Assert.Equal(BehaviourState.StartAlert, combative.State);
        Assert.Equal(new[] { BehaviourState.Idle, BehaviourState.StartAlert, BehaviourState.Alerted }, States(near, 0.6f));
        Assert.True(combative.State == BehaviourState.Alerted && neutral.State == BehaviourState.Alerted && fearful.State == BehaviourState.Alerted);
        Assert.Equal(BehaviourState.Idle, far.State);
        // Once alerted, the combative human runs left toward the zombie, while the neutral and
        // fearful ones face it and stand still. Near keeps facing right.
        Assert.Equal((Orientation.Left, MoveSpeed.Run), (combative.Mover.Orientation, combative.Mover.CurrentSpeed));
        Assert.Equal((Orientation.Left, MoveSpeed.None), (neutral.Mover.Orientation, neutral.Mover.CurrentSpeed));
        Assert.Equal((Orientation.Left, MoveSpeed.None), (fearful.Mover.Orientation, fearful.Mover.CurrentSpeed));
        Assert.Equal(Orientation.Right, near.Mover.Orientation);
    }

    [Fact]
    public void SeeingAZombieByAttitude()
    {
        Scene.Start();
        var combative = Human(0f, HumanAttitude.Combative);
        var neutral = Human(0f, HumanAttitude.Neutral, 20f);
        // With MoveTowardStaticTargets off, the neutral human stays put: its x is later expected
        // to still be 0.
        neutral.MoveTowardStaticTargets = false;
        var fearful = Human(0f, HumanAttitude.Fearfull, 40f);
        var zombies = new[] { Zombie(5f), Zombie(5f, 20f), Zombie(5f, 40f) };
        Scene.Tick();
        Scene.Enter(combative.Vision, zombies[0]);
        Scene.Enter(neutral.Vision, zombies[1]);
        Scene.Enter(fearful.Vision, zombies[2]);
        // The fearful human goes through StartAlert and Alerted to Fleeing, and turns left, away
        // from the zombie at x 5.
        Assert.Equal(new[] { BehaviourState.StartAlert, BehaviourState.Alerted, BehaviourState.Fleeing }, States(fearful, 1f));
        Assert.Equal(Orientation.Left, fearful.Mover.Orientation);
        // A collision with the vector (1, 0) while fleeing makes it Scared.
        Scene.Collide(fearful, new Vector2(1f, 0f));
        Assert.Equal(BehaviourState.Scared, fearful.State);
        // The combative human charges, then attacks and damages its zombie. Moving that zombie 30
        // units away returns the human to Alerted within two ticks.
        Assert.Equal(new[] { BehaviourState.Charging, BehaviourState.Attacking }, States(combative, 2f));
        Assert.True(zombies[0].GetComponent<Health>().Current < 100f);
        zombies[0].transform.position = new Vector3(30f, 0f);
        Scene.Tick(2);
        Assert.Equal(BehaviourState.Alerted, combative.State);
        Assert.Equal(0f, neutral.transform.position.x);
        Assert.True(zombies[1].GetComponent<Health>().Current < 100f);
        var cornered = Human(0f, HumanAttitude.Neutral, 60f);
        Scene.Tick();
        // An already alerted neutral human flees when a zombie enters its danger zone. The same
        // collision is expected to leave it Alerted, not Scared as the fearful one was.
        cornered.RestartAlert();
        Scene.Enter(cornered.DangerZone, Zombie(3f, 60f));
        Assert.Equal(BehaviourState.Fleeing, cornered.State);
        Scene.Collide(cornered, new Vector2(1f, 0f));
        Assert.Equal(BehaviourState.Alerted, cornered.State);
    }

    [Fact]
    public void TheAlertEndsAndHumanAlertsAreIgnoredForAWhile()
    {
        Scene.Start();
        var human = Human(0f);
        var other = Human(1f);
        Scene.Tick();
        human.RestartAlert();
        // After RestartAlert, the human stays Alerted for AlertedTimer.Duration and then returns
        // to Idle within 0.6 seconds.
        Assert.Equal(new[] { BehaviourState.Alerted, BehaviourState.Idle }, States(human, human.AlertedTimer.Duration + 0.6f));
        // Right after the alert ends, an alert from another human is ignored, but one from a
        // zombie starts a new alert at once.
        human.Character.OnAlert(other.gameObject);
        Assert.Equal(BehaviourState.Idle, human.State);
        human.Character.OnAlert(Zombie(3f).gameObject);
        Assert.Equal(BehaviourState.StartAlert, human.State);
        // After another Duration has passed and the human is back at Idle, an alert from a human
        // is taken again.
        Scene.Seconds(human.AlertedTimer.Duration);
        human.SetIdle();
        human.Character.OnAlert(other.gameObject);
        Assert.Equal(BehaviourState.StartAlert, human.State);
    }

    [Fact]
    public void DamageByAttitude()
    {
        Scene.Start();
        var neutral = Human(0f);
        var fearful = Human(0f, HumanAttitude.Fearfull, 20f);
        var zombie = Zombie(-2f);
        Scene.Tick();
        neutral.Health.TakeDamage(10f, Scene.Damage(DamageType.Bite, zombie));
        // A bite from the zombie at x -2 turns the neutral human left to face it and sets
        // Attacked, then Alerted.
        Assert.Equal((BehaviourState.Attacked, Orientation.Left), (neutral.State, neutral.Mover.Orientation));
        Assert.Equal(new[] { BehaviourState.Attacked, BehaviourState.Alerted }, States(neutral, 0.6f));

        fearful.Health.TakeDamage(10f, Scene.Damage(DamageType.Contamination, Zombie(-2f, 20f)));
        // The fearful human, hit by contamination from its left, goes to Fleeing and faces right,
        // away from its attacker.
        Assert.Equal(new[] { BehaviourState.Attacked, BehaviourState.Fleeing }, States(fearful, 0.6f));
        Assert.Equal(Orientation.Right, fearful.Mover.Orientation);

        // Fire damage makes the neutral human sprint.
        neutral.Health.TakeDamage(10f, Scene.Damage(DamageType.Fire, zombie));
        Assert.Equal(MoveSpeed.Sprint, neutral.Mover.CurrentSpeed);

        var other = Human(0f, HumanAttitude.Neutral, 40f);
        // With IgnoreDamages on, a bite is expected to leave the human Idle. Once it is off, a
        // landing faster than MinLandingVelocity counts as an attack.
        other.IgnoreDamages = true;
        Scene.Tick();
        other.Health.TakeDamage(10f, Scene.Damage(DamageType.Bite, zombie));
        Assert.Equal(new[] { BehaviourState.Idle }, States(other, 0.6f));
        other.IgnoreDamages = false;
        other.Mover.Fall();
        Scene.Land(other, other.MinLandingVelocity + 1f);
        Assert.Equal(new[] { BehaviourState.Attacked, BehaviourState.Alerted }, States(other, 0.6f));
    }

    [Fact]
    public void DeathGivesDnaCountsAndKillsItsTarget()
    {
        Scene.Start();
        var human = Human(0f);
        // With LoseLevelOnDeath set, this single death loses the level.
        human.EndGameTarget.LoseLevelOnDeath = true;
        Scene.Tick();
        human.Health.TakeDamage(1000f, Scene.Damage(DamageType.Bite, Zombie(1f)));
        // The test expects the whole DNA count to equal AdnGainOnDeath, and one human to be
        // counted as killed.
        Assert.Equal(human.AdnGainOnDeath, MutationSelector.Instance.Dna);
        Assert.Equal(1, EndGameCondition.Instance.KillHumanCondition.Killed);
        Assert.True(EndGameCondition.Instance.LevelLost);
        Assert.True(human.RiseOnDeath);
        // After death, both the senses and the behaviour component are off.
        Assert.False(human.SensesEnabled || human.enabled);
    }

    [Theory]
    [InlineData(true, DamageType.Explosion, true)]
    [InlineData(true, DamageType.Fire, false)]
    [InlineData(false, DamageType.Bite, true)]
    [InlineData(false, DamageType.Explosion, false)]
    public void RiseOnDeathByTheLevelsRule(bool allowRise, DamageType type, bool rises)
    {
        Scene.Start();
        LevelSettings.Instance.AllowRiseFromTheDead = allowRise;
        var human = Human(0f);
        Scene.Tick();
        human.Health.TakeDamage(1000f, Scene.Damage(type, Zombie(1f)));
        Assert.Equal(rises, human.RiseOnDeath);
    }

    [Fact]
    public void AScreamHoldsThenEndsInAnAlert()
    {
        Scene.Start();
        var human = Human(0f);
        Scene.Tick();
        // A scream turns the senses off. With a second scream one second in, the human is still
        // Screamed at 2.5 seconds, then reaches StartAlert within 1.2 seconds more, with its
        // senses back on.
        human.OnScreamStart(Vector3.zero);
        Assert.False(human.SensesEnabled);
        Scene.Seconds(1f);
        human.OnScreamStart(Vector3.zero);
        Scene.Seconds(1.5f);
        Assert.Equal(BehaviourState.Screamed, human.State);
        Assert.Equal(new[] { BehaviourState.Screamed, BehaviourState.StartAlert }, States(human, 1.2f));
        Assert.True(human.SensesEnabled);
    }

    [Fact]
    public void GrabbedUntilTheAssailantIsGoneAndFleesExplosions()
    {
        Scene.Start();
        var human = Human(0f);
        var zombie = Zombie(0.5f);
        Scene.Tick();
        // A zombie targeting the human from half a unit away grabs it after one tick. Destroying
        // that zombie ends the grab and leaves the human Alerted.
        zombie.GetComponent<Weapon>().SetTarget(human.transform);
        Scene.Tick();
        Assert.True(human.IsGrabbed && human.State == BehaviourState.Attacked);
        Object.Destroy(zombie.gameObject);
        Scene.Tick();
        Assert.False(human.IsGrabbed);
        Assert.Equal(BehaviourState.Alerted, human.State);

        var coward = Human(0f, HumanAttitude.Fearfull, 20f);
        // With FleeBeforeZombieExplode set, a warning of an explosion at x 1 sets Fleeing to the
        // left with senses off. A zombie seen while fleeing does not change the state.
        coward.FleeBeforeZombieExplode = true;
        Scene.Tick();
        coward.WillExplodeNearby(new Vector3(1f, 20f), 2f);
        Assert.Equal((BehaviourState.Fleeing, Orientation.Left, false), (coward.State, coward.Mover.Orientation, coward.SensesEnabled));
        Scene.Enter(coward.Vision, Zombie(-3f, 20f));
        Assert.Equal(BehaviourState.Fleeing, coward.State);

        // The flee time ends in the air: it retries for half a second, then turns back.
        coward.Mover.Fall();
        Scene.Seconds(2.1f);
        Scene.Land(coward, 0f);
        Scene.Seconds(0.6f);
        Assert.Equal(BehaviourState.Alerted, coward.State);
        // Turned again within half a second, a fearful one is cornered: scared and standing.
        coward.Flee(new Vector3(1f, 20f));
        Assert.Equal((BehaviourState.Scared, MoveSpeed.None), (coward.State, coward.Mover.CurrentSpeed));
        // The retry did not shorten the configured flee time.
        Scene.Seconds(coward.ScaredTimer.Duration + 0.1f);
        // A flee started after ScaredTimer.Duration has passed is still Fleeing one second later.
        coward.Flee(new Vector3(1f, 20f));
        Scene.Seconds(1f);
        Assert.Equal(BehaviourState.Fleeing, coward.State);
    }

    [Fact]
    public void AimingFollowsTheTargetThenTurnsBackAndPatrols()
    {
        Scene.Start();
        var human = Human(0f);
        // Following the target is turned on both on the human and on its HumanAsset.
        human.VisionFollowTarget = ((HumanAsset)human.Asset.Asset).VisionFollowTarget = true;
        human.MoveTowardStaticTargets = false;
        human.GetComponent<Weapon>().Damage = 1000f;
        // The patroller is set to Acting so the test can see the attack interrupt it and, later,
        // patrolling resume.
        human.Character.Components.Patroller.State = Patroller.PatrolState.Acting;
        var zombie = Zombie(5f, 2f);
        Scene.Tick();
        Scene.Enter(human.Vision, zombie);
        Scene.Seconds(0.6f);
        // 0.6 seconds after seeing the zombie, the weapon does not yet allow an attack. By 1.2
        // seconds the cone has turned about 30.1 degrees and the 1000-damage weapon has killed the
        // zombie. The cone then turns back: below 29 degrees after 1.5 seconds more, and to 0
        // after another 3, when Acting returns.
        Assert.False(human.Weapon.AllowAttack);
        Scene.Seconds(0.6f);
        Assert.Equal(30.1f, human.VisionCone.DeviationAngle, 1);
        Assert.True(zombie.GetComponent<Health>().IsDead);
        Assert.Equal(Patroller.PatrolState.Interrupted, human.Patroller.State);
        Scene.Seconds(1.5f);
        Assert.True(human.VisionCone.DeviationAngle < 29f);
        Scene.Seconds(3f);
        Assert.Equal(0f, human.VisionCone.DeviationAngle, 1);
        Assert.Equal(Patroller.PatrolState.Acting, human.Patroller.State);
    }

    [Fact]
    public void DespawnResetsAPooledHuman()
    {
        Scene.Start();
        var human = Human(0f);
        // IsVip is expected to show as the Vip tag after OnGameObjectDeserialized and one tick.
        human.IsVip = true;
        human.SendMessage("OnGameObjectDeserialized");
        Scene.Tick();
        Assert.True(human.gameObject.HasAnyTags(Tag.Vip));
        var relay = Scene.Object("Relay").AddComponent<AlertEffect>();
        relay.OneShot = false;
        // Scene.Set gives the field continuousAlerter a relay effect whose OneShot is off, and
        // RelayAlertOverTime turns that relay on when the human is alerted.
        Scene.Set(human, "continuousAlerter", relay.transform);
        human.RelayAlertOverTime = true;
        human.Character.OnAlert(Zombie(1f).gameObject);
        Assert.True(human.AlertZone.GetComponentInChildren<AlertEffect>().gameObject.activeSelf);
        human.RestartAlert();
        human.EnableSenses(false);
        human.Mover.Move(MoveSpeed.Run);
        human.Freeze(true);
        human.Weapon.SetTarget(Zombie(3f).transform);
        // Before the despawn, the human is alerted, has senses off, is running, frozen and aiming
        // at a zombie. Despawning through the pool is expected to reset each of these, and to
        // clear the VIP tag and the alert sound intensity.
        GamePoolManager.Instance.Despawn(human.transform);
        Assert.False(human.AlertZone.GetComponentInChildren<AlertEffect>().gameObject.activeSelf);
        Assert.Equal((MoveSpeed.None, null, 0f), (human.Mover.CurrentSpeed, human.Attacker.Target, GameSoundManager.Instance.AlertIntensity));
        Assert.False(human.IsVip || human.gameObject.HasAnyTags(Tag.Vip));
        Assert.False(human.AlertedTimer.Started);
        Assert.True(human.SensesEnabled && human.Vision.enabled);
        Assert.Equal(0, EndGameCondition.Instance.KillHumanCondition.Remaining);
    }

    [Fact]
    public void WhoCanAlertAHuman()
    {
        Scene.Start();
        var human = Human(0f);
        human.AlertRelayRatio = 0.1f;
        var neighbour = Human(1f);
        var sneaky = Scene.Object("Sneaky", new Vector3(-1f, 0f));
        sneaky.AddComponent<Tags>().Value = Tag.Sneaky;
        Scene.Tick();
        // OnVision(null) and an alert from the human itself are expected to change nothing.
        human.OnVision(null);
        human.Character.OnAlert(human.gameObject);
        // A Sneaky object one unit away does not alert the human, but at half a unit it does.
        human.Character.OnAlert(sneaky);
        Assert.Equal(BehaviourState.Idle, human.State);
        sneaky.transform.position = new Vector3(0.5f, 0f);
        human.Character.OnAlert(sneaky);
        Assert.Equal(BehaviourState.StartAlert, human.State);
        // With AlertRelayRatio 0.1, the alert does not reach the neighbour one unit away. With 0.5
        // it does.
        Scene.Tick(2);
        Assert.Equal(BehaviourState.Idle, neighbour.State);

        human.SetIdle();
        human.AlertRelayRatio = 0.5f;
        human.Character.OnAlert(sneaky);
        Scene.Tick(2);
        Assert.Equal(BehaviourState.StartAlert, neighbour.State);
    }
}
