/*
 * Provides a bitmap font and a word-wrapping text block, both drawn from a sprite sheet of
 * equal-sized frames. CFont reads an XML file that names the texture and the frame size, then
 * lists in order each character and how many consecutive frames it spans; drawing lays those
 * frames left to right. CCanvas splits a string into lines that fit a pixel width by measuring
 * with CFont.Width, then draws the lines centred in its box. Either can use the timed CFont.Draw,
 * which reveals the text letter by letter with a small hop.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
#endregion

namespace DALRIREN.Core
{
    #region CLetter
    /// <summary>
    /// One glyph: Frame is the index of its first cell in the sheet and Frames is how many frame
    /// widths it covers.
    /// </summary>
    public class CLetter
    {
        public char Character;
        public int Frame;
        public int Frames;
    }
    #endregion

    #region CFont
    public class CFont
    {
        Texture2D m_Texture;
        int m_FrameWidth;
        int m_FrameHeight;

        /// <summary>
        /// GetLetter searches this list in order, so if two entries share a character the first one
        /// wins.
        /// </summary>
        List<CLetter> m_Letters = new List<CLetter>();

        public CFont(string filename, ContentManager content)
        {
            Load(filename, content);
        }

        public void Draw(string text, int x, int y)
        {
            Draw(text, x, y, 0, 0);
        }

        public void Draw(string text, int x, int y, float xCentre, float yCentre)
        {
            // xCentre and yCentre are fractions of the text size to shift back by, so 0 anchors
            // the top-left corner at (x, y) and 0.5 centres on it. Characters missing from the
            // font are skipped and take no space, as in Width.
            float dx = x - Width(text) * xCentre;
            float dy = y - m_FrameHeight * yCentre;

            foreach (char c in text.ToCharArray())
            {
                CLetter letter = GetLetter(c);
                if (letter != null)
                {
                    for (int i = 0; i < letter.Frames; i++)
                    {
                        C2DRenderer.DrawSprite(m_Texture, dx, dy, letter.Frame + i, m_FrameWidth, m_FrameHeight, false);
                        dx += m_FrameWidth;
                    }
                }
            }
        }

        public void Draw(string text, int x, int y, float xCentre, float yCentre, float time)
        {
            float dx = x - Width(text) * xCentre;
            float dy = y - m_FrameHeight * yCentre;

            foreach (char c in text.ToCharArray())
            {
                // Each character starts 0.1 later than the one before. With time 0.25 the first
                // three characters are drawn and the method returns at the fourth, which would be
                // at -0.05.
                if (time < 0) return;

                float _dy = dy;
                if (time < 0.2F)
                {
                    // Over a character's first 0.2 the angle runs from -pi/2 to pi/2, so the
                    // upward offset starts at 0, peaks at a quarter of the frame height at time
                    // 0.1 and is back to 0 at 0.2.
                    _dy -= (float)Math.Cos(((time / 0.2F) * Math.PI - Math.PI / 2)) * m_FrameHeight * 0.25F;
                }

                CLetter letter = GetLetter(c);
                if (letter != null)
                {
                    for (int i = 0; i < letter.Frames; i++)
                    {
                        C2DRenderer.DrawSprite(m_Texture, dx, _dy, letter.Frame + i, m_FrameWidth, m_FrameHeight, false);
                        dx += m_FrameWidth;
                    }
                }

                time -= 0.1F;
            }
        }

        private CLetter GetLetter(char c)
        {
            foreach (CLetter letter in m_Letters)
            {
                if (letter.Character == c)
                {
                    return letter;
                }
            }

            return null;
        }

        /// <summary>
        /// Sums the frame widths of known characters; e.g. with 16-pixel frames, a one-frame letter
        /// and a two-frame letter give 48.
        /// </summary>
        public int Width(string text)
        {
            int width = 0;
            foreach (char c in text)
            {
                CLetter letter = GetLetter(c);
                if (letter != null)
                {
                    width += m_FrameWidth * letter.Frames;
                }
            }

            return width;
        }

        /// <summary>
        /// Frame indices are assigned cumulatively in document order. A Letter element with an
        /// empty Char still moves the counter on by its Frames but is not added, so the file can
        /// step over cells. A missing or non-numeric FrameWidth, FrameHeight or Frames makes
        /// int.Parse throw.
        /// </summary>
        private void Load(string filename, ContentManager content)
        {
            //Clear out any existing data
            m_Letters.Clear();

            //Set up XML reader
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filename);

            //Attributes
            XmlElement root = doc.DocumentElement;

            // The Texture attribute is passed to the ContentManager as an asset name.
            m_Texture = content.Load<Texture2D>(root.GetAttribute("Texture"));

            m_FrameWidth = int.Parse(root.GetAttribute("FrameWidth"));
            m_FrameHeight = int.Parse(root.GetAttribute("FrameHeight"));

            //Get letters
            XmlNodeList NL = root.GetElementsByTagName("Letter");
            int frame = 0;
            foreach (XmlNode node in NL)
            {
                XmlElement element = (XmlElement)node;

                CLetter letter = new CLetter();
                letter.Frame = frame;
                letter.Frames = int.Parse(element.GetAttribute("Frames"));
                frame += letter.Frames;
                if (element.GetAttribute("Char").Length > 0)
                {
                    // Only the first character of the Char attribute is used.
                    letter.Character = element.GetAttribute("Char")[0];
                    m_Letters.Add(letter);
                }
            }
        }

        internal int Height()
        {
            return m_FrameHeight;
        }
    }
    #endregion

    #region CCanvas
    /// <summary>
    /// Breaks its text into lines once, in the constructor; the width and font given then decide
    /// the wrapping.
    /// </summary>
    class CCanvas
    {
        List<string> m_Lines = new List<string>();

        int m_Width;
        int m_Height;
        CFont m_Font;

        public CCanvas(int width, int height, string text, CFont font)
        {
            // The added space means every word, the last one included, ends at a space, which the
            // word counting below relies on.
            text = text + " ";

            m_Width = width;
            m_Height = height;
            m_Font = font;

            // Each pass builds one line. It tries the prefix up to the 1st, 2nd, 3rd... space and
            // keeps the longest one that fits in preLine. When a prefix becomes too wide it takes
            // preLine, or the first word alone if even that word is too wide. The line and the
            // space after it are then cut off, and the next pass works on the rest.
            do
            {
                int wordCount = 1;
                string line = "";
                string preLine = "";
                while (true)
                {
                    //Count words
                    int words = 0;
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == ' ')
                        {
                            words++;
                            if (words == wordCount)
                            {
                                string _line = text.Substring(0, i);
                                int _width = m_Font.Width(_line);
                                if (_width > m_Width)
                                {
                                    //"line" has changed to being too wide, so need to use line before

                                    // But before I could use lastline, I
                                    // have to check that there was a
                                    // previous line.
                                    if (preLine != "")
                                    {
                                        line = preLine;
                                        break;
                                    }
                                    else
                                    {
                                        //If not, then I do want to use the line
                                        //that has overgrown the width so I
                                        //send it off as it is but nothing
                                        //else will be placed in the line
                                        line = _line;
                                        break;
                                    }
                                }

                                //Word is fine, and can possibly fit another word
                                preLine = _line;

                                break;
                            }
                        }
                    }

                    //If the entire text fits into one line, or there aren't any more words, then
                    //use the entire text anyway.
                    if (words < wordCount)
                    {
                        // Fewer spaces than wordCount means every remaining word fitted, so the
                        // last fitting prefix becomes the line. If nothing was recorded, the whole
                        // remaining text is taken.
                        if (preLine != "")
                        {
                            line = preLine;
                            break;
                        }
                        else
                        {
                            if (line == "")
                            {
                                line = text;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    //See if we should still try looking for more words
                    if (line != "")
                    {
                        // Only a width overflow sets line inside the scan, so a non-empty line
                        // ends the search; otherwise one more word is tried.
                        break;
                    }

                    wordCount++;
                }

                // E.g. width 100, 10-pixel frames with the space as a one-frame glyph, and text
                // "aaaa bbbb cccc ": "aaaa bbbb" is 90 and fits, "aaaa bbbb cccc" is 140 and does
                // not, so the line is "aaaa bbbb" and the next pass starts at "cccc ".
                m_Lines.Add(line);

                // Stops once a line has taken all the remaining text; otherwise the line and the
                // space that follows it are skipped.
                if (text.Length == line.Length)
                    break;

                text = text.Substring(line.Length + 1);

                if (text == "") break;

                // A lone leftover space means there are no more words to place.
                if (text.Length == 1 && text[0] == ' ') break;


            }
            while (true);
        }

        /// <summary>
        /// Centres the block in the box, with the first line's centre (lines - 1) half-steps above
        /// the middle; e.g. box height 100 at y 0, 3 lines, font height 32 and scale 1 put the line
        /// centres at 18, 50 and 82.
        /// </summary>
        public void Draw(int x, int y, float heightScale)
        {
            x += m_Width / 2;
            y += m_Height / 2;
            y -= (int)((m_Lines.Count - 1) * m_Font.Height() * heightScale * 0.5F);

            foreach (string _line in m_Lines)
            {
                m_Font.Draw(_line, x, y, 0.5F, 0.5F);
                y += (int)(m_Font.Height() * heightScale);
            }
        }

        /// <summary>
        /// Same layout as the untimed Draw, but every line gets the same textTimer, so the reveal
        /// runs on all lines at once.
        /// </summary>
        public void Draw(int x, int y, float heightScale, float textTimer)
        {
            x += m_Width / 2;
            y += m_Height / 2;
            y -= (int)((m_Lines.Count - 1) * m_Font.Height() * heightScale * 0.5F);

            foreach (string _line in m_Lines)
            {
                m_Font.Draw(_line, x, y, 0.5F, 0.5F, textTimer);
                y += (int)(m_Font.Height() * heightScale);
            }
        }

        /// <summary>
        /// Ignores the box height: each line is centred horizontally with its top at y, and later
        /// lines follow below it.
        /// </summary>
        public void DrawNoHeight(int x, int y, float heightScale, float textTimer)
        {
            x += m_Width / 2;

            foreach (string _line in m_Lines)
            {
                m_Font.Draw(_line, x, y, 0.5F, 0F, textTimer);
                y += (int)(m_Font.Height() * heightScale);
            }
        }



        internal void SetHeight(int height)
        {
            m_Height = height;
        }

        /// <summary>
        /// Unscaled height of all lines, ignoring any heightScale used in Draw.
        /// </summary>
        internal int TextHeight()
        {
            return m_Font.Height() * m_Lines.Count;
        }
    }
    #endregion
}
