/*
 * Drives the podium control panel: it uses the user's role to decide whether the three toggle
 * buttons may be used, enables or greys them depending on whether the podium area is free, and
 * labels them from the podium and board state held by PodiumControlManager. Setup runs when the
 * local player spawns: permission first, then labels, then click listeners, which are removed when
 * the local player is destroyed. Clicks are only passed on to the manager; the panel keeps no
 * podium state, and its labels change only when UpdateUI runs.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using com.convalise.UnityMaterialSymbols;

public class PodiumControlPanelUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so a panel that wakes later replaces an earlier one as the shared instance.
    /// </summary>
    public static PodiumControlPanelUI Instance;

    /// <summary>
    /// Stays false until the local player spawns, so SetAreaOccupation calls made before then
    /// change nothing.
    /// </summary>
    private bool userHasPermission = false;

    [Header("Collision check")]
    [SerializeField] private CenterPodiumCollider centerPodiumCollider;
    [SerializeField] private TextMeshProUGUI statusText;
    /// <summary>
    /// True means the podium area is free; only SetAreaOccupation writes it, and only for permitted
    /// users.
    /// </summary>
    private bool areaIsUnoccupied = false;

    [Header("Status Colors")]
    [SerializeField] private Color greyColor;
    private Color white = Color.white;

    [Header("Podium and Info Boards")]
    [SerializeField] private Button TogglePodiumAndBoardButton;
    [SerializeField] private TextMeshProUGUI podiumAndBoardButtonText;
    [SerializeField] private Image podiumAndBoardImageCircle;
    [SerializeField] private MaterialSymbol podiumAndBoardIconArrowDown;
    [SerializeField] private MaterialSymbol podiumAndBoardIconArrowUp;

    private string activatePodiumAndBoardText = "Podium und Infoboards ausfahren";
    private string deactivatePodiumAndBoardText = "Podium und Infoboards einfahren";

    [Header("Podium Only")]
    [SerializeField] private Button TogglePodiumButton;
    [SerializeField] private TextMeshProUGUI podiumButtonText;
    [SerializeField] private Image podiumImageCircle;
    [SerializeField] private MaterialSymbol podiumIcon;

    private string activatePodiumText = "Podium ausfahren";
    private string deactivatePodiumText = "Podium einfahren";

    [Header("Board Only")]
    [SerializeField] private Button ToggleBoardButton;
    [SerializeField] private TextMeshProUGUI boardButtonText;
    [SerializeField] private Image boardImageCircle;
    [SerializeField] private MaterialSymbol boardIcon;

    private string activateBoardText = "Infoboards ausfahren";
    private string deactivateBoardText = "Infoboards einfahren";

    [Header("Configuration")]
    [SerializeField] private Button ToggleConfigurationButton;
    [SerializeField] private TextMeshProUGUI ConfigurationButtonText;

    private const string REGULAR_MESSAGE = "Wählen Sie eine Aktion aus.\nDer Bereich des Podiums ist frei.";
    private const string ERROR_MESSAGE = "Es sind keine Aktionen möglich.\nEs sind Personen oder Objekte im Bereich des Podiums.";
    private const string NO_PERMISSION_MESSAGE = "Sie können das Podium nicht konfigurieren.\nFragen Sie Ihren Kursleiter oder einen Admin.";

    void Awake()
    {
        // Subscribing here and unsubscribing in OnDestroy ties the handlers to the panel's
        // lifetime.
        Instance = this;

        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
    }

    private void OnDestroy()
    {
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
        EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
    }

    private void OnLocalPlayerSpawned(object obj)
    {
        // Permission must be set before area updates can take effect; for a user without
        // permission this writes the no-permission text and disables the buttons, and later
        // SetAreaOccupation calls leave that state alone.
        SetUserPermissionStatus();
        UpdateUI();

        // Listeners are added on each spawn and removed on each destroy, so the two events need to
        // alternate for a click to reach its handler once.
        AddButtonListeners();
    }

    private void OnLocalPlayerDestroyed(object obj)
    {
        RemoveButtonListeners();
    }

    private void SetUserPermissionStatus()
    {
        // set the userPermission as true or false
        string role = MainManager.Instance.UserProfileSettings.role;
        // Only these two exact role strings grant access; any other value, including null, takes
        // the else branch.
        if(role == "ROLE_ADMIN" || role == "ROLE_PROFESSOR")
        {
            userHasPermission = true;
        }
        else
        {
            userHasPermission = false;
            statusText.text = NO_PERMISSION_MESSAGE;
            
            // Turning off the Button component stops clicks but does not change its look, so
            // SetButtonColor greys the texts, circles and icons by hand.
            TogglePodiumAndBoardButton.enabled = false;
            TogglePodiumButton.enabled = false;
            ToggleBoardButton.enabled = false;

            SetButtonColor(false);
        }
    }

    /// <summary>
    /// When state is true the area is free, the regular text shows and the buttons can be used;
    /// false shows the error text and disables them.
    /// </summary>
    public void SetAreaOccupation(bool state)
    {
        if(userHasPermission)
        {
            areaIsUnoccupied = state;
            if(areaIsUnoccupied)
            {
                statusText.text = REGULAR_MESSAGE;

                SetButtonColor(true);

                TogglePodiumAndBoardButton.enabled = true;
                TogglePodiumButton.enabled = true;
                ToggleBoardButton.enabled = true;
            }
            else
            {
                statusText.text = ERROR_MESSAGE;

                SetButtonColor(false);

                TogglePodiumAndBoardButton.enabled = false;
                TogglePodiumButton.enabled = false;
                ToggleBoardButton.enabled = false;
            }
        }
    }
    
    public void UpdateUI()
    {
        // The combined button offers its deactivate text only when podium and boards are both out.
        // Example: podium out and boards in gives combined activate, podium deactivate and boards
        // activate.
        if(PodiumControlManager.Instance.PodiumActive && PodiumControlManager.Instance.BoardsActive)
        {
            SetPodiumAndBoardUI(false);

            podiumButtonText.text = deactivatePodiumText;
            boardButtonText.text = deactivateBoardText;
        }
        else if(PodiumControlManager.Instance.PodiumActive)
        {
            SetPodiumAndBoardUI(true);

            podiumButtonText.text = deactivatePodiumText;
            boardButtonText.text = activateBoardText;
        }
        else if(PodiumControlManager.Instance.BoardsActive)
        {
            SetPodiumAndBoardUI(true);

            podiumButtonText.text = activatePodiumText;
            boardButtonText.text = deactivateBoardText;
        }
        else
        {
            SetPodiumAndBoardUI(true);

            podiumButtonText.text = activatePodiumText;
            boardButtonText.text = activateBoardText;
        }
    }

    private void SetPodiumAndBoardUI(bool activate)
    {
        // The up arrow goes with the activate text and the down arrow with the deactivate text;
        // exactly one of the two is shown.
        if(activate)
        {
            podiumAndBoardButtonText.text = activatePodiumAndBoardText;
            podiumAndBoardIconArrowDown.gameObject.SetActive(false);
            podiumAndBoardIconArrowUp.gameObject.SetActive(true);
        }
        else
        {
            podiumAndBoardButtonText.text = deactivatePodiumAndBoardText;
            podiumAndBoardIconArrowDown.gameObject.SetActive(true);
            podiumAndBoardIconArrowUp.gameObject.SetActive(false);
        }
    }

    private void SetButtonColor(bool active)
    {
        // Every text, circle and icon of the three buttons gets the same color: white when active,
        // the serialized grey otherwise.
        podiumAndBoardButtonText.color = active ? white : greyColor;
        podiumAndBoardImageCircle.color = active ? white : greyColor;
        podiumAndBoardIconArrowDown.color = active ? white : greyColor;
        podiumAndBoardIconArrowUp.color = active ? white : greyColor;

        podiumButtonText.color = active ? white : greyColor;
        podiumImageCircle.color = active ? white : greyColor;
        podiumIcon.color = active ? white : greyColor;

        boardButtonText.color = active ? white : greyColor;
        boardImageCircle.color = active ? white : greyColor;
        boardIcon.color = active ? white : greyColor;
    }

    private void AddButtonListeners()
    {
        TogglePodiumAndBoardButton.onClick.AddListener(TogglePodiumAndBoards);
        TogglePodiumButton.onClick.AddListener(TogglePodium);
        ToggleBoardButton.onClick.AddListener(ToggleBoards);
    }

    private void RemoveButtonListeners()
    {
        TogglePodiumAndBoardButton.onClick.RemoveListener(TogglePodiumAndBoards);
        TogglePodiumButton.onClick.RemoveListener(TogglePodium);
        ToggleBoardButton.onClick.RemoveListener(ToggleBoards);
    }

    /// <summary>
    /// These handlers only call PodiumControlManager; the panel's labels do not refresh by
    /// themselves.
    /// </summary>
    private void TogglePodiumAndBoards()
    {
        PodiumControlManager.Instance.TogglePodiumAndInfoBoards();
    }

    private void TogglePodium()
    {
        PodiumControlManager.Instance.TogglePodium();
    }

    private void ToggleBoards()
    {
        PodiumControlManager.Instance.ToggleInfoBoards();
    }

    private void ToggleConfigurationScreen()
    {
    }

}
