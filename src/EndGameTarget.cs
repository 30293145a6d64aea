/*
 * Marks an object in a level as a target whose death drives the level outcome, camera, time, music
 * and achievements, each switched by an editor-serialized flag. After deserialization it registers
 * itself with the health bar, the kill-target condition and character selection. It then starts a
 * coroutine that can make the camera follow it. KillTarget applies the death effects, and
 * OnDespawned and OnDisable undo the registrations and reset the flags.
 */
using System.Collections;
using UnityEngine;

[SerializeInEditor("Target", true, false, false)]
public class EndGameTarget : BaseComponent, ISelectable, IDeserializable
{
	[SerializeInEditor("End Level Target", true, false, false)]
	public bool RegisterAsTarget;
	[SerializeInEditor("Register Health Bar", true, false, false)]
	public bool ShowHealthBar;
	[SerializeInEditor("Challenge Target", true, false, false)]
	public bool ChallengeTarget;
	[SerializeInEditor("Lose Level On Death", true, false, false)]
	public bool LoseLevelOnDeath;
	[SerializeInEditor("Achievement Target", true, false, true)]
	public bool AchievementTarget;
	[SerializeInEditor("Achievement Id", true, false, false)]
	public AchievementType AchievementId;
	[SerializeInEditor("Focus On Death")]
	public bool FocusOnDeath = false;
	[SerializeInEditor("Focus Zoom")]
	public float DeathFocusZoom = 10;
	[SerializeInEditor("Focus Time")]
	public float DeathFocusTime = 1;

	[SerializeInEditor("Reset Time On Death")]
	public bool ResetTimeOnDeath = false;
	[SerializeInEditor("Change Sound On Death")]
	public bool ChangeSoundOnDeath = false;

	[SerializeInEditor("Camera Follow Target")]
	public bool CameraFollowTarget = false;
	[SerializeInEditor("Follow Offset")]
	public Vector2 FollowOffset;
	[SerializeInEditor("Follow Zoom")]
	public float FollowZoom = 10;

	[SerializeField] private Transform root;
	public Transform Root { get { return root; } }

	[SerializeField] private Health health;

	public void KillTarget()
	{
		// Reports the kill only for objects that OnGameObjectDeserialized added to the condition
		// under the same flag.
		if (RegisterAsTarget)
		{
			EndGameCondition.Instance.KillTargetCondition.Kill(gameObject);
		}

		if (ChallengeTarget)
		{
			// The challenge rule is looked up at death time; a missing rule is logged rather than
			// thrown.
			KillTargetRule killTargetRule = LevelSettings.Instance.Challenge.GetRule<KillTargetRule>();
			if (killTargetRule != null)
			{
				killTargetRule.RegisterKilledTarget();
			}
			else
			{
				Debug.LogError("Kill Target is not set or null");
			}
		}

		if (LoseLevelOnDeath)
		{
			EndGameCondition.Instance.LoseLevel();
		}

		// Focus, time reset and music change each clear their own flag first, so each runs at most
		// once even if KillTarget is called again.
		if (FocusOnDeath)
		{
			FocusOnDeath = false;
			CameraScroll.Instance.LooAt(transform, DeathFocusTime);
			CameraZoom.Instance.SetZoom(DeathFocusZoom, DeathFocusTime);
		}
		if (ResetTimeOnDeath)
		{
			ResetTimeOnDeath = false;
			TimeManager.Instance.ForceTimeScale(1);
		}
		if (ChangeSoundOnDeath)
		{
			ChangeSoundOnDeath = false;
			MusicPlayer.Instance.SetBossDeath(true);
		}

		if (AchievementTarget)
		{
			AchievementManager.Instance.UnlockAchievement(AchievementId);
		}
	}

	#region GameObject handling

	protected override bool OverrideExecutionMode(out Execution.Mode mode)
	{
		mode = Execution.Mode.Play | Execution.Mode.Preview;
		return false;
	}

	public void OnDisable()
	{
		// Skips unregistering while the application is closing or when the selection manager is
		// gone.
		if (CanExecute && RegisterAsTarget && !ApplicationClosing)
		{
			if (CharacterSelectionManager.HasInstance())
			{
				CharacterSelectionManager.Instance.UnregisterSelection(SelectionType.Target, this);
			}
		}
	}

	public void OnDeserialized()
	{ }

	public virtual void OnGameObjectDeserialized()
	{
		// Outside the allowed execution modes nothing is registered and the follow coroutine is
		// not started.
		if (!CanExecute)
		{
			return;
		}

		if (ShowHealthBar)
		{
			HealthBar.Instance.Register(health);
		}

		if (RegisterAsTarget)
		{
			EndGameCondition.Instance.KillTargetCondition.Add(gameObject);
			CharacterSelectionManager.Instance.RegisterSelection(SelectionType.Target, this);
		}

		StartCoroutine(FollowTarget());
	}

	private IEnumerator FollowTarget()
	{
		// The one-frame wait places the camera setup after the frame in which the object was
		// deserialized.
		yield return null;
		if (CameraFollowTarget)
		{
			// Snaps the scroll position to the target plus offset before attaching the follower.
			CameraManager.Instance.Scroll.Position = transform.position + (Vector3)FollowOffset;
			Follower follow = CameraManager.Instance.Follow(transform);
			follow.UpdateMode = Follower.Mode.Update;
			follow.FollowRotation = false;
			CameraManager.Instance.Zoom.SetZoom(FollowZoom, false);
		}
	}

	private void OnDespawned()
	{
		if (ShowHealthBar && HealthBar.HasInstance())
		{
			HealthBar.Instance.Unregister(health);
		}

		// Resets every flag and focus value, so a later KillTarget or OnDisable on this instance
		// has nothing left to do.
		FocusOnDeath = false;
		ResetTimeOnDeath = false;
		RegisterAsTarget = false;
		ShowHealthBar = false;
		ChallengeTarget = false;
		LoseLevelOnDeath = false;
		AchievementTarget = false;
		AchievementId = (AchievementType)(-1);
		ChangeSoundOnDeath = false;
		DeathFocusZoom = 0;
		DeathFocusTime = 0;
	}

	public void OnDestroy()
	{
		// Cleanup is skipped during scene loading or application shutdown.
		if (CanExecute && !SceneLoader.IsLoading && !ApplicationClosing)
		{
			OnDespawned();
		}
	}

	#endregion
}
