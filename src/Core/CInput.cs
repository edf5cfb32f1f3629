/*
 * Polls the mouse, the keyboard and four gamepads on each Update call and turns them into button
 * states that record both a new press and a held button, which the rest of the game reads through
 * the static Instance. Pad 0 also takes the keyboard, so a keyboard player and the first pad share
 * one CInputState, while pads 1 to 3 read only their own gamepad. Each pad keeps a few timed
 * rumble requests; Update sums them, clamps and scales the total, sends it to the hardware and
 * counts the requests down. After AssignActiveController picks a pad, PlayerState, AddVibration
 * and ApplyReplayInput all act on that pad. Replay input must be applied after Update in a frame,
 * or Update overwrites it.
 */
#region Using directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using Microsoft.Xna;
using DALRIREN.GameState;
#endregion

namespace DALRIREN.Core
{
    public class CInput 
    {
        // Static variables
        public static CInput Instance;
        /// <summary>
        /// Number of rumble slots per pad. Each CInputState sizes its vibration array from this
        /// value when it is built, and Update and AddVibration loop up to it.
        /// </summary>
        protected static int s_maxVibrations = 4;

        // Members
        public Vector2 mousePosition;
        /// <summary>
        /// Mouse buttons use the same hit and down tracking as pad and keyboard buttons.
        /// </summary>
        public CButtonState leftMouse;
        public CButtonState rightMouse;
        /// <summary>
        /// Index of the chosen pad, or -1 until AssignActiveController finds a pad whose jump was
        /// hit.
        /// </summary>
        public int ActiveController { get { return activeController; } }
        /// <summary>
        /// Before a pad is chosen this falls back to pad 0, so menus still respond to the keyboard
        /// and the first pad.
        /// </summary>
        public CInputState PlayerState { get {
            if (activeController == -1)
            return playerStates[0]; 
            else return playerStates[activeController]; } }
        /// <summary>
        /// One state for each Keys value from 0 to 255, indexed by the key's integer value; KeyHit
        /// and KeyDown read from it.
        /// </summary>
        public CButtonState[] keys = new CButtonState[256];
        protected CInputState[] playerStates = new CInputState[4];
        /// <summary>
        /// -1 means no pad has been chosen yet; AddVibration and ApplyReplayInput do nothing while
        /// it is -1.
        /// </summary>
        private int activeController = -1;

        // Button State class
        public class CButtonState
        {
            /// <summary>
            /// True only on the first Update in which the button is down; down stays true for as
            /// long as the button is held.
            /// </summary>
            public bool hit;
            public bool down;
            public CButtonState()
            {
                hit = false;
                down = false;
            }
            public void Clear()
            {
                hit = false;
                down = false;
            }
        }
        /// <summary>
        /// A single timed rumble request. While active, Update adds its motor strengths into the
        /// pad's total, and it clears active once timeRemaining runs out.
        /// </summary>
        public class CVibration
        {
            public bool active;
            public float rightMotor;
            public float leftMotor;
            /// <summary>
            /// Counted down by the elapsedTime passed to Update, so it uses the same time unit.
            /// </summary>
            public float timeRemaining;

            public CVibration()
            {
                active = false;
            }
        }
        /// <summary>
        /// Logical buttons and left-stick values for one pad, together with its rumble slots and
        /// whether the pad reported itself connected.
        /// </summary>
        public class CInputState
        {
            public PlayerIndex playerIndex;
            public float moveX;
            public float moveY;
            public CButtonState up;
            public CButtonState down;
            public CButtonState left;
            public CButtonState right;
            public CButtonState jump;
            public CButtonState reset;
            public CButtonState read;
            public CButtonState pause;
            public CButtonState rollLeft;
            public CButtonState rollRight;
            public CButtonState prev;
            public CButtonState next;
            public bool connected;

            public CVibration[] vibrations;


            public CInputState()
            {
                up = new CButtonState();
                down = new CButtonState();
                left = new CButtonState();
                right = new CButtonState();
                jump = new CButtonState();
                reset = new CButtonState();
                read = new CButtonState();
                pause = new CButtonState();
                rollLeft = new CButtonState();
                rollRight = new CButtonState();
                prev = new CButtonState();
                next = new CButtonState();

                vibrations = new CVibration[s_maxVibrations];

                for (int i = 0; i < s_maxVibrations; i++)
                {
                    vibrations[i] = new CVibration();
                }

                moveX = 0.0f;
                moveY = 0.0f;
            }

            /// <summary>
            /// Resets only the button states; stick values, the connection flag and the rumble
            /// slots are left as they are.
            /// </summary>
            internal void Clear()
            {
                up.Clear();
                down.Clear();
                left.Clear();
                right.Clear();
                jump.Clear();
                reset.Clear();
                read.Clear();
                pause.Clear();
                rollLeft.Clear();
                rollRight.Clear();
                prev.Clear();
                next.Clear();
            }
        }
        // Functions

