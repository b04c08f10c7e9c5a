/*
 * Per-player Mirror animator built on a PlayableGraph. SetupAnimator creates one AnimationLayer
 * per masked EAnimationLayers key under a layer mixer and attaches the locomotion blend tree to
 * the FullBody layer. After that, Update feeds the blend tree the measured local movement, or
 * fixed inputs while sitting. PlayAnimation looks up a clip and runs it on a layer; the local
 * player also writes the clip's ID into a synced field whose hooks replay it elsewhere, then
 * writes None once the clip ends. Until SetupAnimator runs, Update skips the blend tree and clip
 * requests do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

public class MivenoNetworkAnimator : NetworkBehaviour
{
    /// <summary>
    /// Each key becomes one layer. The key order sets both the layer order and the mask index, and
    /// a FullBody key is needed for locomotion and for MovementBlocked.
    /// </summary>
    [SerializeField] public SerializedDictionary<EAnimationLayers, AvatarMask> AnimationLayerMasks =
        new SerializedDictionary<EAnimationLayers, AvatarMask>();

    [SerializeField] private BlendTreeObject                                                  LocomotionBlendTree;
    /// <summary>
    /// Passed to each layer's PlayAnimation as fadeInTime, where it sets both the fade-in and the
    /// fade-out length.
    /// </summary>
    [SerializeField] private float                                                            aniimationBlendTimes = 0.25f;
    /// <summary>
    /// Filled by SetupAnimator and cleared whenever the graph is rebuilt.
    /// </summary>
    private                  Dictionary<EAnimationLayers, AnimationLayer>                     AnimationLayers      = new Dictionary<EAnimationLayers, AnimationLayer>();
    /// <summary>
    /// Divisor that normalises measured speed so that moving at this speed gives a blend input of
    /// 1.
    /// </summary>
    private                  float                                                            CharacterControllerMovementSpeed = 5f;
    private                  PlayableGraph                                                    playableGraph;
    /// <summary>
    /// The hook plays the gesture on every client that receives the new value (not on the owner,
    /// which plays it itself); resetting to None afterwards makes a repeat of the same gesture a
    /// real change that syncs again.
    /// </summary>
    [SyncVar(hook = nameof(SetFullBodyAnimation))] private EAnimationID                       LastFullBodyAnimation;
    /// <summary>
    /// Same scheme as the full-body field, but for the UpperBody layer.
    /// </summary>
    [SyncVar(hook = nameof(SetUpperBodyAnimation))] private EAnimationID                      LastUpperBodyAnimation;
    private                                                 PlayableBlendTree                 LocomotionBlendTreePlayable;
    /// <summary>
    /// Last frame's position, used to measure movement by difference.
    /// </summary>
    private                                                 Vector3                           PrevPosition;
    [SyncVar(hook = nameof(SetisSitting))] public           bool                              issitting;

    public EAnimationID NetworkLastFullBodyAnimation
    {
        get => LastFullBodyAnimation;
        // Each property passes Mirror's SyncVar setter its own bit (1, 2 or 4) along with its
        // hook.
        set => GeneratedSyncVarSetter(value, ref LastFullBodyAnimation, 1UL, SetFullBodyAnimation);
    }

    public EAnimationID NetworkLastUpperBodyAnimation
    {
        get => LastUpperBodyAnimation;
        set => GeneratedSyncVarSetter(value, ref LastUpperBodyAnimation, 2UL, SetUpperBodyAnimation);
    }

    public bool Networkissitting
    {
        get => issitting;
        set => GeneratedSyncVarSetter(value, ref issitting, 4UL, SetisSitting);
    }

    private void Start()
    {
        // Seeding from the spawn position keeps the first measured velocity from being taken from
        // the world origin.
        PrevPosition = transform.position;
        Networkissitting = false;
    }

    private void OnDestroy()
    {
        // The graph is not freed with the object, so it goes when the player does.
        if (playableGraph.IsValid()) playableGraph.Destroy();
    }

    private void Update()
    {
        // Stays null until SetupAnimator attaches the tree to a FullBody layer.
        if (LocomotionBlendTreePlayable != null)
        {
            // Example: moving 0.1 units in a 0.02 s frame gives 5 units/s; dividing by the default
            // speed of 5 gives 1, which then clamps to the range [-1, 1].
            var velocity = transform.position - PrevPosition;
            PrevPosition =  transform.position;
            velocity     /= Time.deltaTime;
            velocity     /= CharacterControllerMovementSpeed;
            // Converts to local space, so x is sideways and z is forward relative to the
            // character's facing.
            velocity     =  transform.InverseTransformDirection(velocity);
            // While sitting, a fixed 5, 5 replaces the clamped velocity as the blend input.
            if (issitting)
                LocomotionBlendTreePlayable.UpdateBlendTree(5, 5, Time.deltaTime, 5f);
            else
                LocomotionBlendTreePlayable.UpdateBlendTree(Mathf.Clamp(velocity.x, -1, 1), Mathf.Clamp(velocity.z, -1, 1), Time.deltaTime, 5f);
        }
    }

    public bool MovementBlocked()
    {
        // True only while the FullBody layer's clip loop is between its start and its cleanup;
        // false when there is no FullBody layer.
        return AnimationLayers.ContainsKey(EAnimationLayers.FullBody) && AnimationLayers[EAnimationLayers.FullBody].CurrentlyPlayingAnimation;
    }

    public void SetCharacterControllerMovementSpeed(float characterControllerMovementSpeed)
    {
        CharacterControllerMovementSpeed = characterControllerMovementSpeed;
    }

    public void SetupAnimator(Animator outputAnimator)
    {
        // A second call discards the old graph and layers so the layers are rebuilt from scratch.
        if (playableGraph.IsValid())
        {
            playableGraph.Destroy();
            AnimationLayers.Clear();
        }

        // netId makes each player's graph name distinct.
        playableGraph = PlayableGraph.Create("PlayerGraph_" + netId);

        var output = AnimationPlayableOutput.Create(playableGraph, "AnimationOutput", outputAnimator);

        // Mixer for all layers
        var   layerMixer = AnimationLayerMixerPlayable.Create(playableGraph, 0);
        // The dictionary's key order decides each layer's index i.
        var   masksToUse = AnimationLayerMasks.Keys.ToList();
        float layerWeight;

        for (int i = 0; i < masksToUse.Count; i++)
        {
            if (!AnimationLayers.ContainsKey(masksToUse[i]))
            {
                // FullBody starts at full weight so locomotion is visible; other layers stay at 0
                // until a clip fades them in.
                layerWeight = masksToUse[i] == EAnimationLayers.FullBody ? 1 : 0;

                var layer = new AnimationLayer(layerWeight, playableGraph, layerMixer);
                // Using i as the mask index relies on each AnimationLayer constructor adding
                // exactly one input to layerMixer, in loop order.
                layerMixer.SetLayerMaskFromAvatarMask((uint) i,
                                                      AnimationLayerMasks[masksToUse[i]]);

                AnimationLayers.Add(masksToUse[i], layer);
                if (masksToUse[i] == EAnimationLayers.FullBody) LocomotionBlendTreePlayable = layer.AddBlendTree(LocomotionBlendTree);
            }
        }

        output.SetSourcePlayable(layerMixer);
        // Advances with scaled game time, matching the Time.deltaTime the clip loops count with.
        playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        playableGraph.Play();
    }

    private void SetUpperBodyAnimation(EAnimationID prevValue, EAnimationID newValue)
    {
        Debug.Log("SetUpperBodyAnimation called on " + gameObject.name);
        // Skipped for the local player, which already started the clip in PlayAnimation, and for
        // None, the reset value.
        if (newValue != EAnimationID.None && !isLocalPlayer) PlayAnimation(newValue, onLayer: EAnimationLayers.UpperBody);
    }

    private void SetFullBodyAnimation(EAnimationID prevValue, EAnimationID newValue)
    {
        Debug.Log("SetFullBodyAnimation called on " + gameObject.name);
        if (newValue != EAnimationID.None && !isLocalPlayer) PlayAnimation(newValue);
    }

    private void SetisSitting(bool oldValue, bool newValue)
    {
        Debug.Log("isSitting value" + newValue);
        Networkissitting = newValue;
    }

    public void PlayAnimation(EAnimationID animationID, float playbackSpeed = 1f, EAnimationLayers onLayer = EAnimationLayers.FullBody,
                              System.Action  onAnimationFinished = null)
    {
        // If the lookup fails, the error is logged and nothing is written or played.
        if (Config.Instance.AnimationLibrary.TryGetAnimationByID(animationID, out AnimationClip animation))
        {
            if (isLocalPlayer)
            {
                switch (onLayer)
                {
                    case EAnimationLayers.FullBody: NetworkLastFullBodyAnimation           = animationID; break;
                    case EAnimationLayers.UpperBody: NetworkLastUpperBodyAnimation         = animationID; break;
                }
            }

            // Playback starts locally right away, on the owner as well.
            StartCoroutine(PlayAnimationCoroutine(animation, playbackSpeed, onLayer, onAnimationFinished));
        }
        else
        {
            Debug.LogError($"Animation Library doesn't contain animation of ID: {animationID}");
        }
    }

    private IEnumerator PlayAnimationCoroutine(AnimationClip animation, float playbackSpeed = 1f, EAnimationLayers onLayer = EAnimationLayers.FullBody,
                                               System.Action onAnimationFinished = null)
    {
        // Without a matching layer, for example before SetupAnimator runs, the request is silently
        // dropped.
        if (AnimationLayers.ContainsKey(onLayer))
        {
            // Stopping the older loop keeps two loops from fighting over the same weights; the
            // stopped loop skips its cleanup and its onAnimationFinished.
            if (AnimationLayers[onLayer].AnimationCoroutine != null) StopCoroutine(AnimationLayers[onLayer].AnimationCoroutine);

            AnimationLayers[onLayer].AnimationCoroutine =
                StartCoroutine(AnimationLayers[onLayer].PlayAnimation(animation, playbackSpeed, aniimationBlendTimes, onAnimationFinished));

            // Waits for the layer's loop, including its fade-out, before the reset below.
            yield return AnimationLayers[onLayer].AnimationCoroutine;

            // Only the owner writes the reset, so the same gesture can be sent again later.
            if (isLocalPlayer)
            {
                switch (onLayer)
                {
                    case EAnimationLayers.FullBody: NetworkLastFullBodyAnimation     = EAnimationID.None; break;
                    case EAnimationLayers.UpperBody: NetworkLastUpperBodyAnimation   = EAnimationID.None; break;
                }
            }
        }
    }
}
