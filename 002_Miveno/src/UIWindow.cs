using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

/// <summary>
/// Base for fading UI: visibility is driven through a CanvasGroup's alpha, interactable and
/// blocksRaycasts.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIWindow : MonoBehaviour
{
    [SerializeField] private float DefaultFadeTime = 0.15f;
    [SerializeField] private bool DisableGOAfterFade = false;
    
    protected float overrideFadeTime = 0;

    /// <summary>
    /// Starts true so the false set in Awake counts as a change and runs the setter.
    /// </summary>
    private bool active = true;
    protected CanvasGroup CanvasGroup
    {
        get
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            return canvasGroup;
        }
    }
    private CanvasGroup canvasGroup;
    private Coroutine fadeCoroutine;
    [NonSerialized] public Action<bool> ActiveStateChanged;
    public bool Active 
    { 
        get { return active; }
        private set
        {
            if(active != value)
            {
                active = value;
                // Coroutines can't run on inactive objects or in edit mode, so the state is set at
                // once instead.
                if (gameObject.activeInHierarchy && Application.isPlaying)
                {
                    // Always stop any running fade before starting a new one.
                    if (fadeCoroutine != null)
                        StopCoroutine (fadeCoroutine);
                    fadeCoroutine = StartCoroutine (Enable ());
                }
                else
                {
                    CanvasGroup.interactable = active;
                    CanvasGroup.blocksRaycasts = active;
                    CanvasGroup.alpha = active ? 1 : 0;
                }
                
                if(Application.isPlaying)
                    ActiveStateChanged?.Invoke(active);
            }
        }
    }

    /// <summary>
    /// Every window starts hidden: the alpha is zeroed first, so the setter's fade has nothing left
    /// to fade; the direct writes cover the inactive or edit-mode case where the setter did not.
    /// </summary>
    protected virtual void Awake()
    {
        CanvasGroup.alpha = 0;
        Active = false;
        CanvasGroup.interactable = Active;
        CanvasGroup.blocksRaycasts = Active;
        CanvasGroup.alpha = Active ? 1 : 0;
    }

    public virtual void Activate(UIPanel previousPanel = null, object parameter = null, float overrideFadeTime = 0)
    {
        this.overrideFadeTime = overrideFadeTime;
        gameObject.SetActive(true);
        // If the window is already marked visible but its canvas isn't, bring it back.
        SelfHealCanvasGroup(targetActive: true);
        Active = true;
        if (Application.isPlaying)
        {
            OnActivate(previousPanel, parameter);
        }
    }
    
    public virtual void Deactivate(float overrideFadeTime = 0)
    {
        this.overrideFadeTime = overrideFadeTime;
        SelfHealCanvasGroup(targetActive: false);
        Active = false;
        if (Application.isPlaying)
        {
            OnDeactivate();
        }
    }

    /// <summary>
    /// Forces the canvas group to match the target visible/hidden state if it's left
    /// transitioning. No-op when the assigned state already matches the actual canvas
    /// alpha/interactable/blocksRaycasts.
    /// </summary>
    private void SelfHealCanvasGroup(bool targetActive)
    {
        if (!Application.isPlaying) return;
        // Active setter will drive the fade coroutine.
        if (active != targetActive) return; // Active setter will drive the fade coroutine.
        bool alreadyCorrect = targetActive
            ? (CanvasGroup.alpha >= 0.999f && CanvasGroup.interactable && CanvasGroup.blocksRaycasts)
            : (CanvasGroup.alpha <= 0.001f && !CanvasGroup.interactable);
        if (alreadyCorrect) return;

        if (gameObject.activeInHierarchy)
        {
            // Restart the fade from the current alpha.
            if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(Enable());
        }
        else
        {
            CanvasGroup.interactable = targetActive;
            CanvasGroup.blocksRaycasts = targetActive;
            CanvasGroup.alpha = targetActive ? 1 : 0;
        }
    }

    protected virtual void OnActivate(UIPanel previousPanel = null, object parameter = null)
    {
        // Subscribed while shown and removed in OnDeactivate or OnDestroy; removed first, so
        // repeated opens keep one handler.
        LocalizationSettings.Instance.OnSelectedLocaleChanged -= OnLocalizationChanged;
        LocalizationSettings.Instance.OnSelectedLocaleChanged += OnLocalizationChanged;
        UpdateUI();
    }

    protected virtual void OnDeactivate()
    {
        LocalizationSettings.Instance.OnSelectedLocaleChanged -= OnLocalizationChanged;
    }

    protected virtual void OnDestroy()
    {
        LocalizationSettings.Instance.OnSelectedLocaleChanged -= OnLocalizationChanged;
    }

    protected virtual void OnCoroutineFinished()
    {

    }

    protected virtual void OnLocalizationChanged(UnityEngine.Localization.Locale locale)
    {
        UpdateUI();
    }

    private IEnumerator Enable ()
    {
        CanvasGroup.interactable = Active;
        CanvasGroup.blocksRaycasts = Active;
        
        // A zero override means "use the default", so an instant fade can't be asked for this way.
        var time = overrideFadeTime != 0 ? overrideFadeTime : DefaultFadeTime;
        
        // Start the timer from the current alpha so an interrupted fade continues from where it was.
        float timer = Mathf.Clamp01(CanvasGroup.alpha) * time;
        while ((Active && timer < time) || (!Active && timer > 0f))
        {
            yield return new WaitForEndOfFrame ();
            timer = Active ? timer + Time.deltaTime : timer - Time.deltaTime;
            CanvasGroup.alpha = Mathf.Lerp(0f, 1f, timer / time);
        }
        // Settle into the final state.
        CanvasGroup.alpha = Active ? 1 : 0;
        overrideFadeTime = 0;
        fadeCoroutine = null;
        OnCoroutineFinished();
    
        // Set again after the fade because the state may have flipped while it ran.
        CanvasGroup.interactable = Active;
        CanvasGroup.blocksRaycasts = Active;
        if (!Active && DisableGOAfterFade)
            gameObject.SetActive(false);
    }
    protected virtual void UpdateUI()
    {

    }
}
