/*
 * Drives a three-stage loading indicator by switching three GameObjects on and off from a looping
 * DOTween sequence. StartLoadingAnimation checks the isLoading flag and the assigned bars, hides
 * all bars, then builds and plays a sequence that shows one bar, two bars, the full bar, a short
 * blank blink and the full bar again, repeating until killed. StopLoadingAnimation kills that
 * sequence both by reference and by a per-instance id, then hides every bar. isLoading is the
 * shared flag that guards both start and stop.
 */
using UnityEngine;
using DG.Tweening;

public class AnimatedLoadingSymbols : MonoBehaviour
{
    /// <summary>
    /// Combined with GetInstanceID() to form the sequence id, so each indicator kills only its own
    /// sequence.
    /// </summary>
    private const string LOADING_SEQUENCE_ID = "LoadingBars";

    [Header("Animation Timing")]
    [SerializeField] private float visibleDuration = 0.5f;
    [SerializeField] private float blinkDuration = 0.3f;

    [Header("Loading Bar GameObjects")]
    [SerializeField] private GameObject oneLoadingBar;
    [SerializeField] private GameObject twoLoadingBars;
    [SerializeField] private GameObject fullLoadingBars;

    private bool isLoading = false;
    private Sequence loadingSequence;

    public bool IsLoading => isLoading;

    void Awake()
    {
        // Only logs unassigned bars and non-positive durations; the component stays enabled, and
        // StartLoadingAnimation re-checks the bars itself.
        ValidateSerializedFields();
    }

    void OnDestroy()
    {
        // Kills the endless sequence so its callbacks stop after this component is destroyed; does
        // nothing if no animation is running.
        StopLoadingAnimation();
    }

    public void StartLoadingAnimation()
    {
        if (isLoading)
        {
            Debug.LogWarning("Loading animation is already running");
            return;
        }

        // Returns before isLoading is set, so a later call can try again once the bars are
        // assigned.
        if (!AreLoadingBarsValid())
        {
            Debug.LogError("Cannot start loading animation: Loading bar GameObjects are not properly assigned");
            return;
        }

        isLoading = true;
        InitializeLoadingBars();
        CreateAndPlayLoadingSequence();
    }

    public void StopLoadingAnimation()
    {
        if (!isLoading)
        {
            return;
        }

        isLoading = false;
        StopCurrentSequence();
        ResetLoadingBarsState();
    }

    public void ToggleLoadingAnimation()
    {
        if (isLoading)
            StopLoadingAnimation();
        else
            StartLoadingAnimation();
    }

    private void ValidateSerializedFields()
    {
        if (oneLoadingBar == null)
            Debug.LogError($"oneLoadingBar is not assigned in {name}", this);

        if (twoLoadingBars == null)
            Debug.LogError($"twoLoadingBars is not assigned in {name}", this);

        if (fullLoadingBars == null)
            Debug.LogError($"fullLoadingBars is not assigned in {name}", this);

        if (visibleDuration <= 0f)
            Debug.LogWarning("visibleDuration should be greater than 0", this);
        
        if (blinkDuration <= 0f)
            Debug.LogWarning("blinkDuration should be greater than 0", this);
    }
    private bool AreLoadingBarsValid()
    {
        return oneLoadingBar != null && 
               twoLoadingBars != null && 
               fullLoadingBars != null;
    }

    private void InitializeLoadingBars()
    {
        SetLoadingBarState(LoadingBarState.None);
    }

    private void CreateAndPlayLoadingSequence()
    {
        // Keeps at most one sequence per instance.
        StopCurrentSequence();

        loadingSequence = DOTween.Sequence()
            .SetId(LOADING_SEQUENCE_ID + GetInstanceID())
            .OnStart(() => Debug.Log("Loading animation started"))
            .OnComplete(() => Debug.Log("Loading animation completed"))
            .OnKill(() => Debug.Log("Loading animation killed"));

        BuildLoadingSequence();
        // -1 loops repeats the cycle until it is killed; with the default durations one loop lasts
        // 0.5 + 0.5 + 0.5 + 0.3 + 0.5 = 2.3 seconds.
        loadingSequence.SetLoops(-1).Play();
    }

    private void BuildLoadingSequence()
    {
        // Each callback switches the visible bar and the following interval holds it; the None
        // step with blinkDuration makes the full bar flash off and back on before the cycle
        // restarts at one bar.
        loadingSequence
            .AppendCallback(() => SetLoadingBarState(LoadingBarState.One))
            .AppendInterval(visibleDuration)
            .AppendCallback(() => SetLoadingBarState(LoadingBarState.Two))
            .AppendInterval(visibleDuration)
            .AppendCallback(() => SetLoadingBarState(LoadingBarState.Full))
            .AppendInterval(visibleDuration)
            .AppendCallback(() => SetLoadingBarState(LoadingBarState.None))
            .AppendInterval(blinkDuration)
            .AppendCallback(() => SetLoadingBarState(LoadingBarState.Full))
            .AppendInterval(visibleDuration);
    }

    private void StopCurrentSequence()
    {
        if (loadingSequence != null && loadingSequence.IsActive())
        {
            loadingSequence.Kill();
            loadingSequence = null;
        }

        // Kills by this instance's id as well, which also catches a sequence whose reference was
        // already lost, and leaves other indicators running.
        DOTween.Kill(LOADING_SEQUENCE_ID + GetInstanceID());
    }

    private void ResetLoadingBarsState()
    {
        SetLoadingBarState(LoadingBarState.None);
    }

    private enum LoadingBarState
    {
        None,
        One,
        Two,
        Full
    }

    /// <summary>
    /// Activates at most the one object matching the state, and None hides all three; the null
    /// checks let it run with partly assigned fields.
    /// </summary>
    private void SetLoadingBarState(LoadingBarState state)
    {
        if (oneLoadingBar != null)
            oneLoadingBar.SetActive(state == LoadingBarState.One);

        if (twoLoadingBars != null)
            twoLoadingBars.SetActive(state == LoadingBarState.Two);

        if (fullLoadingBars != null)
            fullLoadingBars.SetActive(state == LoadingBarState.Full);
    }
}
