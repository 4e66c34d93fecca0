/*
 * Turns mouse, keyboard and Rewired gamepad input into one shared InputDto per frame. UpdateInput
 * lazily sets up player 0 and the DTO, then switches between mouse and controller schemes when the
 * other device is used. It feeds one boolean per logical button into UpdateButtonStates, which
 * advances each InputState through a press, hold and release state machine timed by deltaTime. The
 * same static InputDto is returned on every call and mutated in place until SetUpInput replaces
 * it. UpdateInput should run once per frame, since each call adds deltaTime to every held timer.
 */
using Rewired;
using UnityEngine;

public static class ControlUtility
{
    /// <summary>
    /// Hold thresholds in seconds, compared against each button's accumulated buttonTimer.
    /// </summary>
    private static float secondsForMediumHold = 0.1f;
    private static float secondsForLongHold = 0.6f;
    /// <summary>
    /// Mouse position from the previous UpdateInput call, used to detect mouse movement when
    /// deciding whether to switch schemes.
    /// </summary>
    private static Vector2 mousePositionLastFrame = new Vector2();
    /// <summary>
    /// Distance in pixels the mouse must move between two calls for controller mode to switch back
    /// to mouse.
    /// </summary>
    private static float mouseSensitivtyToChangeSchemes = 10f;
    /// <summary>
    /// Scales the controller scroll axis, so a full deflection of 1 becomes a scrollInput of 0.3.
    /// </summary>
    private static float stickScrollSensitivity = 0.3f;
    private static readonly float triggerDeadZone = 0.1f;
    /// <summary>
    /// Stick deflection beyond which an axis counts as a directional press, e.g. y = 0.7 presses up
    /// while 0.5 does not.
    /// </summary>
    private static float directionalStickDeadZone = 0.6f;
    /// <summary>
    /// Per-frame snapshot holding one InputState per logical button plus stick and scroll values.
    /// In controller mode the directional states combine d-pad and stick, while the dPad states
    /// follow the d-pad alone.
    /// </summary>
    public class InputDto
    {
        public InputType inputType;
        public InputState selectState;
        public InputState altSelectState;
        public InputState backState;
        public InputState triangleState;
        public InputState leftShoulderState;
        public InputState rightShoulderState;
        public InputState leftTriggerState;
        public InputState rightTriggerState;
        public InputState pauseState;

        public InputState dPadUpState;
        public InputState dPadDownState;
        public InputState dPadLeftState;
        public InputState dPadRightState;

        public InputState directionalUpState;
        public InputState directionalDownState;
        public InputState directionalLeftState;
        public InputState directionalRightState;

        public InputState diagonalRightUpState;
        public InputState diagonalRightDownState;
        public InputState diagonalLeftUpState;
        public InputState diagonalLeftDownState;

        public Vector2 leftStickInput;
        public float scrollInput;

        public enum InputType
        {
            Mouse,
            Controller
        }

        public class InputState
        {
            public InputButtonState buttonState;
            /// <summary>
            /// Seconds held since the InitialPress frame; reset to 0 only when a new press starts.
            /// </summary>
            public float buttonTimer;
        }

        /// <summary>
        /// While the button is held, InitialPress and StartMediumHold each last exactly one frame,
        /// so they act as edge events for the press and for crossing the medium threshold.
        /// </summary>
        public enum InputButtonState
        {
            Unpressed,
            InitialPress,
            ShortHold,
            StartMediumHold,
            MediumHold,
            LongHold,
            ShortHoldRelease,
            MediumHoldRelease,
            LongHoldRelease,
        }
    }

    /// <summary>
    /// Created on first use or by SetUpInput; UpdateInput returns this instance.
    /// </summary>
    private static InputDto input;
    private static Player player;

    public static bool CheckForController()
    {
        // Returns true, so UpdateInput takes the device-switching branch on every call.
        return true;
    }

