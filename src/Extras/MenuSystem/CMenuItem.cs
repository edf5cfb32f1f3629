/*
 * A menu entry that draws a tinted backing strip, an optional icon and a localized text canvas,
 * and animates a vertical bounce offset stepped by Update each frame. The owning menu system and
 * layer come in through write-only setters and must be set before RefreshText or Draw, since both
 * dereference them. HiddenTimer delays the item's appearance; when it runs out the item pops
 * upward and falls back to rest under a constant acceleration. ExitTimer counts down to exactly
 * zero, after which Draw shows nothing and Exited reports true. The volume subclass turns held
 * left/right input into one-step changes of a 0–10 setting in CRuntimeState and draws ten bar
 * sprites for it.
 */
using System.Text;
using DALRIREN.Audio;
using DALRIREN.Core;
using DALRIREN.GameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.Extras.MenuSystem
{
	#region Menu Item

	class CMenuItem
	{
		public string ID
		{
			get { return m_ID; }
		}

		public CMenuSystem MenuSystem
		{
			set { m_System = value; }
		}

		public CMenuLayer MenuLayer
		{
			set { m_Layer = value; }
		}

		public float HiddenTimer
		{
			get { return m_HiddenTimer; }
			set { m_HiddenTimer = value; }
		}

		public float ExitTimer
		{
			get { return m_ExitTimer; }
			set { m_ExitTimer = value; }
		}

		/// <summary>
		/// An icon index of -1 means no icon is drawn.
		/// </summary>
		public CMenuItem(int textID, string ID)
		{
			Construct(textID, ID, -1);
		}

		public CMenuItem(int textID, string ID, int iconIndex)
		{
			Construct(textID, ID, iconIndex);
		}

		/// <summary>
		/// HiddenTimer is not set here, so it keeps its default of 0 and the item is visible at
		/// once unless a caller sets a delay; ExitTimer starts at -1, meaning not exiting.
		/// </summary>
		private void Construct(int textID, string ID, int iconIndex)
		{
			m_ID = ID;

			m_TextID = textID;
			m_TextTimer = 0.0f;

            m_IconIndex = iconIndex;

            m_Selected = false;
			m_Chosen = false;

			m_YOffset = 0.0f;
			m_YOffsetV = 0.0f;

            m_ExitTimer = -1.0f;
		}

		public virtual void RefreshText()
		{
            // Draw uses m_Canvas unconditionally, so this must run after MenuSystem is set and
            // before the first Draw.
            m_Canvas = new CCanvas(500, 128, CLanguage.Instance.GetString(m_TextID), m_System.Font);
		}

		public virtual void Update(float elapsedTime, bool selected)
		{
            // just selected now dude
            if (selected && !m_Selected)
            {
                // An item that just became selected jumps up at 360 px/s; with the 6000 px/s² pull
                // below it peaks after 0.06 s about 10.8 px up and lands after 0.12 s.
                m_YOffset = 0;
                m_YOffsetV = -6 * 60;
            }

            m_Selected = selected;

            // smooth bounce
            if (m_HiddenTimer > 0.0f)
            {
                // A selected item that is still hidden waits at most 0.1 s more before appearing.
                if (m_HiddenTimer > 0.1f && m_Selected)
                {
                    m_HiddenTimer = 0.1f;
                }

                m_HiddenTimer -= elapsedTime;
                
                if (m_HiddenTimer <= 0.0f)
                {
                    m_HiddenTimer = 0.0f;

                    // On appearing, the item pops up at 240 px/s instead of snapping into place.
                    m_YOffsetV = -4 * 60;
                }
            }
            else
            {
                // Offset is integrated before velocity, and the bounce is only simulated while the
                // item is visible.
                m_YOffset += m_YOffsetV * elapsedTime;
                m_YOffsetV += 100 * 60 * elapsedTime;

                // Offsets are negative while in the air, so a positive value means it has landed;
                // clamping both values stops the bounce.
                if (m_YOffset > 0.0f)
                {
                    m_YOffset = 0.0f;
                    m_YOffsetV = 0.0f;
                }

                m_TextTimer += elapsedTime;
            }

            // Only a positive timer counts down, and it stops at exactly 0, so the -1 default
            // never reaches the exited state.
            if (m_ExitTimer > 0.0f)
            {
                m_ExitTimer -= elapsedTime;

                if (m_ExitTimer <= 0.0f)
                {
                    m_ExitTimer = 0.0f;
                }
            }
		}

		public virtual void Draw(float x, float y)
		{
            if (m_HiddenTimer > 0.0f)
            {
                return;
            }

            // Exactly 0 is the exited state set by Update.
            if (m_ExitTimer == 0.0f)
            {
                return;
            }

            // Tint priority: chosen is white, otherwise selected is light pink, otherwise red.
            C2DRenderer.DrawSprite(m_System.BackingTexture, x - 256, y + m_YOffset, 0, 512, 128, m_Chosen ? Color.White : (m_Selected) ? Color.LightPink : Color.Red);

            // Icons are drawn only for items on the topmost layer, the one whose index is
            // LayerCount() - 1.
            if (m_IconIndex != -1 && m_Layer.LayerIndex == m_System.LayerCount() - 1)
            {
                C2DRenderer.DrawSprite(m_System.IconsTexture, x + 260, y + m_YOffset, m_IconIndex, 128, 128, Color.White);
            }
            
            m_Canvas.Draw((int)(x - 250.0f), (int)(y + m_YOffset) + 3, 0.95f);
		}

        /// <summary>
        /// Being chosen cancels any hide delay and starts the largest jump, 600 px/s upward;
        /// returning true accepts the choice, which subclasses can refuse.
        /// </summary>
        internal virtual bool Chosen()
        {
            m_HiddenTimer = 0.0f;
            
            m_YOffset = 0;
            m_YOffsetV = -10 * 60;

            m_Chosen = true;

            return true;
        }

        internal void NotChosen()
        {
            m_Chosen = false;
        }

        internal bool Exited()
        {
            return m_ExitTimer == 0.0f;
        }

		/// <summary>
		/// Height and gap, in pixels, that a layout can use to stack items; the base item draws its
		/// backing 128 px tall.
		/// </summary>
		public virtual int YSize()
		{
			return 128;                
		}

		public virtual int YSpacing()
		{
			return 24;
		}

		/// <summary>
		/// Default capabilities: selectable and movable but not changeable; subclasses override
		/// these.
		/// </summary>
		internal virtual bool IsSelectable()
		{
			return true;
		}

        internal virtual bool IsChangeable()
        {
            return false;
        }

        internal virtual bool IsMovable()
        {
            return true;
        }

		protected string m_ID;

		protected int m_TextID;
		protected float m_TextTimer;

        protected int m_IconIndex;

        protected bool m_Selected;
		protected bool m_Chosen;

		protected float m_YOffset;
		protected float m_YOffsetV;

		protected CMenuSystem m_System;
        protected CMenuLayer m_Layer;

		protected float m_HiddenTimer;
        protected float m_ExitTimer;

		protected CCanvas m_Canvas;
	}

	#endregion

    #region VolumeItem

    /// <summary>
    /// A slider item for one of the CRuntimeState volume slots, adjusted with left/right rather
    /// than chosen.
    /// </summary>
    class CMenuItemVolume : CMenuItem
    {
        public CMenuItemVolume(int textID, int volumeIndex) : base(textID, "")
        {
            m_VolumeIndex = volumeIndex;

            // Each frame the left/right held state is fed to this helper, which reports when a
            // Decrease or Increase step should be applied.
            m_RepeatInput = new CRepeatInput(0.35f, 0.1f);
        }

        public CMenuItemVolume(int textID, int volumeIndex, int iconIndex) : base(textID, "", iconIndex)
        {
            m_VolumeIndex = volumeIndex;

            m_RepeatInput = new CRepeatInput(0.35f, 0.1f);
        }

        /// <summary>
        /// Returning false refuses the choice, so the chosen jump in the base class never plays for
        /// this item.
        /// </summary>
        internal override bool Chosen()
        {
            return false;
        }

        public override void Update(float elapsedTime, bool selected)
        {
            base.Update(elapsedTime, selected);

            // Input is read only while selected, after the base has updated m_Selected for this
            // frame.
            if (m_Selected)
            {
                CRepeatInput.ERepeatState repeatState = m_RepeatInput.Update(elapsedTime, CInput.Instance.PlayerState.left.down, CInput.Instance.PlayerState.right.down);

                bool changed = false;

                if (repeatState == CRepeatInput.ERepeatState.Decrease)
                {
                    // Steps stop at the 0 and 10 limits, and changed stays false there, so no beep
                    // or rumble plays at a limit.
                    if (CRuntimeState.Data.Volumes[m_VolumeIndex] > 0)
                    {
                        CRuntimeState.SetVolume(m_VolumeIndex, CRuntimeState.Data.Volumes[m_VolumeIndex] - 1);

                        changed = true;
                    }
                }
                else if (repeatState == CRepeatInput.ERepeatState.Increase)
                {
                    if (CRuntimeState.Data.Volumes[m_VolumeIndex] < 10)
                    {
                        CRuntimeState.SetVolume(m_VolumeIndex, CRuntimeState.Data.Volumes[m_VolumeIndex] + 1);

                        changed = true;
                    }
                }

                if (changed)
                {
                    // shakey rumble for sfx volume level (otherwise if the rumble volume level is 0, they have no way of knowing how strong the rumble is)
                    if (m_VolumeIndex == 2)
                    {
                        CInput.Instance.AddVibration(1, 1, 0.1f);
                    }

                    CAudio.Instance.PlaySound(m_System.Beep1Sound);
                }
            }
        }

        public override void Draw(float x, float y)
        {
            if (m_HiddenTimer > 0.0f)
            {
                return;
            }

            if (m_ExitTimer == 0.0f)
            {
                return;
            }

            C2DRenderer.DrawSprite(m_System.BackingTexture, x - 256, y + m_YOffset, 0, 512, 128, m_Chosen ? Color.White : (m_Selected) ? Color.LightPink : Color.Red);

            // The text canvas is cut to 80 px so it leaves room for the bar row drawn 80 px down.
            m_Canvas.SetHeight(80);
            m_Canvas.Draw((int)(x - 250.0f), (int)(y + m_YOffset) + 3, 0.95f);

            // Ten 32 px bars span x-160 to x+160; frame 0 marks a filled bar, so a volume of 7
            // fills bars 0–6 and leaves 7–9 empty.
            for (int barIndex = 0; barIndex < 10; barIndex++)
            {
                C2DRenderer.DrawSprite(m_System.VolumeTexture, x - 160.0f + barIndex * 32, y + m_YOffset + 80, (barIndex < CRuntimeState.Data.Volumes[m_VolumeIndex]) ? 0 : 1, 32, 32, false);
            }

            if (m_IconIndex != -1 && m_Layer.LayerIndex == m_System.LayerCount() - 1)
            {
                C2DRenderer.DrawSprite(m_System.IconsTexture, x + 260, y + m_YOffset, m_IconIndex, 128, 128, Color.White);
            }
        }


        internal override bool IsSelectable()
        {
            return false;
        }

        internal override bool IsChangeable()
        {
            return true;
        }


        int m_VolumeIndex;

        CRepeatInput m_RepeatInput;
    }

    #endregion
}
