/*
 * Chooses which seating layout (rows, U shape or circle) builds this room scenario and forwards
 * seat counts to it. Each builder is told the scenario ID on a form change, but only on the server
 * does the change also build the layout with defaultSeatingCount; clients only record the form.
 * The default form is applied when the network server or client starts, and the table toggle is
 * passed to all three builders.
 */
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UniNet;
using UnityEngine;

public class RoomScenarioPrefabManager : MonoBehaviour
{
    [HideInInspector] public RoomScenarioForm currentformType;

    [Header("Default Settings")] [SerializeField]
    public RoomScenarioForm defaultFormType;

    [SerializeField] private int defaultSeatingCount = 5;

    [Header("RoomScenario")] [SerializeField]
    private StandardRowsRS standardRowsRS;

    [SerializeField] private UShapeRS uShapeRS;
    [SerializeField] private CircleRS circleRS;

    [Header("RoomScenario ID")] [SerializeField]
    private RoomScenarioID RoomScenarioID;

    private bool isServer = false;

    private void Start()
    {
        // Starting at Default means a defaultFormType of Default is never built, since SetForm
        // ignores a form equal to the current one.
        currentformType = RoomScenarioForm.Default;
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.NetworkEvent, HandleNetworkEvent);
    }

    private void HandleNetworkEvent(object args)
    {
        var nwArgs = (NetworkEventArgs)args;

        if (nwArgs.networkEventType == NetworkEventType.OnStartServer)
        {
            // isServer must be set before SetForm, as it decides whether the layout is built.
            isServer = true;
            SetForm(defaultFormType);
        }
        else if (nwArgs.networkEventType == NetworkEventType.OnStartClient)
        {
            // A host's client starts after its server, which stays the one that builds.
            SetForm(defaultFormType);
        }
    }

    public void SetForm(RoomScenarioForm form)
    {
        // Calling again with the current form does nothing. A form outside the three cases still
        // becomes current but builds nothing.
        if (form == currentformType) return;

        switch (form)
        {
            case RoomScenarioForm.ColumnRow:
                standardRowsRS.setRoomScenarioID((int)RoomScenarioID);
                if (isServer)
                {
                    standardRowsRS.creatNewScenario(defaultSeatingCount);
                }

                break;

            case RoomScenarioForm.U_Form:
                uShapeRS.setRoomScenarioID((int)RoomScenarioID);
                if (isServer)
                {
                    uShapeRS.creatNewScenario(defaultSeatingCount);
                }

                break;

            case RoomScenarioForm.O_Form:
                circleRS.setRoomScenarioID((int)RoomScenarioID);
                if (isServer)
                {
                    circleRS.CreateCircleRoomScenario(defaultSeatingCount);
                }

                break;
        }

        currentformType = form;
    }

    public void CreateNew(int count)
    {
        // Uses the current form and, unlike SetForm, does not check isServer; with Default it only
        // logs an error.
        switch (currentformType)
        {
            case RoomScenarioForm.O_Form:
                circleRS.CreateCircleRoomScenario(count);
                break;
            case RoomScenarioForm.U_Form:
                uShapeRS.creatNewScenario(count);
                break;
            case RoomScenarioForm.ColumnRow:
                standardRowsRS.creatNewScenario(count);
                break;
            default:
                Debug.LogError("Unknown Room Scenario Form Type");
                break;
        }
    }

    public void ToggleWithTable(bool state)
    {
        // The flag is inverted: with tables on, each builder is told chairsOnly is false.
        circleRS.SetChairsOnly(!state);
        uShapeRS.SetChairsOnly(!state);
        standardRowsRS.SetChairsOnly(!state);
    }

    public RoomScenarioID GetRoomScenarioID()
    {
        return RoomScenarioID;
    }
}
