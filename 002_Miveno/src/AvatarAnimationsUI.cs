/*
 * Shows a window that lists an avatar's animations as buttons. Each button sends its animation's
 * trigger through the avatar's animation configuration. SetAvatar fills the header and rebuilds
 * the buttons. ToggleAvatarAnimationsUI opens or closes the window through the UIWindow base.
 * Closing destroys the buttons and opening does not rebuild them, so SetAvatar must run again
 * after reopening. Pointer enter and exit block and unblock camera zoom on the shared
 * SimplePlayerMovement instance, and two methods switch the panel between fixed wide and slim
 * layouts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarAnimationsUI : UIWindow, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Holds whichever instance ran Awake last.
	/// </summary>
	public static AvatarAnimationsUI Instance;
	
	[SerializeField] private GameObject animationButtonPrefab;
	
	[Header("UI Components")]
	[SerializeField] private TextMeshProUGUI headerText;
	[SerializeField] private Button closeButton;
	[SerializeField] private GameObject contentArea;
	[SerializeField] private Color buttonColor;
	
	[Header("Width State UI Components")]
	[SerializeField] private RectTransform rect;
	[SerializeField] private RectTransform scrollRect;
	[SerializeField] private GridLayoutGroup contentAreaLayout;
	/// <summary>
	/// Starts true, so ToggleWideState only logs until ToggleSlimState has run once.
	/// </summary>
	private bool isWide = true;
	/// <summary>
	/// Both layouts keep a height of 463. Going slim narrows the panel from 435 to 286 and moves it
	/// from x -730 to x -803.
	/// </summary>
	private Vector2 slimRectSize = new Vector2(286f, 463f);
	private Vector2 slimRectPos = new Vector2(-803f, 265.6f);
	private Vector2 slimScrollRectSize = new Vector2(271f, 297f);

	private Vector2 wideRectSize = new Vector2(435f, 463f);
	private Vector2 wideRectPos = new Vector2(-730f, 265.6f);
	private Vector2 wideScrollRectSize = new Vector2(413f, 297f);

	private AvatarConfiguration avatarConfig;
	private AvatarAnimationConfiguration avatarAnimationConfig;
	private Animator avatarAnimator;
	
	public bool IsWide => isWide;

	private bool onWindow;
	
	/// <summary>
	/// Reset to true at the start of every SetAvatar call before the null check.
	/// </summary>
	private bool validAvatarConfig = true;

	private List<Button> animationButtons = new List<Button>();

	private void Awake()
	{
		base.Awake();
		Instance = this;
	}

	public void OnPointerEnter(PointerEventData pointerEventData)
	{
		Debug.Log("Cursor Entering " + name + " GameObject");
		
		onWindow = true;
		// Zoom stays blocked for as long as the cursor is over the window.
		SimplePlayerMovement.Instance.BlockCameraZoom(true);
	}

	public void OnPointerExit(PointerEventData pointerEventData)
	{
		Debug.Log("Cursor Exiting " + name + " GameObject");

		onWindow = false;
		SimplePlayerMovement.Instance.BlockCameraZoom(false);
	}

	public void ToggleAvatarAnimationsUI()
	{
		if (Active)
			CloseAvatarAnimationsUI();
		else
			OpenAvatarAnimationsUI();
	}

	private void OpenAvatarAnimationsUI()
	{
		Activate(null, null, 0f);
		
		// The close listener is added on each open and removed on each close, so repeated open and
		// close cycles do not stack duplicate handlers.
		AddButtonListeners();
	}

	private void CloseAvatarAnimationsUI()
	{
		ClearContentArea();
		
		RemoveButtonListeners();
		
		Deactivate(0f);
	}

	private void AddButtonListeners()
	{
		closeButton.onClick.AddListener(CloseAvatarAnimationsUI);
	}
	
	private void RemoveButtonListeners()
	{
		closeButton.onClick.RemoveListener(CloseAvatarAnimationsUI);
	}


	/// <summary>
	/// A null avatarConfiguration is tolerated: the header is blanked and the earlier avatarConfig
	/// is kept. A null animation configuration leaves the fields unchanged and closes the window.
	/// </summary>
	public void SetAvatar(AvatarConfiguration avatarConfiguration,
		AvatarAnimationConfiguration avatarAnimationConfiguration)
	{
		bool foundConfigs = true;
		validAvatarConfig = true;

		if (avatarConfiguration == null)
		{
			Debug.LogWarning("Avatar Animations UI: AvatarConfiguration is null. Avatar name cannot be fetched.");
			validAvatarConfig = false;
		}

		if (avatarAnimationConfiguration == null)
		{
			foundConfigs = false;
			Debug.LogError("Avatar Animations UI: AvatarAnimationConfiguration is null. Animations cannot be fetched. Aborting.");
		}

		if (foundConfigs)
		{
			if (validAvatarConfig)
			{
				avatarConfig = avatarConfiguration;
				headerText.text = avatarConfig.GetAvatarName();
			}
			else
			{
				headerText.text = "";
			}

			avatarAnimationConfig = avatarAnimationConfiguration;
			avatarAnimator = avatarAnimationConfig.GetAnimator();
			// Clearing first keeps the previous avatar's buttons from piling up next to the new
			// ones.
			ClearContentArea();
			SetupAnimationButtons();	
		}
		else
		{
			OnAvatarAnimationConfigIsNull();
		}
	}

	private void OnAvatarAnimationConfigIsNull()
	{
		CloseAvatarAnimationsUI();
	}

	private void SetupAnimationButtons()
	{
		// Populate panel with animation options
		foreach (var animNameTriggerPair in avatarAnimationConfig.Animations)
		{
			// Each entry's Key becomes the button label and its Value is the trigger that is sent.
			GameObject instance = Instantiate(animationButtonPrefab, contentArea.transform);
			Button buttonComponent = instance.GetComponent<Button>();
			
			if (buttonComponent == null)
			{
				Debug.Log("Avatar Animations UI: New instance of AnimationButton does not contain a Button component. Adding one dynamically.");
				// Only buttons added at runtime get the colour and text styling; a prefab that
				// already has a Button keeps its own look.
				buttonComponent = instance.AddComponent<Button>();
				SetupButtonColorAndText(buttonComponent);
			}
			
			TextMeshProUGUI buttonText = buttonComponent.GetComponentInChildren<TextMeshProUGUI>();
			if (buttonText != null)
			{
				buttonText.text = animNameTriggerPair.Key;
			}
			
			// C# 5 and later give each foreach iteration its own variable, so every lambda sends
			// its own pair's trigger.
			buttonComponent.onClick.AddListener(() => TriggerAnimation(animNameTriggerPair.Value));
			
			// Tracking the buttons lets ClearContentArea destroy only them, leaving any other
			// children of contentArea untouched.
			animationButtons.Add(buttonComponent);
		}
	}

	private void TriggerAnimation(string trigger)
	{
		avatarAnimationConfig.CmdTriggerAnimation(trigger);
	}

	private void SetupButtonColorAndText(Button button)
	{
		ColorBlock colors = button.colors;
		colors.normalColor = buttonColor;
		colors.pressedColor = buttonColor;
		Color disabledColor = buttonColor;
		// The disabled colour uses the same RGB as buttonColor with alpha forced to 0.5, whatever
		// buttonColor's own alpha is.
		disabledColor.a = 0.5f;
		colors.disabledColor = disabledColor;
		button.colors = colors;

		TextMeshProUGUI buttonText = button.GetComponentInChildren<TextMeshProUGUI>();
		if (buttonText != null)
		{
			buttonText.fontSize = 24f;
			buttonText.color = Color.white;
			buttonText.alignment = TextAlignmentOptions.Center;
		}
	}
	
	private void ClearContentArea()
	{
		if (animationButtons.Count > 0)
		{
			foreach (Button button in animationButtons)
			{
				// Unity defers Destroy to the end of the frame, so the objects linger until then,
				// but the list is cleared right away.
				Destroy(button.gameObject);
			}
			animationButtons.Clear();
		}
	}

	public void ToggleSlimState()
	{
		if (isWide)
		{
			rect.sizeDelta = slimRectSize;
			rect.anchoredPosition = slimRectPos;
			scrollRect.sizeDelta = slimScrollRectSize;
			// Slim mode centres the grid's children, and wide mode puts them back at the upper
			// left.
			contentAreaLayout.childAlignment = TextAnchor.MiddleCenter;
			isWide = false;
		}
		else
		{
			Debug.Log("Avatar Animations UI is aleady in slim state");
		}
	}

	public void ToggleWideState()
	{
		if (!isWide)
		{
			rect.sizeDelta = wideRectSize;
			rect.anchoredPosition = wideRectPos;
			scrollRect.sizeDelta = wideScrollRectSize;
			contentAreaLayout.childAlignment = TextAnchor.UpperLeft;
			isWide = true;
		}
		else
		{
			Debug.Log("Avatar Animations UI is aleady in wide state");
		}
	}
}
