/*
 * Gives the InControl UI input module on the same object its submit, cancel and move actions,
 * taken from an action set with gamepad and keyboard defaults. The nested set creates four
 * directional actions and combines them into one two-axis Move action. Start builds the set, adds
 * the default bindings, then hands the three actions to the module.
 */
using UnityEngine;
using InControl;
using Roost;


[RequireComponent(typeof(InControlInputModule))]
public class InputModuleActionAdapter : MonoBehaviour
{
    public class InputModuleActions : PlayerActionSet
    {
        public PlayerAction Submit;
        public PlayerAction Cancel;
        public PlayerAction Left;
        public PlayerAction Right;
        public PlayerAction Up;
        public PlayerAction Down;
        public PlayerTwoAxisAction Move;

        public InputModuleActions()
        {
            Submit = CreatePlayerAction("Submit");
            Cancel = CreatePlayerAction("Cancel");
            Left = CreatePlayerAction("Move Left");
            Right = CreatePlayerAction("Move Right");
            Up = CreatePlayerAction("Move Up");
            Down = CreatePlayerAction("Move Down");
            // Arguments go negative X, positive X, negative Y, positive Y, so Left and Down read
            // negative and Right and Up read positive.
            Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
        }
    }
    private void Start()
    {
        InControlInputModule inControlInputModule = GetComponent<InControlInputModule>();
        Roost.Debug.Assert(inControlInputModule != null);

        InputModuleActions actions = new InputModuleActions();
        // Submit answers to the primary face button, Space or Return, and Cancel to the secondary
        // face button or Escape.
        actions.Submit.AddDefaultBinding(InputControlType.Action1);
        actions.Submit.AddDefaultBinding(Key.Space);
        actions.Submit.AddDefaultBinding(Key.Return);
        actions.Cancel.AddDefaultBinding(InputControlType.Action2);
        actions.Cancel.AddDefaultBinding(Key.Escape);
        // Each direction takes the left stick, the D-pad, an arrow key and its WASD key.
        actions.Up.AddDefaultBinding(InputControlType.LeftStickUp);
        actions.Up.AddDefaultBinding(InputControlType.DPadUp);
        actions.Up.AddDefaultBinding(Key.UpArrow);
        actions.Up.AddDefaultBinding(Key.W);
        actions.Down.AddDefaultBinding(InputControlType.LeftStickDown);
        actions.Down.AddDefaultBinding(InputControlType.DPadDown);
        actions.Down.AddDefaultBinding(Key.DownArrow);
        actions.Down.AddDefaultBinding(Key.S);
        actions.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        actions.Left.AddDefaultBinding(InputControlType.DPadLeft);
        actions.Left.AddDefaultBinding(Key.LeftArrow);
        actions.Left.AddDefaultBinding(Key.A);
        actions.Right.AddDefaultBinding(InputControlType.LeftStickRight);
        actions.Right.AddDefaultBinding(InputControlType.DPadRight);
        actions.Right.AddDefaultBinding(Key.RightArrow);
        actions.Right.AddDefaultBinding(Key.D);

        inControlInputModule.SubmitAction = actions.Submit;
        inControlInputModule.CancelAction = actions.Cancel;
        inControlInputModule.MoveAction = actions.Move;
    }
}