    /// Called every frame to update user input based on baseController or gamepad state
    public static InputDto UpdateInput(float deltaTime)
    {
        // The first call builds the DTO and fetches the player, starting in mouse mode with every
        // button Unpressed.
        if (input == null)
        {
            SetUpInput();
        }

        //Check for input swapping
        if (CheckForController())
        {
            if (input.inputType == InputDto.InputType.Mouse)
            {
                // Any stick axis over 0.1 or any Rewired button switches to controller; this uses
                // the raw axes, not the 0.6 directional dead zone.
                if (Mathf.Abs(player.GetAxis("LeftStickVertical")) > 0.1f ||
                    Mathf.Abs(player.GetAxis("LeftStickHorizontal")) > 0.1f ||
                    player.GetAnyButton())
                {
                    input.inputType = InputDto.InputType.Controller;
                }
            }
            else
            {
                // Holding the left mouse button or moving the mouse more than 10 pixels since the
                // last call switches back. For example, a move from (100,100) to (106,108) is
                // exactly 10 and does not switch.
                if (Input.GetMouseButton(0) ||
                    Vector2.Distance(mousePositionLastFrame, Input.mousePosition) > mouseSensitivtyToChangeSchemes)
                {
                    input.inputType = InputDto.InputType.Mouse;
                }
            }
        }
        else
        {
            input.inputType = InputDto.InputType.Mouse;
        }

        // The scheme is settled before reading, so the frame that switches is already read from
        // the new device.
        switch (input.inputType)
        {
            case InputDto.InputType.Mouse:
                // Maps left and right mouse buttons to select and alt select, and A, W, Escape, Q,
                // S and Y to left shoulder, right shoulder, pause, left trigger, right trigger and
                // triangle. The arrow keys drive both the d-pad and directional states, and back
                // and the four diagonals are never pressed.
                UpdateButtonStates(deltaTime, input,
                    Input.GetMouseButton(0),
                    Input.GetMouseButton(1),
                    false,
                    Input.GetKey(KeyCode.A),
                    Input.GetKey(KeyCode.W),
                    Input.GetKey(KeyCode.Escape),
                    Input.GetKey(KeyCode.Q),
                    Input.GetKey(KeyCode.S),
                    Input.GetKey(KeyCode.Y),
                    Input.GetKey(KeyCode.UpArrow),
                    Input.GetKey(KeyCode.DownArrow),
                    Input.GetKey(KeyCode.LeftArrow),
                    Input.GetKey(KeyCode.RightArrow),
                    Input.GetKey(KeyCode.UpArrow),
                    Input.GetKey(KeyCode.DownArrow),
                    Input.GetKey(KeyCode.LeftArrow),
                    Input.GetKey(KeyCode.RightArrow),
                    false, 
                    false,
                    false,
                    false
                    );
                // Here the stick value is the mouse's axis movement and scroll is the wheel's
                // vertical delta.
                input.leftStickInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                input.scrollInput = Input.mouseScrollDelta.y;
                break;
            case InputDto.InputType.Controller:
                // Read once so the directional checks, diagonal checks and stored stick value all
                // use the same sample.
                Vector2 leftStickInput =
                    new Vector2(player.GetAxis("LeftStickHorizontal"), player.GetAxis("LeftStickVertical"));
                // Directional states fire on the matching d-pad button or the stick past 0.6. Each
                // diagonal fires when the stick passes 0.2 on both axes in its quadrant, or on the
                // d-pad button given beside it. For example, stick (0.7, 0.3) presses directional
                // right and diagonal right-up, while (0.5, 0.5) presses only diagonal right-up.
                UpdateButtonStates(deltaTime, input,
                    player.GetButton("SelectButton"),
                    player.GetButton("AltSelect"),
                    player.GetButton("BackButton"),
                    player.GetButton("LeftShoulderButton"),
                    player.GetButton("RightShoulderButton"),
                    player.GetButton("PauseButton"),
                    player.GetButton("LeftTrigger"),
                    player.GetButton("RightTrigger"),
                    player.GetButton("TopFaceButton"),
                    player.GetButton("DPadUp"),
                    player.GetButton("DPadDown"),
                    player.GetButton("DPadLeft"),
                    player.GetButton("DPadRight"),
                    player.GetButton("DPadUp") || leftStickInput.y > directionalStickDeadZone,
                    player.GetButton("DPadDown") || leftStickInput.y < -directionalStickDeadZone,
                    player.GetButton("DPadLeft") || leftStickInput.x < -directionalStickDeadZone,
                    player.GetButton("DPadRight") || leftStickInput.x > directionalStickDeadZone,
                    player.GetButton("DPadRight") || DiagonalPressed(leftStickInput.x, leftStickInput.y),
                    player.GetButton("DPadDown") || DiagonalPressed(leftStickInput.x, -leftStickInput.y),
                    player.GetButton("DPadUp") || DiagonalPressed(-leftStickInput.x, leftStickInput.y),
                    player.GetButton("DPadLeft") || DiagonalPressed(-leftStickInput.x, -leftStickInput.y)
                );
                input.leftStickInput = leftStickInput;
                input.scrollInput = player.GetAxis("VerticalScroll") * stickScrollSensitivity;
                break;
        }

        // Stored after either branch so the next call's movement check compares against this
        // frame.
        mousePositionLastFrame = Input.mousePosition;
        return input;
    }

