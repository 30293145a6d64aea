/*
 * Drives a human NPC's reactions. Each frame, Update dispatches on the behaviour State to a
 * per-state handler that polls Timers. Sense and damage callbacks (OnVision, OnDanger, OnAlert,
 * OnDamage, OnScreamStart, OnGrabbed) move State between Idle, Alerted, Fleeing, Charging,
 * Attacking, Scared, Screamed and Attacked. Attitude decides whether a seen target is charged,
 * fired on from place, or fled from. Vision aiming tweens the vision cone's deviation angle with
 * DOTween and keeps those tweens in aimToward and aimDeviation, so StopAimTweens can kill them.
 * OnStateChanged stops most timers, which is why handlers start their timers lazily when they find
 * them unstarted. Alerts are relayed by spawning pooled AlertEffect objects, and
 * ResetHumanBehaviour restores runtime fields when the object is despawned.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;

///<summary>Controller responsible for all Entity logic. Initializes Entity logic and assets and updates it
//according to its state. Reproduces Entity actions according to its current state.
///<see cref="BaseBehaviour"/>
///<see cref="HumanState"/>
///</summary>


[SerializeInEditor("Behaviour", true)]
[RequireComponent(typeof(HumanAnimationController))]
public class HumanBehaviour : CharacterBehaviour
{
    #region Editable Attributes

    /// <summary>
    /// Radius from where the entity can hear other entities alert.
    /// </summary>
    public float AlertRelayRadius = 4f;

    /// <summary>
    /// Scales the relay radius in RelayAlert when the alert source is not tagged with EnemyTag.
    /// Example: radius 4 with ratio 0.25 gives 1, which passes the 0.5 threshold and spawns an
    /// alerter; ratio 0.1 gives 0.4, so nothing is relayed. A ratio of 0 never relays non-enemy
    /// alerts.
    /// </summary>
    [Range(0, 1)]
    public float AlertRelayRatio;

    /// <summary>
    /// Pooled prefab that RelayAlert spawns when RelayAlertOverTime is false; the spawned instance
    /// is not kept after its radius and source are set.
    /// </summary>
    [SerializeField]
    private Transform oneshotAlerter;

    /// <summary>
    /// Pooled prefab that RelayAlert spawns when RelayAlertOverTime is true; the instance stays in
    /// alerter until AlertRelayTimer completes in Update or StopAllTimers despawns it.
    /// </summary>
    [SerializeField]
    private Transform continuousAlerter;

    /// <summary>
    /// If true, the entity will shout for help over time when hearing an alert. If false, the 
    /// entity will only shout for help once when hearing an alert.
    /// </summary>
    public bool RelayAlertOverTime;

    /// <summary>
    /// If true, the vision cone range and angle will be changed to good value that improve 
    /// pursuit of moving target
    /// </summary>
    public bool VisionFollowTarget;

    /// <summary>
    /// If true, the entity fall on the ground when its health points reach zero.
    /// </summary>
    [SerializeInEditor("Rise On Death", true)]
    public bool RiseOnDeath = true;

    /// <summary>
    /// The amount of ADN earned by the player when killing this entity.
    /// </summary>
    [SerializeInEditor("ADN Gain", true)]
    public int AdnGainOnDeath = GameConf.AdnGain;

    /// <summary>
    /// The behaviour of the entity towards another target.
    /// </summary>
    public HumanAttitude Attitude;

    /// <summary>
    /// When false, OnGrabbed returns at once, so the entity never enters the grabbed Attacked
    /// state, and UpdateAttackedState's release check never applies.
    /// </summary>
    public bool GrabbedOnAttacked = true;

    /// <summary>
    /// Indicates if the entity will move toward a target after setting it, or will stay still and 
    /// fire on the target instead.
    /// </summary>
    public bool MoveTowardStaticTargets = true;

    /// <summary>
    /// Defines the type of flip made by the entity when he did not notice any threats.
    /// If true, the flip interval and duration will be randomized. Else, the values will follow a fixed value.
    /// </summary>
    [SerializeInEditor("Random Flip", true)]
    public bool RandomFlip;

    /// <summary>
    /// Defines the interval of time between each flip when the entity did not noticed any threats.
    /// </summary>
    public Range FlipTimeRange;

    /// <summary>
    /// Defines the interval of time between each idle state. 
    /// </summary>
    public Range IdleChangeTimeRange;

    /// <summary>
    /// Seed used to generate random flip intervals and durations 
    /// </summary>
    [SerializeInEditor("Random Flip Seed", true)]
    public int RandomFlipSeed;

    [SerializeInEditor("Invert Rise Direction", true)]
    public bool InvertRiseDirection;

    /// <summary>
    /// Defines if the entity will be scared on Alert.
    /// </summary>
    [SerializeInEditor("Scared On Alert", true)]
    public bool SetScaredOnAlert;

    /// <summary>
    /// Defines if this entity is a VIP
    /// </summary>
    [SerializeInEditor("Is Vip", true)]
    public bool IsVip;

    /// <summary>
    /// Defines if this entity is contaminable.
    /// </summary>
    [SerializeInEditor(null, true, false, true)]
    public bool IsContaminable;

    /// <summary>
    /// Defines if the entity will ignore scream effects.
    /// </summary>
    public bool ResistScream;

    /// <summary>
    /// Defines if the entity will consider multiple input to attack
    /// or just the first one
    /// </summary>
    public bool AllowMultipleAttackers;

    /// <summary>
    /// Defines if the entity is invincible while attacking.
    /// </summary>
    public bool InvincibleOnAttack;

    /// <summary>
    /// Defines if the entity is ignoring all damages.
    /// </summary>
    public bool IgnoreDamages;

    /// <summary>
    /// Defines if the entity will flee before an IBoomerDash explodes.
    /// </summary>
    public bool FleeBeforeZombieExplode;

    #endregion

    #region Cached attributes
    /// <summary>
    /// Last danger accepted by OnDanger, assigned after its switch so the cases compare against the
    /// previous one. A fleeing entity with an empty weapon becomes scared when a different danger
    /// shows up. Cleared when the scare timer completes and on reset.
    /// </summary>
    private Transform previousDanger;
    /// <summary>
    /// Looping deviation tween started by AimDeviation; killed by StopAimTweens or by
    /// AimDeviation(false).
    /// </summary>
    private Tween aimDeviation;
    /// <summary>
    /// Holds either the main aim tween or, after OnTargetLost, the one-second delayed call. Either
    /// way StopAimTweens cancels it, which also cancels a pending return-to-previous-angle aim.
    /// </summary>
    private Tween aimToward;
    /// <summary>
    /// Angle stored by AimToward when saveCurrentAngle is true; OnTargetLost aims back to it one
    /// second after the target is lost.
    /// </summary>
    private float previousDeviationAngle;
    #endregion

    #region Serialize Attributes

    /// <summary>
    /// Cast from Asset.Asset in Initialize; the as cast yields null when the asset is not a
    /// HumanAsset. Default and aim vision settings, the moving attack attachment and the explosion
    /// assets are all read from it.
    /// </summary>
    public HumanAsset SharedAsset { get; private set; }

    #endregion

    #region Behaviours

    /// <summary>
    /// For human characters, it is the animator of its visual representation.
    /// </summary>
    public HumanAnimationController HumanAnimation { get; private set; }

    /// <summary>
    /// Component that manages the stop routine when this entity stucks.
    /// </summary>
    public Stopper Stopper { get { return this.Character.Components.Stopper; } }

    /// <summary>
    /// Component that manages all patroll logic and controller.
    /// </summary>
    public Patroller Patroller { get { return this.Character.Components.Patroller; } }

    /// <summary>
    /// Component that manages all interactions logic and controller.
    /// </summary>
    public Interact Interact { get { return this.Character.Components.Interact; } }

    /// <summary>
    /// Component that manages all alert logic and controller.
    /// </summary>
    public Trigger AlertZone { get { return this.Character.Components.AlertZone; } }

    /// <summary>
    /// Component that manages all alert logic and controller.
    /// </summary>
    public AlertReporter AlertReporter { get { return this.Character.Components.AlertReporter; } }

    /// <summary>
    /// Component responsible for throwing physical objects.
    /// </summary>
    public PhysicObjectThrower PhysicObjectThrower { get { return this.Character.Components.PhysicObjectThrower; } }

    #endregion

    #region Alert
    /// <summary>
    /// Set only by RelayAlert, when the alert source carries EnemyTag. HandleAlert consumes it once
    /// and clears it, and OnScreamStart discards it.
    /// </summary>
    private Vector3? alertPosition;
    public Vector3? AlertPosition { get { return alertPosition; } }
    [SerializeField]
    private bool cornered;
    /// <summary>
    /// Recorded by SaveMovingState before the mover is stopped (landing, target acquired, scream).
    /// AfterHitGround reads it to resume at DefaultSpeed and then clears it.
    /// </summary>
    public bool WasMoving { get; private set; }

    /// <summary>
    /// Effect used to relay alert around it.
    /// </summary>
    private AlertEffect alerter;

    /// <summary>
    /// Started for 0.5 s by the first direction change during a flight. A second change while it
    /// still runs is treated as being cornered. While it runs, grabs, hits and cornered reloads do
    /// not turn the entity toward the attacker or danger.
    /// </summary>
    public Timer FleeChangeDirection;
    /// <summary>
    /// Restarted by every sighting, ContinueAlert, RestartAlert and StartAlert. In Alerted, its
    /// completion stops the mover and plays the alert-end animation. Its Duration also sets how
    /// long IgnoreHumanAlertTimer runs after OnAlertEnd.
    /// </summary>
    public Timer AlertedTimer;
    public Timer AlertRelayTimer;
    /// <summary>
    /// While started, CanBeAlerted rejects alerts from sources without EnemyTag. OnAlertEnd starts
    /// it and StartAlert stops it.
    /// </summary>
    public Timer IgnoreHumanAlertTimer;
    /// <summary>
    /// Started by Flee. When it completes while fleeing, the entity turns around and re-alerts if
    /// it can; otherwise the check is repeated every 0.5 s.
    /// </summary>
    public Timer FleeingTimer;
    public Timer ScaredTimer;
    /// <summary>
    /// Drives idle turning: started with durations drawn from FlipTimeRange while standing idle
    /// with RandomFlip, and stopped whenever the mover leaves Stand.
    /// </summary>
    public Timer FlipTimer;
    public Timer ScreamedTimer;
    /// <summary>
    /// Started by OnTargetLost when vision does not follow the target. On completion in Alerted,
    /// the entity stops and plays the alert stand animation.
    /// </summary>
    public Timer TargetLostTimer;
    #endregion

    #region engine methods
    /// <summary>
    /// The base initialization runs only when CanExecute, but SharedAsset is assigned in every
    /// case.
    /// </summary>
    public override void Initialize()
    {
        if (this.CanExecute)
            base.Initialize();
        this.SharedAsset = Asset.Asset as HumanAsset;
    }

    /// <summary>
    /// Makes the Vip tag mirror IsVip in both directions, so a deserialized false removes a tag
    /// left from earlier.
    /// </summary>
    public override void OnGameObjectDeserialized()
    {
        if (IsVip)
            this.Tags.AddTags(Tag.Vip);
        else
            this.Tags.RemoveTags(Tag.Vip);
    }

    protected override void OnCreate()
    {
        base.OnCreate();
        this.HumanAnimation = AnimationController as HumanAnimationController;
    }

    void OnPaint()
    {
        // The integer overload of Unity's Random.Range excludes its maximum, so the seed falls in
        // -10000..9999.
        this.RandomFlipSeed = UnityEngine.Random.Range(-10000, 10000);
    }

    /// <summary>
    /// Unfreezes the entity and registers it with the kill-humans end condition; OnDespawned
    /// unregisters it.
    /// </summary>
    void OnSpawned()
    {
        Freeze(false);
        EndGameCondition.Instance.KillHumanCondition.Add(this);
    }

    public override void SetIdle()
    {
        // After the base call, aim tweens are killed, StopCurrentAction sets State to Idle and
        // drops the weapon target, and StopAllTimers also despawns any continuous alerter.
        base.SetIdle();
        this.StopAimTweens();
        this.StopCurrentAction();
        this.StopAllTimers();
    }

    public override void SetActive(bool active)
    {
        // The end-condition list is updated only when the requested state differs from enabled,
        // which is read before enabled is assigned below. Example: SetActive(true) on a disabled
        // entity adds it once; a second SetActive(true) finds enabled already true and adds
        // nothing.
        if (active)
        {
            if (!this.enabled)
            {
                EndGameCondition.Instance.KillHumanCondition.Add(this);
            }
        }
        else
        {
            if (this.enabled)
            {
                EndGameCondition.Instance.KillHumanCondition.Remove(this);
            }
        }

        this.EnableSenses(active);
        this.EnableSelection(active);
        this.Capsule.enabled = active;
        this.enabled = active;

        // A deactivated entity is also halted so it does not keep moving while its senses and
        // capsule are off.
        if (!active)
            this.Mover.Stop();

        this.HumanAnimation.SetActive(active);
    }

    public override void InitializeDefaultSpeed()
    {
        // Without a Mover the DefaultSpeed is left unchanged.
        if (this.Mover != null)
            this.DefaultSpeed = MoveSpeed.Walk;
    }

    public override void OnMutationStart(CharacterMutation mutation, bool playAnimation)
    {
    }

    void Update()
    {
        // State handlers and the alerter despawn run only while not frozen.
        if (!Frozen)
        {
            switch (this.State)
            {
                case BehaviourState.Idle: UpdateIdleState(); break;
                case BehaviourState.Alerted: UpdateAlertedState(); break;
                case BehaviourState.Fleeing: UpdateFleeingState(); break;
                case BehaviourState.Attacked: UpdateAttackedState(); break;
                case BehaviourState.Scared: UpdateScaredState(); break;
                case BehaviourState.Screamed: UpdateScreamState(); break;
                case BehaviourState.Charging: UpdateChargingState(); break;
            }

            // With over-time relaying, the continuous alerter spawned by RelayAlert is returned to
            // the pool once AlertRelayTimer, started with the fleeing duration, completes.
            if (this.RelayAlertOverTime && this.AlertRelayTimer.IsComplete())
            {
                GamePoolManager.Instance.Despawn(alerter.transform);
                alerter = null;
            }
        }

        // Runs every frame, frozen or not, after the state handler. UpdateChargingState's
        // HasVisibleTarget therefore sees only a target set since the previous Update.
        this.Weapon.RemoveVisibleTarget();

    }

    private void UpdateIdleState()
    {
        // An acting patrol is left alone and an interrupted one is resumed with senses on. Only in
        // the remaining patrol states do the flip and sense checks below run.
        switch (this.Patroller.State)
        {
            case Patroller.PatrolState.Acting: 
                break;
            case Patroller.PatrolState.Interrupted: 
                this.ResumePatrol(); 
                break;
            default:
                // Any movement cancels the pending idle flip, so flipping only happens while
                // standing.
                if (this.Mover.State != MoveableState.Stand)
                {
                    this.FlipTimer.Stop();
                    break;
                }
                if (this.RandomFlip)
                {
                    // Each interval drawn uses the current seed and then advances it by one.
                    // Example: with RandomFlipSeed 5, the first interval comes from GetRandom(5),
                    // the next from GetRandom(6), and the field is left at 7.
                    if (!this.FlipTimer.Started)
                        this.FlipTimer.Start(this.FlipTimeRange.GetRandom(this.RandomFlipSeed++));

                    if (this.FlipTimer.IsComplete())
                    {
                        this.FlipTimer.Start(this.FlipTimeRange.GetRandom(this.RandomFlipSeed++));
                        if (this.State == BehaviourState.Idle && this.Mover.State == MoveableState.Stand)
                            this.HumanAnimation.PlayTurn();
                    }
                }
                // Turns senses back on while idle once the mover stands, or moves while grounded.
                // This covers senses switched off by OnApplyForce, OnFall or a flight.
                if (!Frozen && !this.SensesEnabled &&
                    (this.Mover.IsGrounded && this.Mover.State == MoveableState.Moving ||
                    this.Mover.State == MoveableState.Stand))
                    this.EnableSenses(true);
                break;
        }
    }

    /// <summary>
    /// Senses are enabled before the patrol resumes, so a resumed patrol reacts to sightings again.
    /// </summary>
    private void ResumePatrol()
    {
        this.EnableSenses(true);
        this.Patroller.Resume();
    }

    private void UpdateAlertedState()
    {
        // OnStateChanged stops this timer, so it is restarted here the first frame the entity is
        // found Alerted without it running.
        if (!this.AlertedTimer.Started)
            this.AlertedTimer.Start();

        if (this.AlertedTimer.IsComplete())
        {
            this.Mover.Stop();
            this.HumanAnimation.PlayAlertEnd();
        }

        // After a lost target's grace time, the entity stops, re-enters Alerted with a fresh
        // AlertedTimer and plays the standing alert animation.
        if (this.TargetLostTimer.IsComplete())
        {
            this.WasMoving = false;
            this.Mover.Stop();
            this.ContinueAlert();
            this.HumanAnimation.PlayAlertStand();
        }

        // Uses the asset's VisionFollowTarget flag, not the component field. If the attacker is
        // still targeting but has no target, the loss is reported through the character so the
        // usual OnTargetLost path runs.
        if (this.SharedAsset.VisionFollowTarget && this.Attacker.Targeting && !this.Attacker.HasTarget())
            this.Character.OnTargetLost();

    }

    private void UpdateFleeingState()
    {
        // UpdateFleeingState is only dispatched in Fleeing, so this check is always true when
        // reached from Update.
        if (this.State == BehaviourState.Fleeing)
        {
            if (!this.FleeingTimer.Started)
                this.FleeingTimer.Start();

            if (this.FleeingTimer.IsComplete())
            {
                // A flight started with FleeBeforeZombieExplode turns senses off in Flee, so they
                // are restored here along with the cornered and explosion-flight flags.
                if (this.FleeBeforeZombieExplode)
                {
                    this.EnableSenses(true);
                    this.cornered = false;
                    this.fleeingExplosion = false;
                }

                // Turning back is only allowed on solid ground with no weapon target and no climb,
                // fall, push or step in progress. Otherwise the check is retried after 0.5 s.
                if (this.Mover.IsGrounded && !this.Weapon.HasTarget() &&
                    this.Mover.State != MoveableState.Climbing &&
                    this.Mover.State != MoveableState.Falling &&
                    this.Mover.State != MoveableState.Pushed &&
                    this.Mover.State != MoveableState.Stepping)
                {
                    this.Mover.Stop();
                    this.Mover.InvertOrientation();
                    this.RestartAlert();
                }
                else
                    this.FleeingTimer.Start(0.5f);
            }
        }
    }

    /// <summary>
    /// Change the behaviour state of the entity when the entity is blocked by some obstacle on his
    /// front when he is fleeing.
    /// </summary>
    /// <param name="changeDirection"></param>
    private void SetCorneredOnFlee(bool changeDirection)
    {
        if (this.Frozen)
            return;

        // Three outcomes: a fleeing entity becomes cornered, a charging one just stops, and any
        // other grounded entity that is not attacking is given the inverted orientation with speed
        // None.
        if (this.State == BehaviourState.Fleeing)
        {
            this.cornered = true;
            
            if (changeDirection)
                this.Mover.InvertOrientation();

            this.Mover.Stop();
            // Fearful humans turn scared. Others are set to Alerted by direct assignment, which,
            // unlike ContinueAlert, leaves AlertedTimer to be started lazily by
            // UpdateAlertedState.
            if (this.Attitude == HumanAttitude.Fearfull)
                this.SetScared();
            else
                this.State = BehaviourState.Alerted;
        }
        else if (this.State == BehaviourState.Charging)
            this.Mover.Stop();
        else if (this.Attacker.State != AttackerState.Attacking &&
                 this.Mover.IsGrounded)
            this.Mover.Move(this.Mover.Orientation.Invert(), MoveSpeed.None);
    }

    private void UpdateAttackedState()
    {
        // Releases a grab when the assailant is gone, inactive in the hierarchy, or now targets
        // something other than this transform. The entity then stands alerted again, reporting the
        // alert start.
        if (this.GrabbedOnAttacked && 
            (this.IsGrabbed && 
             (this.Assailant == null || 
              !this.Assailant.gameObject.activeInHierarchy || 
              this.Assailant.Target != this.transform)))
        {
            this.CancelGrab();
            this.Assailant = null;

            if (!this.AllowMultipleAttackers)
                this.IgnoredByAttacker(false);

            this.Mover.Stop();
            this.RestartAlert();
            this.HumanAnimation.PlayAlertStand();
        }
    }

    private void UpdateScaredState()
    {
        // Entering Scared through SetScared normally starts the timer already. This path covers a
        // Scared state reached with the timer stopped, and raises OnScared once for it.
        if (!this.ScaredTimer.Started)
        {
            this.ScaredTimer.Start();
            this.Character.OnScared();
        }

        // Once the scare ends, cornered and previousDanger are cleared, so the next danger starts
        // a fresh flight instead of another scare.
        if (this.ScaredTimer.IsComplete())
        {
            this.cornered = false;
            this.previousDanger = null;
            this.RestartAlert();
        }
    }

    private void UpdateScreamState()
    {
        // ScreamedTimer is started by OnScreamStart; its completion hands the end of the scream to
        // the animation controller.
        if (this.ScreamedTimer.IsComplete())
            this.HumanAnimation.OnScreamEnd();
    }

    private void UpdateChargingState()
    {
        // Charging lasts only while the weapon saw the target this frame; otherwise the character
        // reports the loss.
        if (!this.Weapon.HasVisibleTarget())
            this.Character.OnTargetLost();
    }

    protected override void OnStateChanged()
    {
        // Every state change kills the per-state timers and recentres the vision cone.
        // FleeChangeDirection, IgnoreHumanAlertTimer and AlertRelayTimer are not stopped here, so
        // they carry across states.
        base.OnStateChanged();
        this.FlipTimer.Stop();
        this.ScreamedTimer.Stop();
        this.AlertedTimer.Stop();
        this.fleeingExplosion = false;
        this.FleeingTimer.Stop();
        this.ScaredTimer.Stop();
        this.VisionCone.ResetDirection();
        this.TargetLostTimer.Stop();
    }

    public override void OnDirectionChange()
    {
        this.VisionCone.ResetDirection();
        // While fleeing, the first direction change arms a 0.5 s window. A second change inside
        // that window counts as cornered, without inverting the orientation again.
        if (this.State == BehaviourState.Fleeing)
        {
            FleeChangeDirection.Update();
            if (!FleeChangeDirection.Started)
                FleeChangeDirection.Start(0.5f);
            else
                this.SetCorneredOnFlee(false);
        }
    }

   
    public override void OnSpeedChange()
    {
        // Every speed change clears attacker ignoring and idles the weapon before the
        // speed-specific handling.
        this.IgnoredByAttacker(false);
        this.Weapon.Idle(true);

        switch (this.Mover.CurrentSpeed)
        {
            // Stopping drops the moving attack and the explosion-flight flag, and a stopped flight
            // gets its senses back.
            case MoveSpeed.None:
                fleeingExplosion = false;
                this.StopMovingAttack();
                if (this.State == BehaviourState.Fleeing)
                    this.EnableSenses(true);
                break;
            // Any real movement clears cornered, aiming, the stopper, climbing state, the weapon
            // target and the assailant, and restores the default vision cone.
            default:
                this.cornered = false;
                this.StopAimTweens();
                this.Stopper.SetActive(false);
                this.Climber.ResetState();
                this.Weapon.RemoveTarget();
                this.Assailant = null;
                this.ResetVision();
                break;
        }
    }

    protected override void CancelClimb()
    {
        // Abandoning a climb resets the stepping animation and lets the mover fall.
        this.HumanAnimation.ResetStepping();
        this.Mover.Fall();
    }

    public void ResetVision()
    {
        // Restores the cone's default ray count, angle and distance from SharedAsset with zero
        // deviation. AimToward, AimTarget and UpdateVision switch it to the Aim* values.
        this.VisionCone.RayCount = this.SharedAsset.RayCount;
        this.VisionCone.Angle = this.SharedAsset.FieldOfView;
        this.VisionCone.Distance = this.SharedAsset.Distance;
        this.VisionCone.DeviationAngle = 0f;
        this.VisionCone.UpdateAngles(true);
    }

    public override void OnStuck()
    {
        // Being stuck is handled like a blocked flight, turning the entity around.
        this.SetCorneredOnFlee(true);
    }

    public override void OnImminentFall()
    {
        // A ledge ahead is handled like a blocked flight, so a fleeing human turns instead of
        // falling.
        this.SetCorneredOnFlee(true);
    }

    /// <summary>
    /// On an external push, stepping and attacker ignoring are always reset. When senses are not
    /// ignored, the entity also ends Alerted with senses off and no weapon target until it lands or
    /// goes idle.
    /// </summary>
    public override void OnApplyForce()
    {
        this.Character.AfterStepping(false);
        this.IgnoredByAttacker(false);

        if (this.SensesIgnored)
            return;

        // SetIdle stops all timers before ContinueAlert starts AlertedTimer again, so the alert
        // begins fresh.
        this.SetIdle();
        this.ContinueAlert();
        this.EnableSenses(false);
        this.Weapon.RemoveTarget();
    }

    public override void OnHitGround(float velocity)
    {
        this.EnableSenses(true);
        // Landing at or above MinLandingVelocity applies fall damage.
        if (velocity >= this.MinLandingVelocity)
            this.ApplyFallDamage(velocity);
        // Saved before Stop so WasMoving reflects the speed held at landing; AfterHitGround uses
        // it.
        this.SaveMovingState();
        this.Mover.Stop();
    }

    public override void OnHitWall(Vector2 normal)
    {
        // gravity cannot handle hit in air. so it need to add a push
        if (!Mover.IsGrounded)
            this.Body.AddForce((normal + Vector2.down) * 0.5f, ForceMode2D.Impulse);
    }

    public void AfterHitGround()
    {
        // Resumes movement after landing in priority order: stop on a moving platform, let a
        // following or pushed patrol handle it, keep running if fleeing, or resume DefaultSpeed if
        // moving before. WasMoving is cleared in every case.
        if (this.Mover.OnMovingObject)
        {
            this.Mover.Stop(true);
        }
        else if (this.Patroller.State == Patroller.PatrolState.Following || 
                 this.Patroller.State == Patroller.PatrolState.Pushed)
        {
            this.Patroller.OnHitGround();
        }
        else if (this.State == BehaviourState.Fleeing)
        {
            this.Mover.Move(MoveSpeed.Run, true);
        }
        else if(this.WasMoving)
        {
            this.Mover.Move(this.DefaultSpeed, true);
        }

        this.WasMoving = false;
    }

    private void SaveMovingState()
    {
        this.WasMoving = this.Mover.CurrentSpeed != MoveSpeed.None;
    }

    public override void WillExplodeNearby(Vector3 position, float radius)
    {
        // Flees from the explosion point only when the option is on, the entity is not already
        // fleeing, screamed or in an explosion flight, is not frozen, and its senses are not
        // ignored.
        if (this.FleeBeforeZombieExplode && 
            (this.State != BehaviourState.Fleeing && this.State != BehaviourState.Screamed &&
             !fleeingExplosion && !this.Frozen) &&
            !this.SensesIgnored)
        {
            this.Flee(position);
        }
    }

    public override void CanStepOverWall()
    {
        this.Mover.CanStepOver();
    }

    public override void OnInteractNearby(GameObject interact)
    {
        // Only live objects tagged Interactable are considered, and only when the interact
        // component is ready.
        if (Frozen || interact == null || !interact.GetTags().HasAny(Tag.Interactable) || !this.Interact.IsReady())
            return;

        BaseBehaviour behaviour = this.Interact.GetInteractableBehaviour(interact);
        var state = this.Interact.GetInteractableState(interact);

        // Handles only doors in the Inactive state. The previous speed is kept from Stop, resumed
        // if the interaction succeeds, and a failed interaction counts as cornered with a turn.
        if (behaviour is DoorBehaviour && state == InteractableState.Inactive)
        {
            var lastSpeed = this.Mover.Stop();
            if (this.Interact.TryInteract(interact))
                this.Mover.Move(lastSpeed);
            else
            {
                this.SetCorneredOnFlee(true);
            }
        }
    }

    public override void OnVision(GameObject target)
    {
        // Sightings are ignored while grabbed, during StartAlert, or for a destroyed target, since
        // Unity objects compare false once destroyed.
        if (this.IsGrabbed || this.State == BehaviourState.StartAlert || !target)
            return;

        // Every accepted sighting restarts the alert time and marks the target visible for this
        // frame, before the state-specific reaction.
        this.AlertedTimer.Start();
        this.Weapon.SetVisibleTarget(target.transform);

        switch (this.State)
        {
            case BehaviourState.Idle:
                // An idle human alerts through the character, using the target's position and its
                // own relay radius.
                this.Character.OnAlert(target, target.transform.position, AlertRelayRadius);
                break;
            case BehaviourState.Alerted:
            case BehaviourState.Fleeing:
            case BehaviourState.Charging:
            case BehaviourState.Attacking:
                this.HandleTarget(target.transform);
                break;
            case BehaviourState.Scared:
                this.Mover.Stop();
                break;
        }

        // Runs after the reaction, so it uses the attack target HandleTarget may have just set.
        this.UpdateVision(target);
    }

    public override void OnVisionLost(GameObject target)
    {
        // Only losing sight of the current attack target matters: the weapon drops it and returns
        // to aiming.
        if (target.transform == Attacker.Target)
        {
            this.Weapon.RemoveTarget();
            this.Weapon.Aim();
        }
    }

    public override bool CanAttack()
    {
        // Reloading blocks attacks on top of the base conditions.
        return this.Weapon.State != WeaponState.Reloading && base.CanAttack();
    }

    private void HandleTarget(Transform target)
    {
        // Targets not closer than the current one are ignored, so the nearest threat keeps
        // priority.
        if (!this.Attacker.IsCloserThanCurrentTarget(target))
            return;

        this.Patroller.Interrupt(); // human ignore patroll when visioning any
        // A fleeing human with an empty weapon turns scared when a new threat differs from the
        // last danger.
        if (this.State == BehaviourState.Fleeing && 
            this.Weapon.State == WeaponState.Empty && 
            this.previousDanger != null &&
            this.previousDanger != target)
            this.SetScared();
        else
        {
            switch (this.Attitude)
            {
                case HumanAttitude.Nothing: 
                    break;
                case HumanAttitude.Combative:
                    // Charges only when the climber can move forward. A static target is charged
                    // when out of attack range. A moving target heading the same way while the
                    // entity moves is compared with the moving attack range. Any other moving
                    // target is compared with the aim range. Example: a static target beyond
                    // attack range gives moveToTarget true and a charge.
                    bool moveToTarget = this.Climber.CanMoveForward();
                    if (moveToTarget)
                    {
                        if (!this.Weapon.IsTargetMoving(target))
                            moveToTarget = !this.Weapon.IsInAttackRange(target);
                        else if (this.Mover.State == MoveableState.Moving && 
                                 this.Weapon.TargetHasSameDirection(target))
                            moveToTarget = !this.Weapon.IsInMovingAttackRange(target);
                        else
                            moveToTarget = !this.Weapon.IsInAimRange(target);
                    }

                    this.AttackTarget(moveToTarget, target);
                    break;
                case HumanAttitude.Neutral:
                    // Neutral humans charge only when MoveTowardStaticTargets is set, the target
                    // is static and out of moving attack range, and the way ahead is clear;
                    // otherwise they fire from place.
                    bool moveToTargetNeutralAttitute = this.MoveTowardStaticTargets &&
                                                       !this.Weapon.IsTargetMoving(target) &&
                                                       !this.Weapon.IsInMovingAttackRange(target) &&
                                                       this.Climber.CanMoveForward();
                    this.AttackTarget(moveToTargetNeutralAttitute, target);
                    break;
                case HumanAttitude.Fearfull:
                    // An already fleeing fearful human is treated as cornered without turning,
                    // which for Fearful ends in Scared.
                    if (this.State == BehaviourState.Fleeing)
                        this.SetCorneredOnFlee(false);
                    else
                        this.Flee(target.position);
                    break;
            }
        }
    }

    private void AttackTarget(bool moveToTarget, Transform target)
    {
        var move = this.CanMove();
        var attack = this.CanAttack();
        
        // Acting requires both moving and attacking. A human that can move but cannot attack flees
        // only when its weapon is Empty; one that cannot move does nothing here.
        if (move && attack)
            if (moveToTarget)
                this.MoveToTarget(target);
            else 
                this.SetTarget(target);
        else if (move && this.Weapon.State == WeaponState.Empty)
            this.Flee(target.position);
    }

    public void Explode(int explosionIndex)
    {
        // Freezes, disarms and hides the entity before spawning the explosion asset chosen by
        // explosionIndex at its position and killing it. explosionIndex must be a valid index into
        // SharedAsset.ExplosionAssets.
        this.Freeze(true);
        this.Attacker.RemoveTarget();
        this.Health.SetInvincible(true);
        this.Mover.Stop();
        this.EnableSelection(false);
        this.EnableSenses(false);
        this.SharedAsset.ExplosionAssets[explosionIndex].CreateGameObject(null, transform.position, true);
        this.Health.Kill();
    }

    public override bool CanMove()
     {
         // A grabbed human cannot move, whatever the base allows.
         return !this.IsGrabbed && base.CanMove();
     }

    private void MoveToTarget(Transform target)
    {
        this.State = BehaviourState.Charging;
        // Runs toward the target's position as it is now; later moves of the target are picked up
        // through further OnVision calls.
        this.Mover.MoveToward(target.position, MoveSpeed.Run);
    }

    private void SetTarget(Transform target)
    {
        // Faces the target and stops. Re-targeting the current target only resumes targeting; a
        // new target replaces the current one only when there is none or it is closer.
        this.VisionCone.ResetDirection();
        this.Mover.LookToward(target.position);
        this.Mover.Stop();
        if (this.Weapon.IsTarget(target))
            this.Weapon.Attack.Targeting = true;
        else if (!this.Weapon.HasTarget() || this.Weapon.CloserThanCurrentTarget(target))
            this.Weapon.SetTarget(target);
    }

    public override void AimToward(float angle, bool speedBased, float setAngleDuration, bool playStartAim, bool playDeviations,
        bool keepAlerted, Range stayDeviationAngle, float deviationDuration, bool saveCurrentAngle, Action onComplete = null)
    {
        // Aims only when the component field VisionFollowTarget is set, switching the cone to the
        // asset's aim settings.
        if (this.VisionFollowTarget)
        {
            if (saveCurrentAngle)
                this.previousDeviationAngle = angle;

            // Keeps the entity Alerted with a fresh AlertedTimer for the start of the aim.
            this.ContinueAlert();

            this.StopAimTweens();
            this.Weapon.ForceAim();

            this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
            this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
            this.VisionCone.Distance = this.SharedAsset.AimDistance;

            // Tweens the cone's DeviationAngle to angle with InOutQuad, over setAngleDuration or
            // at that speed when speedBased. Each step rotates the effect animator, and completion
            // runs onComplete and then the deviation sweep.
            this.aimToward = DOTween.To(() => VisionCone.DeviationAngle,
                                   (amount) => VisionCone.DeviationAngle = amount,
                                   angle, setAngleDuration)
                           .SetSpeedBased(speedBased)
                           .SetEase(Ease.InOutQuad)
                           .OnUpdate(() => { this.UpdateTopRotation(keepAlerted); })
                           .OnComplete(() => 
                           { 
                               if(onComplete != null)
                                   onComplete();
                               // The first sweep goes toward the minimum for negative angles.
                               // Mathf.Sign returns 1 for 0, so an angle of 0 sweeps toward the
                               // maximum first.
                               this.AimDeviation(playDeviations, angle, keepAlerted, 
                                                 stayDeviationAngle, deviationDuration, Mathf.Sign(angle) < 0);
                           });
            if (playStartAim)
                this.HumanAnimation.StartAim();
            else
                this.HumanAnimation.Aim();
        }
    }

    private void AimTarget(float angle, float duration, bool keepAlerted)
    {
        if (this.VisionFollowTarget)
        {
            // Shooting is blocked while the aim tween runs and allowed again on completion. While
            // AllowAttack is false, UpdateVision does not override this tween with its own LookAt.
            this.AllowShooting(false);
            this.StopAimTweens();

            this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
            this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
            this.VisionCone.Distance = this.SharedAsset.AimDistance;

            this.aimToward = DOTween.To(() => VisionCone.DeviationAngle,
                                   (amount) => VisionCone.DeviationAngle = amount,
                                   angle, duration)
                           .SetEase(Ease.InOutQuad)
                           .OnUpdate(() => { this.UpdateTopRotation(keepAlerted); })
                           .OnComplete(() => { this.AllowShooting(true); });
        }
    }

    private void AllowShooting(bool allow)
    {
        this.Weapon.AllowAttack = allow;
    }

    private void AimDeviation(bool playDeviations, float defaultangle, bool keepAlerted, Range stayDeviationAngle, 
                              float setAngleDuration, bool targetMin)
    {
        if (playDeviations)
        {
            // Sweeps back and forth between defaultangle plus the range minimum and plus the range
            // maximum, each completion starting the opposite swing. Example: defaultangle -20 with
            // range -5..5 goes to -25, then -15, then -25, and so on until killed.
            var target = defaultangle + (targetMin ? stayDeviationAngle.MinValue : stayDeviationAngle.MaxValue);
            this.aimDeviation = DOTween.To(() => VisionCone.DeviationAngle,
                                      (amount) => VisionCone.DeviationAngle = amount,
                                      target, setAngleDuration)
                              .SetEase(Ease.InOutQuad)
                              .OnUpdate(() => { this.UpdateTopRotation(keepAlerted); })
                              .OnComplete(() => 
                              { 
                                  this.AimDeviation(true, defaultangle, keepAlerted, 
                                                    stayDeviationAngle, setAngleDuration, !targetMin); 
                              });
        }
        else
        {
            // With playDeviations false, no sweep starts and any running one is killed.
            this.aimDeviation.Kill();
        }
    }

    public override void StopAiming(bool playStopAim, bool resetVision)
    {
        // Ends vision aiming and returns the entity to Idle with AlertedTimer stopped, optionally
        // playing the stop-aim animation and restoring the default cone.
        if (this.VisionFollowTarget)
        {
            this.StopAimTweens();
            this.Weapon.StopForceAim();
            if (playStopAim)
                this.HumanAnimation.StopAim();
            if (resetVision)
                this.ResetVision();
            this.AlertedTimer.Stop();
            this.State = BehaviourState.Idle;
        }
    }

    private void UpdateTopRotation(bool keepAlerted)
    {
        // With keepAlerted, every tween step re-enters Alerted and reports an alert start, so the
        // alert does not expire while aiming.
        if (keepAlerted)
            this.RestartAlert();

        var angle = VisionCone.DeviationAngle;
        // The deviation is mirrored when facing left. Example: a deviation of 15 facing left
        // rotates the effect animator by -15 degrees.
        if (this.transform.right == Vector3.left)
            angle = -angle;

        this.HumanAnimation.EffectAnimator.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void UpdateVision(GameObject target)
    {
        // Only the current attack target, seen while attacks are allowed, steers the cone. Aim
        // tweens are killed and the cone looks at the target's aim position, clamped by
        // VisionAngleRange.
        if (this.VisionFollowTarget && 
            this.Weapon.AllowAttack && 
            target.transform == Attacker.Target)
        {
            this.RestartAlert();
            this.StopAimTweens();

            var angle = VisionCone.LookAt(this.GetTargetAimPosition(target), this.SharedAsset.VisionAngleRange);
            this.HumanAnimation.EffectAnimator.transform.localRotation = Quaternion.Euler(0f, 0f, angle);

            // With OverrideOnAim, the cone also switches to the asset's aim ray count, angle and
            // distance.
            if (this.SharedAsset.OverrideOnAim)
            {
                this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
                this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
                this.VisionCone.Distance = this.SharedAsset.AimDistance;
            }
        }
    }

    Vector3 GetTargetAimPosition(GameObject target)
    {
        Character targetCharacter;
        // Characters are aimed at their capsule position, other objects at their transform
        // position.
        if (target.GetComponent(out targetCharacter))
            return targetCharacter.Components.Capsule.GetPosition();
        else
            return target.transform.position;
    }

    /// <summary>
    /// Set only by Flee's cornered FleeBeforeZombieExplode branch. It keeps WillExplodeNearby from
    /// starting another flight, and is cleared on state change, on stopping, when timers stop, or
    /// when the fleeing timer completes with the option on.
    /// </summary>
    private bool fleeingExplosion;
    public override void OnDanger(GameObject dangerGo)
    {
        // Dangers are ignored when destroyed, during StartAlert or Attacked, when CanBeAlerted
        // refuses them, when tagged NoDanger, or while grabbed.
        if (!dangerGo || State == BehaviourState.StartAlert || State == BehaviourState.Attacked)
            return;

        if (!this.CanBeAlerted(dangerGo))
            return;

        if (dangerGo.HasAllTags(Tag.NoDanger))
            return;

        Transform danger = dangerGo.transform;

        if(IsGrabbed)
            return;

        switch (this.State)
        {
            case BehaviourState.Charging:
            case BehaviourState.Attacking:
                // While charging or attacking, a repeated danger or one other than the current
                // attack target goes through HandleTarget. A new danger in front is handled as in
                // Alerted and may start a flight.
                if (danger == previousDanger || 
                    (this.Attacker.HasTarget() && danger != this.Attacker.Target))
                    HandleTarget(danger);
                else if (this.Attacker.IsInFront(danger))
                    goto case BehaviourState.Alerted;
                break;

            case BehaviourState.Idle:
                // An idle human alerts through the character with the danger's position and its
                // own relay radius.
                this.Character.OnAlert(dangerGo, danger.position, AlertRelayRadius);
                break;
            case BehaviourState.Alerted:
                if (this.CanReactToDanger())
                    this.Flee(danger.position);
                break;
            case BehaviourState.Fleeing:
                // A fleeing human with an empty weapon turns scared when a different danger
                // appears.
                if (this.Weapon.State == WeaponState.Empty && this.previousDanger != null
                    && this.previousDanger != danger)
                    this.SetScared();
                break;
            case BehaviourState.Scared:
                // Another danger while scared restarts the scare.
                this.SetScared();
                break;
        }

        previousDanger = danger;
      }
   

    public override void OnWakeUp(GameObject waker)
    {
    }

    private bool CanReactToDanger()
    {
        bool reacting;
        // Melee fighters cannot react while firing, finishing an attack or reloading. Other
        // fighters cannot react while firing or starting to aim. Both must be able to move.
        if (this.Attacker.DamageType == DamageType.Melee)
        {            
            reacting = this.Weapon.State == WeaponState.Firing || this.Attacker.State == AttackerState.FinishAttack;
            return this.CanMove() && !reacting && this.Weapon.State != WeaponState.Reloading;
        }

        reacting = this.Weapon.State == WeaponState.Firing || this.Attacker.State == AttackerState.StartAiming;
        return this.CanMove() && !reacting;
    }

    public void Flee(Vector3 danger, bool runToward = false)
    {
        // A screamed human does not flee and keeps its patrol state. Any other human has its
        // patrol interrupted even when frozen.
        if (State == BehaviourState.Screamed)
            return;

        this.Patroller.Interrupt();

        if (this.Frozen)
            return;

        // Uncornered and grounded: flee at Run, away from the danger or toward it with runToward.
        // OnDamageEnd uses runToward for combative humans.
        if (!this.cornered)
        {
            if (this.Mover.IsGrounded)
            {
                // Started before the state change. If that change stops it through OnStateChanged,
                // UpdateFleeingState starts it again when it finds it unstarted.
                this.FleeingTimer.Start();
                this.State = BehaviourState.Fleeing;
                this.Weapon.RemoveTarget();
                if(runToward)
                    this.Mover.MoveToward(danger, MoveSpeed.Run);
                else
                    this.Mover.MoveOpposite(danger, MoveSpeed.Run);

                // With FleeBeforeZombieExplode, senses stay off during the flight;
                // UpdateFleeingState restores them when the timer completes.
                if (this.FleeBeforeZombieExplode)
                {
                    this.EnableSenses(false);
                    this.Weapon.RemoveTarget();
                }
            }
        }
        else if (this.Attitude != HumanAttitude.Fearfull)
        {
            // Cornered non-fearful humans with FleeBeforeZombieExplode face the danger and run at
            // it, marking an explosion flight with senses off.
            if (this.FleeBeforeZombieExplode)
            {
                if (this.Mover.IsGrounded)
                {
                    this.fleeingExplosion = true;
                    this.FleeingTimer.Start();
                    this.State = BehaviourState.Fleeing;
                    this.Weapon.RemoveTarget();
                    this.Mover.LookToward(danger);
                    this.Mover.Move(MoveSpeed.Run);
                    this.EnableSenses(false);
                }
            }
            else if (this.Weapon.State == WeaponState.Reloading && 
                     this.Weapon.ReloadType == ReloadType.ShellByShell)
            {
                if (!this.FleeChangeDirection.Started)
                    this.Mover.LookToward(danger);
                this.Weapon.Idle(true);
            }
        }
        else if(this.Weapon.State == WeaponState.Empty)
            this.SetScared();
    }

    public void ContinueAlert()
    {
        // Stays alerted and restarts the alert time without reporting a new alert start.
        this.State = BehaviourState.Alerted;
        this.AlertedTimer.Start();
    }

    public void RestartAlert()
    {
        // Like ContinueAlert, but also reports the alert start to the alert reporter.
        this.State = BehaviourState.Alerted;
        this.AlertedTimer.Start();
        this.AlertReporter.ReportAlertStart();
    }

    public void StartAlert()
    {
        // StartAlert is the state in which OnVision and OnDanger ignore input. Human alerts are
        // accepted again at once, and the alert is reported and signalled.
        State = BehaviourState.StartAlert;
        AlertedTimer.Start();
        IgnoreHumanAlertTimer.Stop();
        AlertReporter.ReportAlertStart();
        this.Character.Components.CharacterSignalProxy.SendAlerted();
    }

    public override void OnAlert(GameObject alert)
    {
        // Destroyed or null alerts are ignored. Otherwise the alert is routed through the
        // character with the source position and this entity's relay radius.
        if(alert)
            this.Character.OnAlert(alert, alert.transform.position, this.AlertRelayRadius);
    }

    public override void OnAlert(GameObject alert, Vector3 position, float radius)
    {
        // Entity don't need to reanalize sense state once it's sense is ignored.
        if (this.SensesIgnored)
            return;

        // A null alert, as sent when a scream ends, skips the source checks and only needs
        // CanReactToAlert.
        if(alert)
        {
            // The return here means that the combat state have alert priority
            if (!this.CanBeAlerted(alert))
                return;
        }
        else if (!this.CanReactToAlert())
            return;

        // Human ignore patroll when alerted
        this.Patroller.Interrupt();
        // Every accepted alert raises the alert sound level, even one that ends in a scare.
        GameSoundManager.Instance.UpdateAlert(1f);

        if (this.SetScaredOnAlert)
        {
            this.SetScared();
            return;
        }

        switch (this.State)
        {
            // An idle human stops, starts the alert and relays it to others; this is the only case
            // that relays.
            case BehaviourState.Idle:
                this.Mover.Stop();
                this.StartAlert();
                this.RelayAlert(alert, position, radius);
                break;
            case BehaviourState.Alerted:
                // An already alerted human restarts and reports the alert for enemy sources and
                // only extends it for others. A null alert does nothing here.
                if (alert)
                {
                    if (alert.HasAnyTags(this.EnemyTag))
                        this.RestartAlert();
                    else
                        this.ContinueAlert();
                }
                break;
            case BehaviourState.Scared:
                this.SetScared();
                break;
        }
    }

    public void OnAlertEnd()
    {
        // Non-enemy alerts are ignored for one alert duration after an alert ends. The alert end
        // is reported and the entity goes idle, moving again only when the mover is set to move on
        // start.
        this.IgnoreHumanAlertTimer.Start(this.AlertedTimer.Duration);
        this.AlertReporter.ReportAlertEnd();
        this.Character.OnIdle();

        if(this.Mover.MoveOnStart)
            this.Mover.Move(this.DefaultSpeed);
        else
            this.Mover.Stop();
    }

    bool CanBeAlerted(GameObject alert)
    {
        // An entity never alerts itself.
        if (alert == this.gameObject && alert != null)
            return false;

        if (!this.CanReactToAlert())
            return false;

        // IsComplete is called before Started is read below.
        this.IgnoreHumanAlertTimer.IsComplete();

        // While human alerts are ignored, only sources with EnemyTag get through. Both callers
        // pass a live object.
        if (this.IgnoreHumanAlertTimer.Started && !alert.HasAnyTags(this.EnemyTag))
            return false;

        // Sneaky sources alert only when in front. Example: a sneaky source behind gives false,
        // and a non-sneaky one passes wherever it is.
        bool sneaky = alert.HasAllTags(Tag.Sneaky);
        bool front = this.Attacker.IsInFront(alert.transform);

        return !sneaky || front;
    }

    bool CanReactToAlert()
    {
        // Requires not frozen, senses not ignored, and not screamed, attacked, charging or
        // grabbed. The mover must also stand on the ground or be moving; a moving entity need not
        // be grounded.
        return !this.Frozen && !this.SensesIgnored && this.State != BehaviourState.Screamed && 
               this.State != BehaviourState.Attacked && this.State != BehaviourState.Charging && !this.IsGrabbed &&
              ((this.Mover.IsGrounded && this.Mover.State == MoveableState.Stand) || this.Mover.State == MoveableState.Moving);
    }

    private void RelayAlert(GameObject alert, Vector3 position, float radius)
    {
        // Enemy sources keep the full radius and leave their position for HandleAlert. Other
        // sources have the radius scaled by AlertRelayRatio.
        if(alert && alert.HasAnyTags(this.EnemyTag))
            this.alertPosition = position;
        else
            radius *= AlertRelayRatio;

        // Radii of 0.5 or less spawn nothing. The alerter is spawned under the alert zone's
        // transform.
        if(radius > 0.5f)
        {
            Transform spawned;
            if(this.RelayAlertOverTime)
                spawned = GamePoolManager.Instance.Spawn(this.continuousAlerter, AlertZone.transform);
            else
                spawned = GamePoolManager.Instance.Spawn(this.oneshotAlerter, AlertZone.transform);

            this.alerter = spawned.GetComponent<AlertEffect>();
            this.alerter.AlertRadius = radius;
            this.alerter.Alerter = gameObject;
            // Continuous alerters stay referenced so Update can despawn them once AlertRelayTimer
            // completes, or StopAllTimers when it stops the timer. One-shot alerters are dropped
            // straight away, so Update never despawns them.
            if(this.RelayAlertOverTime)
                this.AlertRelayTimer.Start(this.FleeingTimer.Duration);
            else
                this.alerter = null;
        }
    }

    public void HandleAlert()
    {
        // Always ends in Alerted. A stored enemy position makes combative humans run to it and
        // neutral or fearful ones look at it, and it is used only once.
        this.State = BehaviourState.Alerted;

        // Human will always follow the alert
        if (this.alertPosition.HasValue)
        {
            switch (Attitude)
            {
                case HumanAttitude.Nothing:
                    break;
                case HumanAttitude.Combative:
                    Mover.MoveToward(alertPosition.Value, MoveSpeed.Run);
                    break;
                case HumanAttitude.Neutral:
                case HumanAttitude.Fearfull:
                    Mover.LookToward(alertPosition.Value);
                    break;
            }

            this.alertPosition = null;
        }
       
    }

    private void SetScared()
    {
        // The state is set before the check, so a scare entered from another state, whose change
        // stops ScaredTimer, raises OnScared. When the timer is still running, it is only
        // restarted without a second OnScared.
        this.Patroller.Interrupt();
        this.State = BehaviourState.Scared;
        if (!this.ScaredTimer.Started)
            this.Character.OnScared();
        this.ScaredTimer.Start();
    }

    public override void OnIdle()
    {
        this.State = BehaviourState.Idle;
    }

    public override void ApplyMutationFromBlocker(CharacterMutation mutation)
    {
    }

    public override void OnTargetAcquired()
    {
        // Acquisition is ignored while frozen or grabbed.
        if (this.Frozen || this.State == BehaviourState.Attacked)
            return;

        // With vision following, the cone turns toward the target's aim position in 0.25 s,
        // keeping the entity alerted while it turns.
        if (this.VisionFollowTarget)
        {
            var angle = this.VisionCone.GetAngle(GetTargetAimPosition(Attacker.Target.gameObject), this.SharedAsset.VisionAngleRange);
            this.AimTarget(angle, 0.25f, true);
        }
        // Movement is stopped after saving whether the entity was moving. An empty weapon starts
        // reloading, and the entity ends Attacking.
        this.TargetLostTimer.Stop();
        this.Stopper.SetActive(true);
        this.SaveMovingState();
        this.Mover.Stop();

        if(this.Weapon.IsEmpty)
        {
            ReloadWeapon();
        }

        this.State = BehaviourState.Attacking;
    }

    public override void OnTargetLost()
    {
        // Losses are ignored while frozen, attacked, fleeing, scared, screamed, or mid-attack.
        if (this.Frozen || 
            this.State == BehaviourState.Attacked || 
            this.State == BehaviourState.Fleeing || 
            this.State == BehaviourState.Scared || 
            this.State == BehaviourState.Screamed || 
            this.Attacker.State == AttackerState.Attacking || 
            this.Attacker.State == AttackerState.FinishAttack)
            return;

        if (this.VisionFollowTarget)
        {
            this.ContinueAlert();
            this.TargetLostTimer.Stop();

            // After one second, the cone returns to the saved previousDeviationAngle at a speed of
            // 10, since speedBased is true, and the patrol resumes on completion. The delay is
            // kept in aimToward, so StopAimTweens cancels it.
            this.aimToward = Timer.DelayedCall(1f, () =>
            {
                this.AimToward(this.previousDeviationAngle, true, 10f, false, false, false, 
                    default(Range), 0f, false, this.ResumePatrol);
            });
        }
        else if (this.Attacker.State != AttackerState.Aiming && this.Attacker.State != AttackerState.StartAiming)
        {
            this.ContinueAlert();
            this.TargetLostTimer.Start();
        }
    }

    public override void OnStopAiming()
    {
        // Ending an aim releases the stopper, idles the weapon unless reloading, reports a loss if
        // a target remains, and restores the default cone.
        this.StopAimTweens();
        this.Stopper.SetActive(false);
        if (this.Weapon.State != WeaponState.Reloading)
            this.Weapon.Idle(true);
        if (this.Attacker.HasTarget())
            this.Character.OnTargetLost();
        this.ResetVision();
    }

    public override void OnTargetMissed()
    {
    }

    public bool IsGrabbed { get; private set; }

    public override void OnGrabbed(Transform assailantTransform)
    {
        // Grabs are ignored when GrabbedOnAttacked is off or while stepping.
        if (!this.GrabbedOnAttacked || this.Mover.State == MoveableState.Stepping)
            return;

        this.StopAimTweens();
        this.Patroller.Interrupt();
        // The assailant is the Attacker found under the grabbing transform; UpdateAttackedState
        // releases the grab once it becomes invalid.
        this.Assailant = assailantTransform.GetComponentInChildren<Attacker>();

        // The entity turns to the grabber unless a flight turn is in progress. Unless
        // AllowMultipleAttackers is set, other attackers ignore it.
        if (!this.FleeChangeDirection.Started)
            this.Mover.LookToward(assailantTransform.position);
        this.Mover.Stop();

        if (!this.AllowMultipleAttackers)
            this.IgnoredByAttacker(true);

        this.Stopper.SetActive(false);
        this.Weapon.Idle(true);

        this.State = BehaviourState.Attacked;
        this.IsGrabbed = true;
    }

    private void CancelGrab()
    {
        this.IgnoredByAttacker(false);
        this.IsGrabbed = false;
    }

    /// <summary>
    /// Pooled instance of the "moving_attack" attachment, parented to this transform; at most one
    /// exists at a time.
    /// </summary>
    public Transform MovingAttack { get; private set; }

    public void StartMovingAttack()
    {
        // Does nothing when the asset has no "moving_attack" attachment or an instance already
        // exists.
        if (!this.SharedAsset.Attachments.ContainsKey("moving_attack"))
            return;

        var attackPrefab = this.SharedAsset.Attachments["moving_attack"].transform;
        if (this.MovingAttack == null)
        {
            this.MovingAttack = GamePoolManager.Instance.Spawn(attackPrefab, transform);
            // The prefab's local offset is copied so the instance sits where the prefab places it
            // relative to the entity.
            this.MovingAttack.localPosition = attackPrefab.localPosition;
        }
    }

    /// <summary>
    /// Called when the speed drops to None and on reset, returning the instance to the pool.
    /// </summary>
    public void StopMovingAttack()
    {
        if (this.MovingAttack != null)
        {
            GamePoolManager.Instance.Despawn(MovingAttack);
            this.MovingAttack = null;
        }
    }

    public override void OnAttackStart()
    {
    }

    public override void OnAttack()
    {
        // With InvincibleOnAttack, invincibility lasts from the attack until OnAttackStop runs
        // while not frozen.
        if (this.InvincibleOnAttack)
            this.Health.SetInvincible(true);
    }

    public override void OnAttackHit()
    {
        // A hit is applied only while the weapon is firing and the entity is not frozen.
        if (!this.Frozen && this.Weapon.State == WeaponState.Firing)
            this.Weapon.AttackHit();
    }

    public override void OnAttackStop()
    {
        // When not frozen, the target is dropped only if the weapon has none left, invincibility
        // from the attack is cleared, and the weapon returns to aiming.
        if (!this.Frozen)
        {
            if (!this.Weapon.HasTarget())
                this.Weapon.RemoveTarget();

            if (this.InvincibleOnAttack)
                this.Health.SetInvincible(false);

            this.Weapon.Aim();
        }
    }

    public override void OnReloaded()
    {
        // After reloading, the weapon returns to aiming.
        this.Weapon.Aim();
    }

    public void StopAimTweens()
    {
        // Kills both the main aim tween, or the pending delayed call, and the deviation sweep.
        this.aimToward.Kill();
        this.aimDeviation.Kill();
    }

    public override void ApplyMutationEffect(CharacterMutation mutation)
    {
    }

    public override void CancelMutationEffect()
    {
    }

    public override void OnSacrificeStart()
    {
    }

    public override void OnStartPatroll(bool ignoreSenses)
    {
        // Only true is forwarded, so starting a patrol can set senses to ignored but never clears
        // it. The current action is then stopped, leaving State Idle.
        if(ignoreSenses)
            IgnoreSenses(ignoreSenses);
        StopCurrentAction();
    }

    public override void StartJump()
    {
    }

    public override void OnJump()
    {
    }

    public override void JumpFall()
    {
    }

    public override void StartSpit()
    {
    }

    public override void OnSpit()
    {
    }

    public override void StopSpit()
    {
    }

    public override void OnMagazineEmpty()
    {
        // An empty magazine always triggers a reload.
        ReloadWeapon();
    }

    void ReloadWeapon()
    {
        // The entity counts as Attacking and stands still while reloading; CanAttack stays false
        // until the reload ends.
        this.State = BehaviourState.Attacking;
        this.Mover.Stop();
        this.Weapon.StartReload();
    }

    public override void OnWeaponEmpty()
    {
    }

    public override void OnFall()
    {       
        // During a fall, senses, weapon target and stopper are switched off; OnHitGround
        // re-enables senses on landing.
        this.Character.AfterStepping(false);
        this.IgnoredByAttacker(false);
        this.EnableSenses(false);
        this.Weapon.RemoveTarget();
        this.Stopper.SetActive(false);
    }

    /// <summary>
    /// Parameters from the latest OnDamage, read by OnDamageEnd; null when the damage came without
    /// parameters.
    /// </summary>
    private Parameters lastDamages;

    public override void OnDamage(Parameters param = null)
    {
        // No effect while frozen or with IgnoreDamages.
        if (Frozen || IgnoreDamages)
            return;

        // The entity should stand still and prepare to attack
        if (!this.SensesEnabled)
            this.EnableSenses(true);

        this.StopAimTweens();
        this.Patroller.Interrupt();
        this.Stopper.SetActive(false);

        this.lastDamages = param;

        if (lastDamages != null)
        {
            // An "activate" Id re-activates the game object.
            if (lastDamages.GetValue<string>("Id") == "activate")
                gameObject.SetActive(true);

            switch (lastDamages.GetValue<DamageType>("DamageType"))
            {   
                case DamageType.None:
                    // Untyped damage on the ground puts the entity in Attacked with an idle
                    // weapon.
                    if (this.Mover.IsGrounded)
                    {
                        this.State = BehaviourState.Attacked;
                        this.Weapon.Idle(true);
                    }
                    break;
                case DamageType.Fire:
                case DamageType.Gasoline:
                case DamageType.Electricity:
                    // Fire, gasoline and electricity make a grounded, unscreamed human sprint in
                    // its current direction.
                    if (State != BehaviourState.Screamed && this.Mover.IsGrounded)
                    {
                        this.Mover.Move(MoveSpeed.Sprint);
                    }
                    break;
                case DamageType.Explosion:
                case DamageType.Boomer:
                    // Explosions re-alert the entity. It is stopped only when tagged NoForce and
                    // grounded, so untagged entities keep any push.
                    this.RestartAlert();
                    this.Weapon.Idle(true);
                    if (this.gameObject.HasAnyTags(Tag.NoForce) && this.Mover.IsGrounded)
                        this.Mover.Stop();
                    break;
                case DamageType.Spit:
                    break;
                default:
                    // Other damage on the ground puts the entity in Attacked, turned to the
                    // attacker unless a flight turn is in progress, and stopped. The parameters
                    // must contain an "Attacker" transform.
                    if (this.Mover.IsGrounded)
                    {
                        this.State = BehaviourState.Attacked;
                        this.Weapon.Idle(true);
                        if (!this.FleeChangeDirection.Started)
                            this.Mover.LookToward(lastDamages.GetValue<Transform>("Attacker").position);
                        this.Mover.Stop();
                    }
                    break;
            }
        }
    }

    public void OnDamageEnd()
    {
        // If the damage had no effect on the character, he can proceed to his
        // idle state
        this.Mover.Stop();
        // After damage the entity always goes idle with senses on. Unless senses are ignored, it
        // then reacts to the last damage.
        this.SetIdle();
        this.EnableSenses(true);

        // If vision is ignored, there is nothing else to do
        if (this.SensesIgnored)
            return;

        if (lastDamages != null)
        {
            if (lastDamages.GetValue<string>("Id") == "activate")
                gameObject.SetActive(true);

            // Any stored parameters must contain an "Attacker" transform, read for every damage
            // type.
            Vector3 dmgposition = lastDamages.GetValue<Transform>("Attacker").position;
            switch (lastDamages.GetValue<DamageType>("DamageType"))
            {
                case DamageType.Contamination:
                case DamageType.Spit:
                    switch (this.Attitude)
                    {
                        case HumanAttitude.Combative:
                            // Combative humans run toward the source. ContinueAlert then sets
                            // State to Alerted, while the mover keeps the run that Flee started.
                            this.Flee(dmgposition, true);
                            this.ContinueAlert();
                            break;
                        case HumanAttitude.Neutral:
                        case HumanAttitude.Fearfull:
                            // Neutral and fearful humans run away from the source of contamination
                            // or spit.
                            this.Flee(dmgposition);
                            break;
                        default:
                            this.ContinueAlert();
                            break;
                    }
                    break;
                default:
                    this.ContinueAlert();
                    break;
            }
        }
        else
            this.ContinueAlert();
    }

    public void SetInvincible(bool invincible)
    {
        // Returns the weapon to aiming and re-alerts, reporting the alert start, before changing
        // invincibility.
        this.Weapon.Aim();
        this.RestartAlert();
        this.Health.SetInvincible(invincible);
    }

    public override void OnDie(Parameters param = null)
    {
        try {
            // Every step stands in the try block, so a null reference stops the remaining steps
            // and only logs which singletons or components were null.
            this.AlertReporter.ReportAlertEnd();
            var dmgType = DamageType.None;
            if (param != null)
                dmgType = param.GetValue<DamageType>("DamageType");

            // Death can only turn RiseOnDeath off. Once false, later deaths keep it false.
            if (this.RiseOnDeath)
                this.RiseOnDeath = this.AllowRise(dmgType);

            MutationSelector.Instance.GainDna(this.AdnGainOnDeath);
            EndGameCondition.Instance.KillHumanCondition.Kill(this);
            this.EndGameTarget.KillTarget();
        }
        catch (NullReferenceException) {
            Debug.LogError("Null ref in Human OnDie on character "+SharedAsset.name+", what's null?! AlertReporter? "+(this.AlertReporter == null)+
            "MutationSelector? "+(MutationSelector.Instance == null)+
            "EndGameCondition? "+(EndGameCondition.Instance == null)+
            "KillHumanCondition? "+(EndGameCondition.Instance != null && EndGameCondition.Instance.KillHumanCondition == null)+
            "EndGameTarget? "+(this.EndGameTarget == null));
        }
    }

    private bool AllowRise(DamageType dmgType)
    {
        if (LevelSettings.Instance.AllowRiseFromTheDead)
        {
            // When the level allows rising, every damage type rises except those listed. Example:
            // Fire gives false.
            return dmgType != DamageType.Spikes &&
                   dmgType != DamageType.Fire &&
                   dmgType != DamageType.Electricity &&
                   dmgType != DamageType.Laser && 
                   dmgType != DamageType.Plasma && 
                   dmgType != DamageType.Ripped &&
                   dmgType != DamageType.Squashed;
        }
        else
        {
            // Otherwise only the listed types rise. Example: Bite gives true and Fire gives false.
            return dmgType == DamageType.Contamination ||
                   dmgType == DamageType.Bite ||
                   dmgType == DamageType.Tank ||
                   dmgType == DamageType.TankDash ||
                   dmgType == DamageType.Crawler ||
                   dmgType == DamageType.Spit ||
                   dmgType == DamageType.Boomer;
        }
    }

    public override void Select()
    {
    }

    public override void DeSelect()
    {
    }

    public override void Mutate(CharacterMutation mutation)
    {
        // The current action is stopped only when the mutation is usable, then the mutation is
        // applied.
        if (this.Mutation.CanUseMutation(mutation))
        {
            this.StopCurrentAction();
            this.Mutation.Mutate(mutation);
        }
    }

    public void OnStopperBreak()
    {
        this.HumanAnimation.PlayStopperBreak();
    }

    public override void OnScared()
    {
        // Being scared releases the stopper, halts an unfrozen entity and sends the scared signal.
        this.Stopper.SetActive(false);
        if(!Frozen)
            this.Mover.Stop();
        this.Character.Components.CharacterSignalProxy.SendScared();
    }

    public void OnRepulse(bool freeze)
    {
        // Freezes or unfreezes as requested, releases any grab, stops, and disables the Rage
        // component.
        this.Freeze(freeze);
        this.CancelGrab();
        this.Mover.Stop();
        this.Rage.enabled = false;
    }

    public override void OnScreamStart(Vector3 screamPosition)
    {
        if (this.ResistScream)
            return;

        // Even a frozen entity loses its grab, patrol, stored alert position and stopper.
        this.CancelGrab();
        this.Patroller.Interrupt();
        this.alertPosition = null;
        this.Stopper.SetActive(false);

        if (!Frozen)
        {
            // The first scream disarms the entity, turns senses off, remembers whether it was
            // moving and stops it. Later screams only restart ScreamedTimer.
            if (this.State != BehaviourState.Screamed)
            {
                this.Weapon.RemoveTarget();
                this.EnableSenses(false);
                this.StopCurrentAction();
                this.State = BehaviourState.Screamed;
                // Started after the state assignment, so a state change cannot stop it before
                // UpdateScreamState reads it.
                this.ScreamedTimer.Start();
                this.SaveMovingState();
                this.Mover.Stop();
                this.Character.Components.CharacterSignalProxy.SendScreamed();
            }
            else
                this.ScreamedTimer.Start();
        }
    }

    public override void OnScreamEnd()
    {
        // After a scream, an entity with ignored senses resumes patrolling. Others receive a null
        // alert, which passes only CanReactToAlert, and senses are enabled last.
        this.SetIdle();
        if (this.SensesIgnored)
            this.ResumePatrol();
        else
            this.Character.OnAlert(null, Vector2.zero, this.AlertRelayRadius);
        this.EnableSenses(true);
    }

    public override void IgnoreSenses(bool ignored)
    {
        base.IgnoreSenses(ignored);
        // The alert zone follows the ignore flag, so ignored entities neither hear nor raise zone
        // alerts.
        AlertZone.SetActive(!ignored);
    }

    public override void EnableSenses(bool state)
    {
        // While senses are ignored, nothing changes, so SensesEnabled keeps its previous value.
        if (this.SensesIgnored)
            return;

        // Senses switch as one unit: climber, weapon, vision, danger zone and alert zone.
        this.SensesEnabled = state;
        this.Climber.Enable(state);
        this.Weapon.enabled = state;
        this.Vision.SetActive(state);
        this.DangerZone.SetActive(state);
        this.AlertZone.SetActive(state);
    }

    public override void StopCurrentAction()    
    {
        base.StopCurrentAction();
        // Stopping an action always leaves the entity Idle with no weapon target.
        this.State = BehaviourState.Idle;
        this.Weapon.RemoveTarget();
    }

    /// <summary>
    /// Stop all behaviour timers, and despawn the continuous alerter the relay timer was timing.
    /// </summary>
    public void StopAllTimers()
    {
        AlertedTimer.Stop();
        AlertRelayTimer.Stop();
        if (alerter != null)
        {
            GamePoolManager.Instance.Despawn(alerter.transform);
            alerter = null;
        }
        IgnoreHumanAlertTimer.Stop();
        fleeingExplosion = false;
        FleeingTimer.Stop();
        ScaredTimer.Stop();
        FlipTimer.Stop();
        ScreamedTimer.Stop();
        TargetLostTimer.Stop();
    }

    void OnDespawned()
    {
        // Unregisters from the kill condition and restores runtime state through
        // ResetHumanBehaviour.
        EndGameCondition.Instance.KillHumanCondition.Remove(this);
        this.Reset<ResetHumanBehaviour, HumanBehaviour>(this);
    }

    public override BaseComponent.IResetComponent<BaseComponent> Save()
    {
        // The snapshot holds only what the base reset class saves; Reset then clears the
        // human-specific fields.
        var behaviour = new ResetHumanBehaviour();
        behaviour.Save(this);

        return behaviour;
    }
    #endregion

    /// <summary>
    /// Restores a pooled human to a spawnable state. Besides runtime fields, it forces
    /// SetScaredOnAlert, IsVip, InvertRiseDirection and RandomFlipSeed back to defaults instead of
    /// restoring saved values.
    /// </summary>
    protected class ResetHumanBehaviour : ResetCharacterBehaviour, BaseComponent.IResetComponent<HumanBehaviour>
    {
        public void Save(HumanBehaviour component)
        {
            base.Save(component);
        }

        public void Reset(HumanBehaviour component)
        {
            base.Reset(component);

            component.StopAllCoroutines();
            component.StopMovingAttack();
            component.VisionCone.ResetDeviatonAngle();
            component.VisionCone.ResetDirection();
            component.previousDeviationAngle = 0;
            component.StopAimTweens();
            component.InvertRiseDirection = false;
            component.SetScaredOnAlert = false;
            component.WasMoving = false;
            component.IsGrabbed = false;
            component.cornered = false;
            component.RandomFlipSeed = 0;
            // StopAllTimers runs before alerter is nulled, so a live continuous alerter is
            // despawned first. It does not stop FleeChangeDirection, hence the separate call.
            component.StopAllTimers();
            component.FleeChangeDirection.Stop();
            component.previousDanger = null;
            component.alertPosition = null;
            component.alerter = null;

            component.EnableSenses(true);
            component.EnableSelection(true);

            component.AlertReporter.IsActive = true;
            component.Capsule.enabled = true;
            component.enabled = true;
            component.HumanAnimation.SetActive(true);
            component.IsVip = false;
            // The Vip tag is removed together with IsVip so the tag and the flag agree.
            component.Tags.RemoveTags(Tag.Vip);

            component.lastDamages = null;
        }
    }
}
