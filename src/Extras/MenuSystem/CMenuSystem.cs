using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;
using DALRIREN.Audio;

namespace DALRIREN.Extras.MenuSystem
{
    /// <summary>
    /// A stack of menu layers laid side by side, each starting where the one below ends. Only the
    /// top layer takes input; the camera slides to keep it centred on the screen.
    /// </summary>
    class CMenuSystem
    {
        public int ScreenWidth;
        public int ScreenHeight;

        CFont m_Font;
        Texture2D m_BackingTexture;
        Texture2D m_IconsTexture;
        Texture2D m_VolumeTexture;
        int m_Beep1Sound;
        int m_Beep2Sound;

        List<CMenuLayer> m_Layers = new List<CMenuLayer>();
        float m_CameraX;
        bool m_ExitingAll;

        public CFont Font { get { return m_Font; } }
        public Texture2D BackingTexture { get { return m_BackingTexture; } }
        public Texture2D IconsTexture { get { return m_IconsTexture; } }
        public Texture2D VolumeTexture { get { return m_VolumeTexture; } }
        public int Beep1Sound { get { return m_Beep1Sound; } }
        public int Beep2Sound { get { return m_Beep2Sound; } }

        public CMenuSystem(ContentManager contentManager, CFont font)
        {
            m_Font = font;

            // Backing frames are 512x128, icons 128x128, volume bars 32x32.
            m_BackingTexture = contentManager.Load<Texture2D>("Textures/Menu/Backing");
            m_IconsTexture = contentManager.Load<Texture2D>("Textures/Menu/Icons");
            m_VolumeTexture = contentManager.Load<Texture2D>("Textures/Menu/Volume");

            m_Beep1Sound = CAudio.Instance.GetSoundID("Beep1");
            m_Beep2Sound = CAudio.Instance.GetSoundID("Beep2");
        }

        public void PushLayer(bool canGoBack)
        {
            PushLayer(canGoBack, -1);
        }

        public void PushLayer(bool canGoBack, int titleTextID)
        {
            float x = 0;
            if (m_Layers.Count > 0)
                x = m_Layers[m_Layers.Count - 1].X + m_Layers[m_Layers.Count - 1].Width;

            CMenuLayer layer = new CMenuLayer(x, canGoBack, this, titleTextID);
            layer.LayerIndex = m_Layers.Count;
            m_Layers.Add(layer);
        }

        /// <summary>
        /// The item needs its system and layer before its text is built.
        /// </summary>
        public void AddOption(CMenuItem item)
        {
            CMenuLayer layer = m_Layers[m_Layers.Count - 1];
            item.MenuSystem = this;
            item.MenuLayer = layer;
            item.RefreshText();
            layer.Add(item);
        }

        public void FinaliseLayer()
        {
            m_Layers[m_Layers.Count - 1].Finalise();

            // The first layer appears in place rather than sliding in.
            if (m_Layers.Count == 1)
                m_CameraX = CameraTarget();
        }

        public void SetSelected(int selectIndex)
        {
            m_Layers[m_Layers.Count - 1].SetSelected(selectIndex);
        }

        public void SetLayerWidth(float width)
        {
            m_Layers[m_Layers.Count - 1].Width = width;
        }

        public void Update(float elapsedTime)
        {
            for (int i = 0; i < m_Layers.Count; i++)
                m_Layers[i].Update(elapsedTime, i == m_Layers.Count - 1);

            // An exited layer is removed and the one below stops reporting its old choice.
            while (m_Layers.Count > 0 && m_Layers[m_Layers.Count - 1].Exited())
            {
                m_Layers.RemoveAt(m_Layers.Count - 1);
                if (m_Layers.Count > 0 && !m_ExitingAll)
                    m_Layers[m_Layers.Count - 1].NormalState();
            }

            if (m_Layers.Count == 0)
                m_ExitingAll = false;
            else
                m_CameraX += (CameraTarget() - m_CameraX) * Math.Min(1, elapsedTime * 8);
        }

        /// <summary>
        /// Called inside the caller's sprite batch.
        /// </summary>
        public void Draw()
        {
            foreach (CMenuLayer layer in m_Layers)
                layer.Draw(m_CameraX);
        }

        /// <summary>
        /// Centres the top layer, whose items start 256 left of its X.
        /// </summary>
        float CameraTarget()
        {
            CMenuLayer top = m_Layers[m_Layers.Count - 1];
            return ScreenWidth / 2 + 256 - (top.X + top.Width / 2);
        }

        /// <summary>
        /// The top layer's chosen ID, or an empty string when nothing is chosen or there are no
        /// layers.
        /// </summary>
        public string ChosenOptionID()
        {
            if (m_Layers.Count == 0)
                return "";

            return m_Layers[m_Layers.Count - 1].ChosenOptionID();
        }

        public CMenuItem GetChosenOption()
        {
            return m_Layers[m_Layers.Count - 1].GetChosenOption();
        }

        public void ClearChosen()
        {
            m_Layers[m_Layers.Count - 1].ClearChosen();
        }

        /// <summary>
        /// Does nothing with no layers: the pause button still calls it while the game fades out
        /// after every layer has gone.
        /// </summary>
        public void ExitLayer()
        {
            if (m_Layers.Count > 0)
                m_Layers[m_Layers.Count - 1].Exit();
        }

        /// <summary>
        /// Every layer leaves at once; none returns to its normal state on the way.
        /// </summary>
        public void ExitAllLayers()
        {
            foreach (CMenuLayer layer in m_Layers)
                layer.Exit();

            m_ExitingAll = true;
        }

        public void ClearAll()
        {
            m_Layers.Clear();
            m_ExitingAll = false;
        }

        public int LayerCount()
        {
            return m_Layers.Count;
        }

        public void RefreshAllText()
        {
            foreach (CMenuLayer layer in m_Layers)
                layer.RefreshAllText();
        }
    }
}