    /// <summary>
    /// Arguments match by position only, e.g. the ninth is triangle, so reordering them in either
    /// caller would silently remap buttons.
    /// </summary>
    private static void UpdateButtonStates(float deltaTime, InputDto inputToUpdate,
        bool selectButtonDown, bool altSelectButtonDown, bool backButtonDown, bool leftShoulderDown, bool rightShoulderDown, bool pauseButtonDown, bool leftTriggerDown, bool rightTriggerDown, bool triangleButtonDown, bool dPadUpDown, bool dPadDownDown, bool dPadLeftDown, bool dPadRightDown, bool directionalUpDown, bool directionalDownDown, bool directionalLeftDown, bool directionalRightDown,
        bool directionalRightUpDown, bool directionalRightDownDown, bool directionalLeftUpDown, bool directionalLeftDownDown)
    {
        UpdateButtonState(deltaTime, inputToUpdate.selectState, selectButtonDown);
        UpdateButtonState(deltaTime, inputToUpdate.altSelectState, altSelectButtonDown);
        UpdateButtonState(deltaTime, inputToUpdate.backState, backButtonDown);
        UpdateButtonState(deltaTime, inputToUpdate.triangleState, triangleButtonDown);
        UpdateButtonState(deltaTime, inputToUpdate.leftShoulderState, leftShoulderDown);
        UpdateButtonState(deltaTime, inputToUpdate.rightShoulderState, rightShoulderDown);
        UpdateButtonState(deltaTime, inputToUpdate.leftTriggerState, leftTriggerDown);
        UpdateButtonState(deltaTime, inputToUpdate.rightTriggerState, rightTriggerDown);
        UpdateButtonState(deltaTime, inputToUpdate.pauseState, pauseButtonDown);
        UpdateButtonState(deltaTime, inputToUpdate.dPadUpState, dPadUpDown);
        UpdateButtonState(deltaTime, inputToUpdate.dPadDownState, dPadDownDown);
        UpdateButtonState(deltaTime, inputToUpdate.dPadLeftState, dPadLeftDown);
        UpdateButtonState(deltaTime, inputToUpdate.dPadRightState, dPadRightDown);
        UpdateButtonState(deltaTime, inputToUpdate.directionalUpState, directionalUpDown);
        UpdateButtonState(deltaTime, inputToUpdate.directionalDownState, directionalDownDown);
        UpdateButtonState(deltaTime, inputToUpdate.directionalLeftState, directionalLeftDown);
        UpdateButtonState(deltaTime, inputToUpdate.directionalRightState, directionalRightDown);
        UpdateButtonState(deltaTime, inputToUpdate.diagonalRightUpState, directionalRightUpDown);
        UpdateButtonState(deltaTime, inputToUpdate.diagonalRightDownState, directionalRightDownDown);
        UpdateButtonState(deltaTime, inputToUpdate.diagonalLeftUpState, directionalLeftUpDown);
        UpdateButtonState(deltaTime, inputToUpdate.diagonalLeftDownState, directionalLeftDownDown);
    }

