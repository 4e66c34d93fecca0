using System;
using System.Collections.Generic;
using ZenneTix;
using KkUtilities;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    float inputTimerMax = 0.05f;
    float holdingTimerMin = 0.5f;
    const float draggingTimerMax = 0.07f;
    float inputReset = 100f;
    float selectingTimer = 10f;
    float holdingTimer = 0f;
    float draggingTimer = 0f;
    bool currentlyDragging = false;
    float isGoingBackTimer = 10f;
    float altSelectTimer = 10f;
    float triangleTimer = 10f;
    float dpadUpTimer = 10f;
    float dpadDownTimer = 10f;
    float dpadLeftTimer = 10f;
    float dpadRightTimer = 10f;
    float directionalUpTimer = 10f;
    float directionalDownTimer = 10f;
    float directionalLeftTimer = 10f;
    float directionalRightTimer = 10f;
    float directionalRightUpTimer = 10f;
    float directionalRightDownTimer = 10f;
    float directionalLeftUpTimer = 10f;
    float directionalLeftDownTimer = 10f;
    Vector2 cursorMovement;

    ControlUtility.InputDto input;

    AudioManager audioManager;

    bool inputEnabled = true;
    bool debugForceController = false;


    public AnimationCurve directionalAutoSpeed;

    Dictionary<DirectionalSelectableForController.Direction, float> directionalTimers =
        new Dictionary<DirectionalSelectableForController.Direction, float>
        {
            { DirectionalSelectableForController.Direction.Up, 0 },
            { DirectionalSelectableForController.Direction.Down, 0 },
            { DirectionalSelectableForController.Direction.Left, 0 },
            { DirectionalSelectableForController.Direction.Right, 0 },
            { DirectionalSelectableForController.Direction.LeftDown, 0 },
            { DirectionalSelectableForController.Direction.LeftUp, 0 },
            { DirectionalSelectableForController.Direction.RightDown, 0 },
            { DirectionalSelectableForController.Direction.RightUp, 0 },
        };

    Dictionary<DirectionalSelectableForController.Direction, int> currentNumberOfDirectionalSelections =
        new Dictionary<DirectionalSelectableForController.Direction, int>
        {
            { DirectionalSelectableForController.Direction.Up, 0 },
            { DirectionalSelectableForController.Direction.Down, 0 },
            { DirectionalSelectableForController.Direction.Left, 0 },
            { DirectionalSelectableForController.Direction.Right, 0 },
            { DirectionalSelectableForController.Direction.LeftDown, 0 },
            { DirectionalSelectableForController.Direction.LeftUp, 0 },
            { DirectionalSelectableForController.Direction.RightDown, 0 },
            { DirectionalSelectableForController.Direction.RightUp, 0 }
        };

    void Start()
    {
        audioManager = ManagerUtility.GetManager<AudioManager>();
        input = ControlUtility.UpdateInput(Time.deltaTime);

#if !UNITY_EDITOR
        if (SceneUtility.currentScene != SceneUtility.Scene.DevTools) {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.None;
        }
#endif
    }

    public void ToggleInputEnabled(bool toggle)
    {
        inputEnabled = toggle;
    }

    void Update()
    {
        UpdateTimers();

        if (!inputEnabled) return;

        if (GetSelectionHold()) holdingTimer += Time.deltaTime;
        else holdingTimer = 0;

        if (GetSelectionHold()) draggingTimer += Time.deltaTime * input.leftStickInput.magnitude;
        else draggingTimer = 0;

        if (GetSelecting())
        {
            if (holdingTimer < holdingTimerMin)
            {
                selectingTimer = 0;
                Cursor.visible = false;
            }

            holdingTimer = 0;
        }

        if (GetPressingBack())
        {
            isGoingBackTimer = 0;
        }

        if (GetAltSelect())
        {
            altSelectTimer = 0;
        }

        if (GetTriangleSelecting())
        {
            triangleTimer = 0;
        }

        if (GetDPadUp())
        {
            dpadUpTimer = 0;
        }

        if (GetDPadDown())
        {
            dpadDownTimer = 0;
        }

        if (GetDPadLeft())
        {
            dpadLeftTimer = 0;
        }

        if (GetDPadRight())
        {
            dpadRightTimer = 0;
        }

        if (GetDirectionalUp())
        {
            directionalUpTimer = 0;
        }

        if (GetDirectionalDown())
        {
            directionalDownTimer = 0;
        }

        if (GetDirectionalLeft())
        {
            directionalLeftTimer = 0;
        }

        if (GetDirectionalRight())
        {
            directionalRightTimer = 0;
        }

        if (GetDirectionalRightUp())
        {
            directionalRightUpTimer = 0;
        }

        if (GetDirectionalRightDown())
        {
            directionalRightDownTimer = 0;
        }

        if (GetDirectionalLeftDown())
        {
            directionalLeftDownTimer = 0;
        }

        if (GetDirectionalLeftUp())
        {
            directionalLeftUpTimer = 0;
        }

        UpdateDirectionalTimers();
    }

    void UpdateTimers()
    {
        float deltaTime = GetTimeToAddToTimers();

        selectingTimer += deltaTime;

        isGoingBackTimer += deltaTime;

        altSelectTimer += deltaTime;

        triangleTimer += deltaTime;

        dpadUpTimer += deltaTime;

        dpadDownTimer += deltaTime;

        dpadLeftTimer += deltaTime;

        dpadRightTimer += deltaTime;

        directionalUpTimer += deltaTime;

        directionalDownTimer += deltaTime;

        directionalLeftTimer += deltaTime;

        directionalRightTimer += deltaTime;

        directionalRightUpTimer += deltaTime;

        directionalRightDownTimer += deltaTime;

        directionalLeftUpTimer += deltaTime;

        directionalLeftDownTimer += deltaTime;
    }

    float GetTimeToAddToTimers()
    {
        var deltaTime = Time.deltaTime;

        if (deltaTime > inputTimerMax)
        {
            deltaTime = inputTimerMax / 2;
        }

        return deltaTime;
    }

    void UpdateDirectionalTimers()
    {
        float deltaTime = GetTimeToAddToTimers();
        foreach (DirectionalSelectableForController.Direction direction in Enum.GetValues(
                     typeof(DirectionalSelectableForController.Direction)))
        {
            switch (direction)
            {
                case DirectionalSelectableForController.Direction.Up:
                    if (DirectionalUpButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.Down:
                    if (DirectionalDownButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.Left:
                    if (DirectionalLeftButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.Right:
                    if (DirectionalRightButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.RightUp:
                    if (DirectionalRightUpButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.RightDown:
                    if (DirectionalRightDownButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.LeftDown:
                    if (DirectionalLeftDownButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;

                case DirectionalSelectableForController.Direction.LeftUp:
                    if (DirectionalLeftUpButtonState() == ControlUtility.InputDto.InputButtonState.Unpressed)
                    {
                        directionalTimers[direction] = 0;
                        currentNumberOfDirectionalSelections[direction] = 0;
                    }
                    else
                    {
                        directionalTimers[direction] += deltaTime;
                    }

                    break;
            }
        }
    }

    float GetCurrentDirectionalMaxTime(DirectionalSelectableForController.Direction direction)
    {
        return directionalAutoSpeed.Evaluate(currentNumberOfDirectionalSelections[direction]);
    }

    void LateUpdate()
    {
        input = ControlUtility.UpdateInput(Time.deltaTime);
    }

    ControlUtility.InputDto GetInput()
    {
        return input;
    }

    /// <summary>
    /// Get whether the select button is currently being held
    /// </summary>
    public bool GetSelectionHold()
    {
        ControlUtility.InputDto input = GetInput();
        return input.selectState.buttonState == ControlUtility.InputDto.InputButtonState.LongHold ||
               input.selectState.buttonState == ControlUtility.InputDto.InputButtonState.ShortHold ||
               input.selectState.buttonState == ControlUtility.InputDto.InputButtonState.MediumHold ||
               input.selectState.buttonState == ControlUtility.InputDto.InputButtonState.StartMediumHold;
    }

    public bool GetDragStart()
    {
        if (!currentlyDragging && draggingTimer > draggingTimerMax)
        {
            currentlyDragging = true;
            return true;
        }
        if (draggingTimer == 0)
        {
            currentlyDragging = false;
        }
        
        return false;
    }

    public bool StartingToDragElementInList()
    {
        return (GetInputType() == ControlUtility.InputDto.InputType.Mouse && GetDragStart()) ||
               (GetInputType() == ControlUtility.InputDto.InputType.Controller && GetSelectionHold());
    }

    public bool GetSelectionUnpressed()
    {
        return GetInput().selectState.buttonState == ControlUtility.InputDto.InputButtonState.Unpressed;
    }

    bool GetSelecting()
    {
        return GetButtonSelecting(GetInput().selectState.buttonState);
    }

    static bool GetButtonSelecting(ControlUtility.InputDto.InputButtonState state)
    {
        return state == ControlUtility.InputDto.InputButtonState.ShortHoldRelease ||
               state == ControlUtility.InputDto.InputButtonState.MediumHoldRelease;
    }

    public bool GetPressingTriangle()
    {
        return GetButtonSelecting(GetInput().triangleState.buttonState);
    }

    public bool GetPressingAltSelect()
    {
        return GetButtonSelecting(GetInput().altSelectState.buttonState);
    }

    public bool GetPressingBack()
    {
        return GetButtonSelecting(GetInput().backState.buttonState);
    }

    public bool GetBackUnpressed()
    {
        return GetInput().backState.buttonState == ControlUtility.InputDto.InputButtonState.Unpressed;
    }


    public bool GetRightShoulderUp()
    {
        return GetButtonUp(GetInput().rightShoulderState.buttonState);
    }

    public bool GetRightShoulderDown()
    {
        return GetInput().rightShoulderState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public bool GetRightShoulder()
    {
        return GetButton(GetInput().rightShoulderState.buttonState);
    }

    bool GetTriangleSelecting()
    {
        return GetButtonSelecting(GetInput().triangleState.buttonState);
    }

    bool GetAltSelect()
    {
        return GetButtonSelecting(GetInput().altSelectState.buttonState);
    }

    public bool GetLeftShoulderUp()
    {
        return GetButtonUp(GetInput().leftShoulderState.buttonState);
    }

    public bool GetLeftShoulderDown()
    {
        return GetInput().leftShoulderState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public bool GetLeftShoulder()
    {
        return GetButton(GetInput().leftShoulderState.buttonState);
    }

    public bool GetLeftTriggerUp()
    {
        return GetButtonUp(GetInput().leftTriggerState.buttonState);
    }

    public bool GetLeftTriggerDown()
    {
        return GetInput().leftTriggerState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public bool GetLeftTrigger()
    {
        return GetButton(GetInput().leftTriggerState.buttonState);
    }

    public bool GetRightTriggerUp()
    {
        return GetButtonUp(GetInput().rightTriggerState.buttonState);
    }

    public bool GetRightTriggerDown()
    {
        return GetInput().rightTriggerState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public bool GetRightTrigger()
    {
        return GetButton(GetInput().rightTriggerState.buttonState);
    }

    public bool GetPauseButtonDown()
    {
        return GetInput().pauseState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public float GetScrollAmount()
    {
        return GetInput().scrollInput;
    }

    public Vector2 GetLeftStick()
    {
        return GetInput().leftStickInput;
    }

    public ControlUtility.InputDto.InputType GetInputType()
    {
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Editor && debugForceController)
        {
            return ControlUtility.InputDto.InputType.Controller;
        }

        return GetInput().inputType;
    }

    public bool SelectionInitialPress()
    {
        return GetInput().selectState.buttonState == ControlUtility.InputDto.InputButtonState.InitialPress;
    }

    public bool GetSelectionUp()
    {
        return GetInput().selectState.buttonState == ControlUtility.InputDto.InputButtonState.ShortHoldRelease ||
               GetInput().selectState.buttonState == ControlUtility.InputDto.InputButtonState.MediumHoldRelease;
    }

    bool GetDPadUp()
    {
        return GetButtonSelecting(GetInput().dPadUpState.buttonState);
    }

    bool GetDPadDown()
    {
        return GetButtonSelecting(GetInput().dPadDownState.buttonState);
    }

    bool GetDPadLeft()
    {
        return GetButtonSelecting(GetInput().dPadLeftState.buttonState);
    }

    bool GetDPadRight()
    {
        return GetButtonSelecting(GetInput().dPadRightState.buttonState);
    }

    bool GetDirectionalUp()
    {
        return GetButtonSelecting(GetInput().directionalUpState.buttonState);
    }

    bool GetDirectionalDown()
    {
        return GetButtonSelecting(GetInput().directionalDownState.buttonState);
    }

    bool GetDirectionalLeft()
    {
        return GetButtonSelecting(GetInput().directionalLeftState.buttonState);
    }

    bool GetDirectionalRight()
    {
        return GetButtonSelecting(GetInput().directionalRightState.buttonState);
    }

    bool GetDirectionalRightUp()
    {
        return GetButtonSelecting(GetInput().diagonalRightUpState.buttonState);
    }

    bool GetDirectionalRightDown()
    {
        return GetButtonSelecting(GetInput().diagonalRightDownState.buttonState);
    }

    bool GetDirectionalLeftUp()
    {
        return GetButtonSelecting(GetInput().diagonalLeftUpState.buttonState);
    }

    bool GetDirectionalLeftDown()
    {
        return GetButtonSelecting(GetInput().diagonalLeftDownState.buttonState);
    }

    public bool GetDPadLeftDown()
    {
        return GetInput().dPadLeftState.buttonState == ControlUtility.InputDto.InputButtonState.ShortHoldRelease ||
               GetInput().dPadLeftState.buttonState == ControlUtility.InputDto.InputButtonState.MediumHoldRelease;
    }

    public bool GetDPadRightDown()
    {
        return GetInput().dPadRightState.buttonState == ControlUtility.InputDto.InputButtonState.ShortHoldRelease ||
               GetInput().dPadRightState.buttonState == ControlUtility.InputDto.InputButtonState.MediumHoldRelease;
    }

    ControlUtility.InputDto.InputButtonState DirectionalUpButtonState()
    {
        return GetInput().directionalUpState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalDownButtonState()
    {
        return GetInput().directionalDownState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalLeftButtonState()
    {
        return GetInput().directionalLeftState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalRightButtonState()
    {
        return GetInput().directionalRightState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalRightUpButtonState()
    {
        return GetInput().diagonalRightUpState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalRightDownButtonState()
    {
        return GetInput().diagonalRightDownState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalLeftUpButtonState()
    {
        return GetInput().diagonalLeftUpState.buttonState;
    }

    ControlUtility.InputDto.InputButtonState DirectionalLeftDownButtonState()
    {
        return GetInput().diagonalLeftDownState.buttonState;
    }


    public bool GetDirectionalSelecting(DirectionalSelectableForController.Direction direction)
    {
        switch (direction)
        {
            case DirectionalSelectableForController.Direction.Up:
                return GetButtonFromTimer(ref directionalUpTimer);

            case DirectionalSelectableForController.Direction.Down:
                return GetButtonFromTimer(ref directionalDownTimer);

            case DirectionalSelectableForController.Direction.Left:
                return GetButtonFromTimer(ref directionalLeftTimer);

            case DirectionalSelectableForController.Direction.Right:
                return GetButtonFromTimer(ref directionalRightTimer);

            case DirectionalSelectableForController.Direction.RightUp:
                return GetButtonFromTimer(ref directionalRightUpTimer);

            case DirectionalSelectableForController.Direction.RightDown:
                return GetButtonFromTimer(ref directionalRightDownTimer);

            case DirectionalSelectableForController.Direction.LeftDown:
                return GetButtonFromTimer(ref directionalLeftDownTimer);

            case DirectionalSelectableForController.Direction.LeftUp:
                return GetButtonFromTimer(ref directionalLeftUpTimer);

            default:
                return false;
        }
    }

    public bool GetDirectionalButtonAutoScroll(DirectionalSelectableForController.Direction direction)
    {
        float maxTimer = GetCurrentDirectionalMaxTime(direction);
        ControlUtility.InputDto.InputButtonState buttonState = ControlUtility.InputDto.InputButtonState.Unpressed;

        switch (direction)
        {
            case DirectionalSelectableForController.Direction.Up:
                buttonState = DirectionalUpButtonState();
                break;

            case DirectionalSelectableForController.Direction.Down:
                buttonState = DirectionalDownButtonState();
                break;

            case DirectionalSelectableForController.Direction.Left:
                buttonState = DirectionalLeftButtonState();
                break;

            case DirectionalSelectableForController.Direction.Right:
                buttonState = DirectionalRightButtonState();
                break;

            case DirectionalSelectableForController.Direction.RightUp:
                buttonState = DirectionalRightUpButtonState();
                break;

            case DirectionalSelectableForController.Direction.RightDown:
                buttonState = DirectionalRightDownButtonState();
                break;

            case DirectionalSelectableForController.Direction.LeftDown:
                buttonState = DirectionalLeftDownButtonState();
                break;

            case DirectionalSelectableForController.Direction.LeftUp:
                buttonState = DirectionalLeftUpButtonState();
                break;
        }

        bool returnBool = buttonState == ControlUtility.InputDto.InputButtonState.InitialPress ||
               maxTimer <= directionalTimers[direction];

        if (returnBool)
        {
            directionalTimers[direction] = 0;
            currentNumberOfDirectionalSelections[direction]++;
        }

        return returnBool;
    }

    public bool IsSelecting()
    {
        if (selectingTimer < inputTimerMax)
        {
            selectingTimer = inputReset;
            return true;
        }

        return false;
    }

    public bool IsAltSelecting()
    {
        return GetButtonFromTimer(ref altSelectTimer);
    }

    public bool IsGoingBack()
    {
        return GetButtonFromTimer(ref isGoingBackTimer);
    }

    public bool IsTriangleSelecting()
    {
        return GetButtonFromTimer(ref triangleTimer);
    }

    public bool IsSelectingDpadUp()
    {
        return GetButtonFromTimer(ref dpadUpTimer);
    }

    public bool IsSelectingDpadDown()
    {
        return GetButtonFromTimer(ref dpadDownTimer);
    }

    public bool IsSelectingDpadLeft()
    {
        return GetButtonFromTimer(ref dpadLeftTimer);
    }

    public bool IsSelectingDpadRight()
    {
        return GetButtonFromTimer(ref dpadRightTimer);
    }


    bool GetButtonFromTimer(ref float timer)
    {
        if (timer < inputTimerMax)
        {
            timer = inputReset;
            return true;
        }

        return false;
    }

    static bool GetButtonUp(ControlUtility.InputDto.InputButtonState state)
    {
        return state == ControlUtility.InputDto.InputButtonState.LongHoldRelease ||
               state == ControlUtility.InputDto.InputButtonState.ShortHoldRelease ||
               state == ControlUtility.InputDto.InputButtonState.MediumHoldRelease;
    }

    static bool GetButton(ControlUtility.InputDto.InputButtonState state)
    {
        return state == ControlUtility.InputDto.InputButtonState.ShortHold ||
               state == ControlUtility.InputDto.InputButtonState.LongHold ||
               state == ControlUtility.InputDto.InputButtonState.MediumHold ||
               state == ControlUtility.InputDto.InputButtonState.StartMediumHold;
    }

    static bool GetButtonDown(ControlUtility.InputDto.InputButtonState state)
    {
        return state == ControlUtility.InputDto.InputButtonState.InitialPress;
    }
}
