/*
 * Manages one column of menu items with selection, camera scrolling and staggered entry and exit.
 * Items are added with Add, then Finalise sets each item's reveal delay, takes the item size and
 * spacing from the first item and snaps the camera into place. Update runs once per frame: it
 * moves the selection with auto-repeat on up and down, enters Chosen when jump is pressed on an
 * item that accepts it, and starts Exiting on reset when going back is allowed. The owning menu
 * system reads ChosenOptionID or GetChosenOption, then calls NormalState, ClearChosen or Exit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;
using DALRIREN.Audio;

namespace DALRIREN.Extras.MenuSystem
{
    class CMenuLayer
    {
        enum EState
        {
            Normal,
            Chosen,
            Exiting,
            Exited
        }

        public int m_SelectedItem;
        CMenuSystem m_System;
        EState m_State;

        int m_YSpacing = 24;
        int m_YSize = 128;
        float m_CameraY;

        float m_X;
        bool m_CanGoBack;

        /// <summary>
        /// -1 means no title, so no title canvas is built and Draw skips it.
        /// </summary>
        int m_TitleTextID = -1;
        CCanvas m_TitleCanvas;

        int m_LayerIndex;

        CRepeatInput m_RepeatInput;
        float m_Width = 600;

        public List<CMenuItem> m_Items = new List<CMenuItem>();

        public float X { get { return m_X; } }
        public float Width { get { return m_Width; } set { m_Width = value; } }
        public int LayerIndex { get { return m_LayerIndex; } set { m_LayerIndex = value; } }

        public CMenuLayer(float x, bool canGoBack, CMenuSystem system, int titleTextID)
        {
            m_System = system;
            m_X = x;

            m_TitleTextID = titleTextID;
            if (m_TitleTextID != -1)
            {
                m_TitleCanvas = new CCanvas(800, 64, CLanguage.Instance.GetString(m_TitleTextID), m_System.Font);
            }

            m_CanGoBack = canGoBack;

            m_State = EState.Normal;

            m_CameraY = 0;

            m_RepeatInput = new CRepeatInput(0.35F, 0.05F);
            m_RepeatInput.LockOut();
        }
        #region Update
        internal void Update(float elapsedTime, bool allowInput)
        {
            switch (m_State)
            {
                case EState.Normal:
                    if (allowInput)
                    {
                        CRepeatInput.ERepeatState repeatState = m_RepeatInput.Update(elapsedTime, CInput.Instance.PlayerState.up.down, CInput.Instance.PlayerState.down.down);
                        if (IsMovable())
                        {
                            // Selection wraps from the last item to the first and back. Both moves
                            // are skipped while the current item reports that it is not movable.
                            if (repeatState == CRepeatInput.ERepeatState.Increase)
                            {
                                m_SelectedItem++;
                                if (m_SelectedItem >= m_Items.Count)
                                    m_SelectedItem -= m_Items.Count;

                                CAudio.Instance.PlaySound(m_System.Beep1Sound);
                            }
                            if (repeatState == CRepeatInput.ERepeatState.Decrease)
                            {
                                m_SelectedItem--;
                                if (m_SelectedItem < 0)
                                    m_SelectedItem += m_Items.Count;

                                CAudio.Instance.PlaySound(m_System.Beep1Sound);
                            }
                        }

                        // The && calls Chosen() only on a jump press; the item may refuse, and
                        // only when it accepts does the layer leave Normal and stop taking input.
                        if (CInput.Instance.PlayerState.jump.hit && m_Items[m_SelectedItem].Chosen())
                        {
                            m_State = EState.Chosen;
                            CAudio.Instance.PlaySound(m_System.Beep2Sound);
                        }

                        // Reset leaves the layer only when m_CanGoBack is set.
                        if (CInput.Instance.PlayerState.reset.hit && m_CanGoBack)
                        {
                            Exit();
                            CAudio.Instance.PlaySound(m_System.Beep2Sound);
                        }
                    }
                    break;
                case EState.Exiting:
                    // Exiting ends only when every item reports Exited; an empty layer exits on
                    // its next update.
                    bool exited = true;
                    foreach (CMenuItem item in m_Items)
                    {
                        if (!item.Exited())
                            exited = false;
                    }

                    if (exited)
                        m_State = EState.Exited;
                    break;

            }

            // The camera and items update in every state, so item animations keep running after
            // input stops.
            UpdateCamera(elapsedTime);

            //Update all items
            {
                int i = 0;
                foreach (CMenuItem item in m_Items)
                {
                    item.Update(elapsedTime, m_SelectedItem == i);
                    i++;
                }
            }
        }

        /// <summary>
        /// The column is count * (size + spacing) - spacing tall, compared with the visible height
        /// of screen height minus 160. If it fits, the camera takes half the spare room so the
        /// column is centred; e.g. 3 items of 128 with spacing 24 are 432 tall, and on a 720 screen
        /// (560 visible) the camera is +64.
        /// </summary>
        private void UpdateCamera(float elapsedTime)
        {
            if (m_Items.Count * (m_YSpacing + m_YSize) - m_YSpacing <= m_System.ScreenHeight - 160)
            {
                m_CameraY = (m_Items.Count * (m_YSpacing + m_YSize) - m_YSpacing - (m_System.ScreenHeight - 160)) * -0.5F;
                return;
            }

            // Otherwise the target goes from 0 for the first item to minus the overflow for the
            // last, eased by CosLerp on the selection fraction. The camera moves at 16 times its
            // remaining distance per second, at least 512, and is clamped so it never overshoots.
            float target = CToolbox.CosLerp(0,
                -(m_Items.Count * (m_YSpacing + m_YSize) - m_YSpacing - (m_System.ScreenHeight - 160)),
                m_SelectedItem / (m_Items.Count - 1f), 0.2F);

            float speed = Math.Abs(m_CameraY - target) * 16;
            if (speed < 32 * 16)
                speed = 32 * 16;

            if (m_CameraY < target)
            {
                m_CameraY += speed * elapsedTime;
                if (m_CameraY > target)
                    m_CameraY = target;
            }
            else
            {
                m_CameraY -= speed * elapsedTime;
                if (m_CameraY < target)
                    m_CameraY = target;
            }

        }
        #endregion
        #region Finalise
        internal void Add(CMenuItem item)
        {
            m_Items.Add(item);
        }

        internal void Finalise()
        {
            if (m_Items.Count == 0) return;

            int index = 0;
            int distance;
            foreach (CMenuItem item in m_Items)
            {
                // The delay grows by 0.05 per step from the selection, counted around the wrap and
                // capped at 0.5; e.g. with 10 items and item 0 selected, item 9 is 9 away, folded
                // to 1, so it gets 0.05.
                distance = Math.Abs(index - m_SelectedItem);
                if (distance > m_Items.Count / 2) distance = m_Items.Count - distance;
                item.HiddenTimer = distance * 0.05F;
                if (item.HiddenTimer > 0.5F) item.HiddenTimer = 0.5F;
                index++;
            }

            // Layout and camera use the first item's size and spacing for every item.
            m_YSize = m_Items[0].YSize();
            m_YSpacing = m_Items[0].YSpacing();

            // A 10-second step moves the camera at least 16 times its distance, so it lands on the
            // target at once.
            UpdateCamera(10);
        }
        #endregion

        internal void Draw(float cameraX)
        {
            //Draw Items
            float yPos = 80 + m_CameraY;
            // Items start 80 from the top, shifted by the camera; an item is drawn only when its
            // slot lies at least partly within the screen or one step beyond it.
            foreach (CMenuItem item in m_Items)
            {
                if (yPos > -(m_YSize + m_YSpacing) && yPos < m_System.ScreenHeight + m_YSpacing)
                    item.Draw(m_X + cameraX, yPos);
                yPos += (m_YSize + m_YSpacing);
            }

            if (m_TitleCanvas != null)
            {
                m_TitleCanvas.Draw(240, 120, 0.8F);
            }
        }

        //**
        // Returns option ID of chosen item
        //**
        internal string ChosenOptionID()
        {
            if (m_State == EState.Chosen)
            {
                return m_Items[m_SelectedItem].ID;
            }
            else
            {
                // An empty string means nothing has been chosen.
                return "";
            }
        }

        internal void NormalState()
        {
            m_State = EState.Normal;
            foreach (CMenuItem _item in m_Items)
            {
                _item.NotChosen();
            }
        }

        internal void Exit()
        {
            int index = 0;
            foreach (CMenuItem item in m_Items)
            {
                // A chosen item gets the largest ExitTimer, 0.25; the others get 0.025 per step
                // from the selection, also capped at 0.25, so the exit spreads outward from the
                // selection.
                if (index == m_SelectedItem && m_State == EState.Chosen)
                {
                    item.ExitTimer = 0.25F;
                }
                else
                {
                    item.ExitTimer = Math.Abs(index - m_SelectedItem) * 0.025F;
                    if (item.ExitTimer > 0.25F) item.ExitTimer = 0.25F;
                }

                index++;
            }

            m_State = EState.Exiting;
        }

        internal bool Exited()
        {
            return m_State == EState.Exited;
        }

        internal CMenuItem GetChosenOption()
        {
            if (m_State == EState.Chosen)
            {
                return m_Items[m_SelectedItem];
            }

            return null;
        }

        /// <summary>
        /// The index is clamped, not wrapped; on an empty layer the second clamp leaves it at -1.
        /// </summary>
        internal void SetSelected(int selectIndex)
        {
            m_SelectedItem = selectIndex;

            if (m_SelectedItem < 0) m_SelectedItem = 0;
            if (m_SelectedItem > m_Items.Count - 1) m_SelectedItem = m_Items.Count - 1;
        }

        internal void RefreshAllText()
        {
            foreach (CMenuItem _item in m_Items)
                _item.RefreshText();
        }

        /// <summary>
        /// Unlike NormalState, this tells only the selected item that it is no longer chosen.
        /// </summary>
        internal void ClearChosen()
        {
            m_Items[m_SelectedItem].NotChosen();
            m_State = EState.Normal;
        }

        /// <summary>
        /// These queries index the selected item directly, so they need at least one item.
        /// </summary>
        internal bool IsSelectable()
        {
            return m_Items[m_SelectedItem].IsSelectable();
        }

        internal bool CanGoBack()
        {
            return m_CanGoBack;
        }

        internal bool IsChangeable()
        {
            return m_Items[m_SelectedItem].IsChangeable();
        }

        internal bool IsMovable()
        {
            return m_Items[m_SelectedItem].IsMovable();
        }
    }
}