    /// <summary>
    /// At a steady deltaTime of 0.07, held frame 1 gives InitialPress with timer 0 and frame 2
    /// ShortHold (0.07). Frame 3 gives StartMediumHold (0.14 &gt; 0.1), frame 4 MediumHold (0.21)
    /// and frame 10 LongHold (0.63 &gt; 0.6). InitialPress becomes ShortHold on the next held frame
    /// whatever the timer, so MediumHold comes no earlier than the fourth held frame.
    /// </summary>
    private static void UpdateButtonState(float deltaTime, InputDto.InputState buttonState, bool buttonDown)
    {
        if (buttonDown)
        {
            if (buttonState.buttonState == InputDto.InputButtonState.Unpressed ||
                buttonState.buttonState == InputDto.InputButtonState.ShortHoldRelease)
            {
                buttonState.buttonState = InputDto.InputButtonState.InitialPress;
                buttonState.buttonTimer = 0;
            }
            else
            {
                // The timer keeps growing on every held frame, including those after LongHold is
                // reached.
                buttonState.buttonTimer += deltaTime;
                if (buttonState.buttonState == InputDto.InputButtonState.InitialPress)
                {
                    buttonState.buttonState = InputDto.InputButtonState.ShortHold;
                }
                else if (buttonState.buttonState == InputDto.InputButtonState.ShortHold)
                {
                    if (buttonState.buttonTimer > secondsForMediumHold)
                    {
                        buttonState.buttonState = InputDto.InputButtonState.StartMediumHold;
                    }
                }
                else if (buttonState.buttonState == InputDto.InputButtonState.StartMediumHold)
                {
                    buttonState.buttonState = InputDto.InputButtonState.MediumHold;
                }
                else if (buttonState.buttonState == InputDto.InputButtonState.MediumHold
                         && buttonState.buttonTimer > secondsForLongHold)
                {
                    buttonState.buttonState = InputDto.InputButtonState.LongHold;
                }
            }
        }
        else
        {
            // Releasing during InitialPress or ShortHold gives ShortHoldRelease, during either
            // medium state MediumHoldRelease, and during LongHold LongHoldRelease. Each release
            // state lasts one frame, since the next unheld frame falls through to Unpressed.
            if (buttonState.buttonState == InputDto.InputButtonState.ShortHold ||
                buttonState.buttonState == InputDto.InputButtonState.InitialPress)
            {
                buttonState.buttonState = InputDto.InputButtonState.ShortHoldRelease;
            }
            else if (buttonState.buttonState == InputDto.InputButtonState.MediumHold ||
                     buttonState.buttonState == InputDto.InputButtonState.StartMediumHold)
            {
                buttonState.buttonState = InputDto.InputButtonState.MediumHoldRelease;
            }
            else if (buttonState.buttonState == InputDto.InputButtonState.LongHold)
            {
                buttonState.buttonState = InputDto.InputButtonState.LongHoldRelease;
            }
            else
            {
                buttonState.buttonState = InputDto.InputButtonState.Unpressed;
            }
        }
    }

    private static bool DiagonalPressed(float axis1, float axis2)
    {
        // Both values must exceed 0.2; callers negate components to test other quadrants, e.g.
        // stick (-0.3, 0.4) is passed as (0.3, 0.4) and counts as left-up.
        return axis1 > 0.2f && axis2 > 0.2f;
    }

    /// <summary>
    /// Calling this again replaces the shared DTO, resets every button to Unpressed and the scheme
    /// to mouse; references to the old DTO stop updating.
    /// </summary>
    public static void SetUpInput()
    {
        player = ReInput.players.GetPlayer(0);
        input = new InputDto
        {
            inputType = InputDto.InputType.Mouse,
            selectState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            altSelectState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            backState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            leftStickInput = new Vector2(),
            leftShoulderState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            rightShoulderState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            pauseState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            leftTriggerState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            rightTriggerState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            triangleState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            dPadUpState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            dPadDownState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            dPadLeftState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            dPadRightState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            directionalUpState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            directionalDownState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            directionalLeftState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            directionalRightState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            diagonalRightUpState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            diagonalRightDownState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            diagonalLeftDownState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            diagonalLeftUpState = new InputDto.InputState()
            {
                buttonState = InputDto.InputButtonState.Unpressed,
                buttonTimer = 0
            },
            scrollInput = 0
        };
    }
}
