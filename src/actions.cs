/*
 * Builds one player's set of controls: four buttons, and eight directional actions folded into the
 * Move and Look axes. The constructor only creates the actions. bindKeyboard and bindController
 * then attach default keys or pad controls, and calling both makes either input work.
 */
using InControl;

/// <summary>
/// One player's controls: cast, skip the turn, pause, turn the spell wheel, and walk and look on two axes.
/// </summary>
public class actions : PlayerActionSet {
	public PlayerAction Cast;
	public PlayerAction Skip;
	public PlayerAction Pause;
	public PlayerAction Wheel;
	public PlayerTwoAxisAction Move;
	public PlayerTwoAxisAction Look;
	/// <summary>
	/// These directional actions are reachable only through Move and Look.
	/// </summary>
	private PlayerAction left, right, back, forward;
	private PlayerAction lookLeft, lookRight, lookDown, lookUp;

	public actions() {
		Cast = CreatePlayerAction("Cast");
		Skip = CreatePlayerAction("Skip");
		Pause = CreatePlayerAction("Pause");
		Wheel = CreatePlayerAction("Wheel");
		left = CreatePlayerAction("Move Left");
		right = CreatePlayerAction("Move Right");
		back = CreatePlayerAction("Move Back");
		forward = CreatePlayerAction("Move Forward");
		lookLeft = CreatePlayerAction("Look Left");
		lookRight = CreatePlayerAction("Look Right");
		lookDown = CreatePlayerAction("Look Down");
		lookUp = CreatePlayerAction("Look Up");
		// Arguments run negative X, positive X, negative Y, positive Y. So Move.X is right minus
		// left, and Move.Y is forward minus back: holding W and D gives (1, 1).
		Move = CreateTwoAxisPlayerAction(left, right, back, forward);
		Look = CreateTwoAxisPlayerAction(lookLeft, lookRight, lookDown, lookUp);
	}

	public void bindKeyboard() {
		Cast.AddDefaultBinding(Key.Space);
		Skip.AddDefaultBinding(Key.Tab);
		Pause.AddDefaultBinding(Key.Escape);
		Wheel.AddDefaultBinding(Key.Q);
		left.AddDefaultBinding(Key.A);
		right.AddDefaultBinding(Key.D);
		back.AddDefaultBinding(Key.S);
		forward.AddDefaultBinding(Key.W);
		lookLeft.AddDefaultBinding(Key.LeftArrow);
		lookRight.AddDefaultBinding(Key.RightArrow);
		lookDown.AddDefaultBinding(Key.DownArrow);
		lookUp.AddDefaultBinding(Key.UpArrow);
	}

	/// <summary>
	/// Which pad these controls are read from depends on the set's Device; a null Device listens to
	/// every pad.
	/// </summary>
	public void bindController() {
		Cast.AddDefaultBinding(InputControlType.Action1);
		Skip.AddDefaultBinding(InputControlType.Action4);
		Pause.AddDefaultBinding(InputControlType.Command);
		Wheel.AddDefaultBinding(InputControlType.Action3);
		left.AddDefaultBinding(InputControlType.LeftStickLeft);
		right.AddDefaultBinding(InputControlType.LeftStickRight);
		back.AddDefaultBinding(InputControlType.LeftStickDown);
		forward.AddDefaultBinding(InputControlType.LeftStickUp);
		lookLeft.AddDefaultBinding(InputControlType.RightStickLeft);
		lookRight.AddDefaultBinding(InputControlType.RightStickRight);
		lookDown.AddDefaultBinding(InputControlType.RightStickDown);
		lookUp.AddDefaultBinding(InputControlType.RightStickUp);
	}
}