        /// <summary>
        /// Constructor.
        /// </summary>
        public CInput()
        {
            // The most recently constructed CInput becomes the shared instance that the game
            // states read.
            Instance = this;
            // Set up controllers
            playerStates = new CInputState[4];
            for (int i = 0; i < 4; i++)
            {
                playerStates[i] = new CInputState();
            }

            // Enumerate controllers
            playerStates[0].playerIndex = PlayerIndex.One;
            playerStates[1].playerIndex = PlayerIndex.Two;
            playerStates[2].playerIndex = PlayerIndex.Three;
            playerStates[3].playerIndex = PlayerIndex.Four;

            // Set up keys
            keys = new CButtonState[256];
            // Every slot is filled, so KeyHit and KeyDown can index any cast key without a null
            // check.
            for (int i = 0; i < 256; i++)
            {
                keys[i] = new CButtonState();
            }

            // Clear keys
            for (int i = 0; i < 256; i++)
            {
                keys[i].hit = keys[i].down = false;
            }

            // Create mouse
            leftMouse = new CButtonState();
            rightMouse = new CButtonState();
        }

        /// <summary>
        /// Update all controls
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Update Mouse
            mousePosition.X = Mouse.GetState().X;
            // The position is read fresh on every Update, in the coordinates the Mouse API
            // reports, with no transform applied.
            mousePosition.Y = Mouse.GetState().Y;

            // Pressed maps to true, so a click shows hit for exactly one Update and down while it
            // is held.
            UpdateButtonState(ref leftMouse, Mouse.GetState().LeftButton == ButtonState.Pressed);
            UpdateButtonState(ref rightMouse, Mouse.GetState().RightButton == ButtonState.Pressed);

            // Process controllers
            for (int i = 0; i < 4; i++)
            {
                // Get data
                GamePadState padState = GamePad.GetState(playerStates[i].playerIndex,GamePadDeadZone.Circular);
                // The stick values come from the circular dead-zone read above, so small drift
                // reads as zero.
                playerStates[i].moveX = padState.ThumbSticks.Left.X;
                playerStates[i].moveY = padState.ThumbSticks.Left.Y;

                // Only pad 0 also listens to the keyboard; pads 1 to 3 take the else branch and
                // use gamepad input alone.
                if (i == 0)
                {
                    // Held arrow or numpad keys override the stick with full deflection. Down is
                    // checked after Up and Right after Left, so holding both keys of a pair gives
                    // -1 for Y and +1 for X.
                    if (Keyboard.GetState().IsKeyDown(Keys.Up) || Keyboard.GetState().IsKeyDown(Keys.NumPad8))
                        playerStates[i].moveY = 1.0f;
                    if (Keyboard.GetState().IsKeyDown(Keys.Down) || Keyboard.GetState().IsKeyDown(Keys.NumPad5))
                        playerStates[i].moveY = -1.0f;

                    if (Keyboard.GetState().IsKeyDown(Keys.Left) || Keyboard.GetState().IsKeyDown(Keys.NumPad4))
                        playerStates[i].moveX = -1.0f;
                    if (Keyboard.GetState().IsKeyDown(Keys.Right) || Keyboard.GetState().IsKeyDown(Keys.NumPad6))
                        playerStates[i].moveX = 1.0f;

                    // Buttons                    
                    UpdateButtonState(ref playerStates[i].jump, ((padState.Buttons.A == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Z)) ||
                           (Keyboard.GetState().IsKeyDown(Keys.N)) || (Keyboard.GetState().IsKeyDown(Keys.Space))));

                    // Each button below ORs the pad control with one or more keys, so either
                    // device can press it, and hit fires only when the combined signal goes from
                    // up to down.
                    UpdateButtonState(ref playerStates[i].reset, ((padState.Buttons.B == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.C)) ||
                           (Keyboard.GetState().IsKeyDown(Keys.OemComma))));

                    UpdateButtonState(ref playerStates[i].read, ((padState.Buttons.X == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.X)) ||
                           (Keyboard.GetState().IsKeyDown(Keys.OemPeriod))));

