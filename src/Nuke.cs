using System.Collections;
using Photon.Pun;
using UnityEngine;

namespace GalsaTia;

// Detonates after being hit hard.
//
// The host counts heavy hits (hits close together count as one landing); enough of them
// arm the bomb, and a single hit above the instant-arm force arms it at once.
//
// Once armed, every client sees smoke from the wick and hears the alarm. When the fuse
// runs out the host applies the blast, every client plays the explosion, and the bomb is
// removed.
public class Nuke : MonoBehaviour
{
	private const float HitGap = 0.5f;   // hits this close together count as one
	private const float SpawnGrace = 4f; // hits right after spawning don't count

	private PhotonView view;
	private PhysGrabObject grab;
	private float spawnedAt;
	private int hits;
	private float lastCountedHit = -10f;
	private bool armed;
	private bool detonated;
	private NukeSmoke smoke;
	private AudioSource alarm;

	public Transform modelRoot; // the model's root, where the wick sits

	private static bool Debug => Settings.NukeDebugLog.Value;

	private void Awake()
	{
		view = GetComponent<PhotonView>();
		grab = GetComponent<PhysGrabObject>();
		spawnedAt = Time.time;
	}

	// Where the fuse burns and the blast goes off: the wick's tip, not the body's middle.
	internal Vector3 Centre => modelRoot != null
		? modelRoot.TransformPoint(NukeBuilder.BlastCentre)
		: transform.position;

	internal void HostHeavyImpact(float force)
	{
		// Only the host counts hits and arms; clients only see the result through the RPCs.
		if (armed || detonated || !SemiFunc.IsMasterClientOrSingleplayer())
			return;

		// A freshly spawned bomb settles onto the floor: those hits don't count.
		if (Time.time - spawnedAt < SpawnGrace)
		{
			if (Debug)
				Plugin.Log.LogInfo($"A-Bomb: heavy hit {force:0} ignored (just spawned).");
			return;
		}

		// The instant-arm check comes before the heavy-hit threshold and the hit gap, so one very
		// hard hit arms even inside a landing.
		if (force >= Settings.NukeInstantArmForce.Value)
		{
			Plugin.Log.LogInfo($"A-Bomb: hit {force:0} >= {Settings.NukeInstantArmForce.Value:0}: armed at once.");
			Arm();
			return;
		}

		if (force < Settings.NukeHeavyHitForce.Value)
		{
			if (Debug)
				Plugin.Log.LogInfo($"A-Bomb: hit {force:0}, below HeavyHitForce.");
			return;
		}

		// Hits less than HitGap seconds after the last counted one are one landing. lastCountedHit
		// starts at -10 so the first heavy hit always counts.
		if (Time.time - lastCountedHit < HitGap)
		{
			if (Debug)
				Plugin.Log.LogInfo($"A-Bomb: hit {force:0} (same landing).");
			return;
		}

		lastCountedHit = Time.time;
		hits++;
		Plugin.Log.LogInfo($"A-Bomb: heavy hit {force:0}, {hits}/{Settings.NukeHitsToArm.Value}.");
		if (hits >= Settings.NukeHitsToArm.Value)
			Arm();
	}

	private void Arm()
	{
		// Arm runs once: NukeArmRPC sets armed locally on the host, so a second call returns here
		// and no second fuse starts.
		if (armed)
			return;
		if (SemiFunc.IsMultiplayer())
			view.RPC("NukeArmRPC", RpcTarget.All);
		else
			NukeArmRPC();
		// The fuse runs on the host only; clients just show smoke and alarm.
		StartCoroutine(Fuse());
	}

	// Every client: the wick smokes and the alarm sounds.
	[PunRPC]
	public void NukeArmRPC()
	{
		// Guards against the arm RPC arriving twice.
		if (armed)
			return;
		armed = true;
		if (Debug)
			Plugin.Log.LogInfo($"A-Bomb: armed, {Settings.NukeFuseSeconds.Value:0.#} s to go.");
		if (modelRoot != null)
			smoke = NukeSmoke.Attach(modelRoot, Settings.NukeFuseSeconds.Value);
		alarm = NukeSounds.PlayAlarm(modelRoot != null ? modelRoot : transform,
			Settings.NukeFuseSeconds.Value);
	}

	private IEnumerator Fuse()
	{
		yield return new WaitForSeconds(Settings.NukeFuseSeconds.Value);
		// The bomb may have been destroyed or blown up another way while the fuse burned.
		if (this == null || detonated)
			yield break;
		Detonate();
	}

	// Host alone.
	private void Detonate()
	{
		detonated = true;
		Vector3 centre = Centre;
		Plugin.Log.LogInfo($"A-Bomb: detonating at {centre}.");
		// A failing blast is logged but does not stop the explosion effects or the removal below.
		try
		{
			NukeBlast.HostApply(this, centre);
		}
		catch (System.Exception e)
		{
			Plugin.Log.LogError($"A-Bomb: blast failed: {e}");
		}
		if (SemiFunc.IsMultiplayer())
			view.RPC("NukeDetonateRPC", RpcTarget.All, centre);
		else
			NukeDetonateRPC(centre);

		// The bomb goes after the blast.
		try
		{
			// Removal goes through the game's impact detector when present, otherwise through a
			// network destroy in multiplayer or a local destroy alone.
			var detector = GetComponentInChildren<PhysGrabObjectImpactDetector>();
			if (detector != null)
				detector.DestroyObject(false, true);
			else if (SemiFunc.IsMultiplayer())
				PhotonNetwork.Destroy(gameObject);
			else
				Destroy(gameObject);
		}
		catch (System.Exception e)
		{
			Plugin.Log.LogWarning($"A-Bomb: removing the bomb failed: {e}");
		}
	}

	// Every client: the wick and the alarm stop, the model is hidden and the explosion
	// effects play.
	[PunRPC]
	public void NukeDetonateRPC(Vector3 centre)
	{
		// Set on clients too so a late call here leaves the wick and alarm stopped.
		detonated = true;
		if (smoke != null)
			smoke.Detach();
		smoke = null;
		StopAlarm();

		// Only the model is hidden; the object stays until the host removes it.
		if (modelRoot != null)
			modelRoot.gameObject.SetActive(false);

		NukeFx.Explode(centre);
	}

	private void OnDestroy()
	{
		// Smoke and alarm are stopped here as well, for when the bomb is removed without
		// detonating.
		try
		{
			if (smoke != null)
				smoke.Detach();
		}
		catch (System.Exception) { }
		StopAlarm();
	}

	private void StopAlarm()
	{
		try
		{
			if (alarm != null)
				alarm.Stop();
		}
		catch (System.Exception) { }
		alarm = null;
	}
}
