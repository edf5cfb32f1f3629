/*
 * Shows a two-part unlock announcement on a black screen, then returns to the title. Load picks
 * the first pending unlock flag, and Update steps a four-state machine: a one-second wait, dialog
 * text 21, a 0.3-second wait, then text 22 or 23 depending on which unlock was chosen. When the
 * last message finishes, that unlock's pending flag is cleared. Draw renders only the dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;
using DALRIREN.Extras;

namespace DALRIREN.GameState
{
    class CUnlockGameState : CGameState
    {
        CDialogBox m_Dialog;
        Color m_BackgroundColour;
        /// <summary>
        /// Index into PendingUnlockMessages. It is chosen in Load and cleared only when the second
        /// message finishes; it stays 0 if no flag is set.
        /// </summary>
        int m_UnlockIndex;

        enum EState
        {
            Delay1,
            Message1,
            Delay2,
            Message2
        }

        EState m_State;
        /// <summary>
        /// Counts seconds in the delay states. It is reset to 0 on each transition, so Delay2
        /// starts counting from zero.
        /// </summary>
        float m_Timer;

        protected override void Load()
        {
            m_Dialog = new CDialogBox(contentManager, new CFont("Content/Language/Font.xml", contentManager), new Vector2(640.0f, 360.0f));
            m_BackgroundColour = new Color(0, 0, 0);
            m_State = EState.Delay1;
            m_Timer = 0.0f;
            m_UnlockIndex = 0;

            //finding the correct dialog to play
            for (int i = 0; i < CRuntimeState.NumUnlocks; i++)
            {
                // The first set flag wins. For flags [false, true, true], index 1 is chosen and
                // index 2 stays pending.
                if (CRuntimeState.Data.PendingUnlockMessages[i] == true)
                {
                    m_UnlockIndex = i;
                    break;
                }
            }
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            C2DRenderer.SetSpriteBatch(spriteBatch);
            //clear the backbuffer
            graphics.GraphicsDevice.Clear(ClearOptions.Target, m_BackgroundColour, 1.0f, 0);

            // Draws in a 1280x720 virtual space, which puts the dialog's 640,360 position at the
            // centre.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                              mainGame.Get2DTransform(1280.0f, 720.0f));

            m_Dialog.Draw();

            spriteBatch.End();
        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            switch (m_State)
            {
                case EState.Delay1:
                {
                    m_Timer += elapsedTime;
                    if (m_Timer > 1.0f)
                    {
                        m_Timer = 0.0f;
                        m_State = EState.Message1;
                        m_Dialog.Init(21, 0, Color.Red);
                    }
                }
                    break;
                
                case EState.Message1:
                {
                    if (m_Dialog.Finished())
                    {
                        m_State = EState.Delay2;
                    }
                }
                    break;

                case EState.Delay2:
                {
                    m_Timer += elapsedTime;
                    if (m_Timer > 0.3f)
                    {
                        m_Timer = 0.0f;
                        m_State = EState.Message2;
                        // The chosen unlock index selects the second text: 22 for the training
                        // unlock and 23 for the game unlock.
                        if (m_UnlockIndex == CRuntimeState.JennyTrainingUnlock)
                        {
                            m_Dialog.Init(22, 0, Color.Red);
                        }
                        if (m_UnlockIndex == CRuntimeState.JennyGameUnlock)
                        {
                            m_Dialog.Init(23, 0, Color.Red);
                        }
                    }
                }
                    break;

                case EState.Message2:
                {
                    if (m_Dialog.Finished())
                    {
                        // The flag is cleared only here, after both messages have been shown, just
                        // before returning to the title.
                        CRuntimeState.Data.PendingUnlockMessages[m_UnlockIndex] = false;
                        return CJPSCGame.EState.title;
                    }
                }
                    break;
            }
            // The dialog advances every frame, after the state check, including during the delay
            // states.
            m_Dialog.Update(elapsedTime);
            
            // none keeps this state active for another frame.
            return CJPSCGame.EState.none;
        }
    }
}