                    // Triggers count as pressed above 0.15, so even a light pull rolls.
                    UpdateButtonState(ref playerStates[i].rollLeft, padState.Buttons.LeftShoulder == ButtonState.Pressed ||
                           (padState.Triggers.Left > 0.15f) ||
                           Keyboard.GetState().IsKeyDown(Keys.A) || Keyboard.GetState().IsKeyDown(Keys.D) || Keyboard.GetState().IsKeyDown(Keys.G) || Keyboard.GetState().IsKeyDown(Keys.B) || Keyboard.GetState().IsKeyDown(Keys.NumPad7));
                    UpdateButtonState(ref playerStates[i].rollRight, padState.Buttons.RightShoulder == ButtonState.Pressed ||
                           (padState.Triggers.Right > 0.15f) ||
                           Keyboard.GetState().IsKeyDown(Keys.S) || Keyboard.GetState().IsKeyDown(Keys.F) || Keyboard.GetState().IsKeyDown(Keys.H) || Keyboard.GetState().IsKeyDown(Keys.M) || Keyboard.GetState().IsKeyDown(Keys.NumPad9));

                    // Directions become digital once the stick passes half deflection: moveY 0.6
                    // sets up, but 0.4 does not. The arrow-key override above has already pushed
                    // moveY to 1.
                    UpdateButtonState(ref playerStates[i].up, playerStates[i].moveY > 0.5f ||
                           (Keyboard.GetState().IsKeyDown(Keys.Up)) || (Keyboard.GetState().IsKeyDown(Keys.NumPad8)) || padState.DPad.Up == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].down, playerStates[i].moveY < -0.5f ||
                           (Keyboard.GetState().IsKeyDown(Keys.Down)) || (Keyboard.GetState().IsKeyDown(Keys.NumPad5)) || padState.DPad.Down == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].left, playerStates[i].moveX < -0.5f ||
                           (Keyboard.GetState().IsKeyDown(Keys.Left)) || (Keyboard.GetState().IsKeyDown(Keys.NumPad4)) || padState.DPad.Left == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].right, playerStates[i].moveX > 0.5f ||
                           (Keyboard.GetState().IsKeyDown(Keys.Right)) || (Keyboard.GetState().IsKeyDown(Keys.NumPad6)) || padState.DPad.Right == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].pause, padState.Buttons.Start == ButtonState.Pressed || (Keyboard.GetState().IsKeyDown(Keys.Enter) || Keyboard.GetState().IsKeyDown(Keys.Escape)));
                    // Prev and next come from flicking the right stick sideways past half
                    // deflection, or from O and P on the keyboard.
                    UpdateButtonState(ref playerStates[i].prev, padState.ThumbSticks.Right.X < -0.5f || Keyboard.GetState().IsKeyDown(Keys.O));
                    UpdateButtonState(ref playerStates[i].next, padState.ThumbSticks.Right.X > 0.5f || Keyboard.GetState().IsKeyDown(Keys.P));
                }
                else
                {
                    // Buttons                    
                    UpdateButtonState(ref playerStates[i].jump, (padState.Buttons.A == ButtonState.Pressed));
                    // Same mapping as pad 0, without any keyboard alternatives.
                    UpdateButtonState(ref playerStates[i].reset, (padState.Buttons.B == ButtonState.Pressed));
                    UpdateButtonState(ref playerStates[i].read, (padState.Buttons.X == ButtonState.Pressed));

                    UpdateButtonState(ref playerStates[i].rollLeft, padState.Buttons.LeftShoulder == ButtonState.Pressed ||
                           (padState.Triggers.Left > 0.15f));
                    UpdateButtonState(ref playerStates[i].rollRight, padState.Buttons.RightShoulder == ButtonState.Pressed ||
                           (padState.Triggers.Right > 0.15f));

                    UpdateButtonState(ref playerStates[i].up, playerStates[i].moveY > 0.5f || padState.DPad.Up == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].down, playerStates[i].moveY < -0.5f || padState.DPad.Down == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].left, playerStates[i].moveX < -0.5f || padState.DPad.Left == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].right, playerStates[i].moveX > 0.5f || padState.DPad.Right == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].pause, padState.Buttons.Start == ButtonState.Pressed);
                    UpdateButtonState(ref playerStates[i].prev, (padState.ThumbSticks.Right.X < -0.5f));
                    UpdateButtonState(ref playerStates[i].next, (padState.ThumbSticks.Right.X > 0.5f));
                }
                // Recorded for every pad on each Update, whether or not a pad has been chosen.
                playerStates[i].connected = padState.IsConnected;

                // Vibrations
                float leftMotor = 0.0f;
                // The strengths of all active rumble slots are summed; for example, 0.5 plus 0.7
                // gives 1.2, which the clamp below cuts to 1.0.
                float rightMotor = 0.0f;
                for (int j = 0; j < s_maxVibrations; j++)
                {
                    if (playerStates[i].vibrations[j].active)
                    {
                        leftMotor += playerStates[i].vibrations[j].leftMotor;
                        rightMotor += playerStates[i].vibrations[j].rightMotor;

                        // A slot still contributes during the Update in which it runs out, and is
                        // free for AddVibration afterwards.
                        playerStates[i].vibrations[j].timeRemaining -= elapsedTime;
                        if (playerStates[i].vibrations[j].timeRemaining <= 0.0f)
                            playerStates[i].vibrations[j].active = false;
                    }
                }
                // The third entry of the runtime volume settings is divided by ten and multiplies
                // both motors, so a setting of 10 keeps full strength and 5 halves it.
                float vibrationModifier = CRuntimeState.Data.Volumes[2] / 10.0f;

                if (leftMotor > 1.0f)
                    leftMotor = 1.0f;
                if (rightMotor > 1.0f)
                    rightMotor = 1.0f;

                // In replay mode the motors are forced off, although the slot timers above still
                // count down.
                if (CRuntimeState.ReplayMode) GamePad.SetVibration(playerStates[i].playerIndex, 0.0f, 0.0f);
				else GamePad.SetVibration(playerStates[i].playerIndex, leftMotor * vibrationModifier, rightMotor * vibrationModifier);
            }

            // Process keys
            // Process keyboard
            KeyboardState keyState = Keyboard.GetState();
            // Every key code from 0 to 255 is updated from one keyboard snapshot, whether or not
            // the game binds it.
            for (int i = 0; i < 256; i++)
            {
                UpdateButtonState(ref keys[i], keyState.IsKeyDown((Keys)i));
            }            
        }

        /// <summary>
        /// Update a button state
        /// </summary>
        protected void UpdateButtonState(ref CButtonState state, bool buttonDown)
        {
            // Pressing while down is already true means the button is held, so hit drops to false;
            // releasing clears both. For example, down on frames 1 and 2 and up on frame 3 gives
            // hit true, false, false and down true, true, false.
            if (buttonDown)
            {
                if (!state.down) state.hit = true; else state.hit = false;
                state.down = true;
            }
            else
            {
                state.hit = false;
                state.down = false;
            }            
        }

        public void AddVibration(float heavyMotor,float fastMotor,float length)
        {
            // Rumble goes only to the chosen pad; before one is chosen, the call is ignored.
            if (activeController == -1)
                return;

            // Takes the first free slot; when all slots are busy, the request is dropped rather
            // than replacing one.
            for (int i = 0; i < s_maxVibrations; i++)
            {
                if (!playerStates[activeController].vibrations[i].active)
                {
                    playerStates[activeController].vibrations[i].active = true;
                    playerStates[activeController].vibrations[i].leftMotor = heavyMotor;
                    playerStates[activeController].vibrations[i].rightMotor = fastMotor;
                    playerStates[activeController].vibrations[i].timeRemaining = length;
                    return;
                }
            }            
        }

        public bool KeyHit(Keys key)
        {
            // The Keys value is used directly as the index, so it must lie between 0 and 255.
            return keys[(int)key].hit;
        }

        public bool KeyDown(Keys key)
        {
            return keys[(int)key].down;
        }

        internal bool AnyAButtonHit()
        {
            // Jump on pad 0 includes Z, N and Space, so the keyboard counts here too.
            return playerStates[0].jump.hit || playerStates[1].jump.hit || playerStates[2].jump.hit || playerStates[3].jump.hit;
        }

        internal bool AssignActiveController()
        {
            // Pads are checked in index order, so if two pads hit jump in the same Update, the
            // lower index wins.
            for (int i = 0; i < 4; i++)
            {
                if (playerStates[i].jump.hit)
                {
                    activeController = i;
                    return true;
                }
            }
            return false;
        }

        internal bool ApplyReplayInput(bool JumpHit, bool JumpDown, bool ResetHit, bool ResetDown, bool LeftDown, bool RightDown, bool DownDown, bool UpDown, bool RollLeftHit, bool RollLeftDown, bool RollRightHit, bool RollRightDown)
        {
            // Returns false and changes nothing when no pad has been chosen.
            if (activeController == -1) return false;
            // Writes straight into the chosen pad's buttons, replacing what Update read from the
            // devices this frame.
            CInputState state = playerStates[activeController];
            state.jump.hit = JumpHit;
            state.jump.down = JumpDown;
            state.reset.hit = ResetHit;
            state.reset.down = ResetDown;
            state.left.down = LeftDown;
            state.right.down = RightDown;
            state.down.down = DownDown;
            state.up.down = UpDown;
            state.rollLeft.hit = RollLeftHit;
            state.rollLeft.down = RollLeftDown;
            state.rollRight.hit = RollRightHit;
            state.rollRight.down = RollRightDown;
            // Read is forced off and the pad is marked connected, so replay playback does not
            // depend on the live device.
            state.read.hit = state.read.down = false;

            state.connected = true;

            // Any pending rumble is cancelled while replay input drives the pad.
            for (int i = 0; i < s_maxVibrations; i++)
            {
                state.vibrations[i].active = false;
            }

            return true;
        }
    }
}
