/*
 * Animates a row of letter sprites that fall into place with a small bounce, cycle through colours
 * and later vanish one by one at random times. Each letter's offset serves two purposes. While the
 * letter drops, it is how far up and left of its rest position the letter is drawn. After
 * BeginHiding, it is a countdown until the letter disappears. Update returns true when the current
 * phase has finished, and plays a landing or vanishing sound through the shared audio instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DALRIREN.Audio;
using DALRIREN.Core;

namespace DALRIREN.Extras
{
    class CLetter
    {
        public Vector2 position;
        /// <summary>
        /// While dropping, this is the distance from the rest position along the up-left diagonal;
        /// while hiding, it is the time left before the letter vanishes, in elapsedTime units.
        /// </summary>
        public float offset;
        public float offsetV;
        public int frame;
        public int set;
        /// <summary>
        /// Index into the colour table for the letter's set; Update steps it down through 2, 1 and
        /// 0 and then wraps.
        /// </summary>
        public int colour;
        public bool firstLanding;

        public CLetter(Vector2 _position, float _offset, int _frame, int _set, int _colour)
        {
            position = _position;
            offset = _offset;
            frame = _frame;
            set = _set;
            colour = _colour;
            offsetV = 0;
            firstLanding = true;
        }
    }

    class CDropLetters
    {
        private List<CLetter> letterList = new List<CLetter>();
        private bool hiding;
        /// <summary>
        /// Three sets of three colours, filled by SetColours; each letter picks its row by set and
        /// its column by colour.
        /// </summary>
        private Color[,] letterColours = new Color[3, 3];

        private Texture2D letters;
        /// <summary>
        /// The first colour step comes 0.2 after the start, and later steps come every 0.45.
        /// </summary>
        private float cycleTimer = 0.2f;
        private float drawOffsetX;
        private float drawOffsetY;

        public CDropLetters(Texture2D texture)
        {
            letters = texture;
        }

        public void Add(int x, int y, int offset, int frame, int set, int colour)
        {
            letterList.Add(new CLetter(new Vector2(x, y), offset, frame, set, colour));
        }

        /// <summary>
        /// Gives staggered start heights in the order the letters were added. Each offset is the
        /// base, plus perLetterIncrease for each earlier letter, plus frame times frameMultiplier.
        /// For example, base 200, increase 50 and multiplier 0 give 200, 250, 300.
        /// </summary>
        internal void SetOffsets(int baseValue, int perLetterIncrease, int frameMultiplier)
        {
            float curOffset = baseValue;
            foreach (CLetter letter in letterList)
            {
                letter.offset = curOffset + letter.frame * frameMultiplier;
                curOffset += perLetterIncrease;
            }
        }

        internal void SetColours(int set, int index, Color colour)
        {
            letterColours[set,index] = colour;
        }

        internal void Draw()
        {
            foreach (CLetter letter in letterList)
            {
                if (hiding)
                {
                    if (letter.offset > 0.0f)
                        C2DRenderer.DrawSprite(letters, letter.position.X + drawOffsetX, letter.position.Y + drawOffsetY, letter.frame, 96, 128, letterColours[letter.set,letter.colour]);
                }
                else
                {
                    // Subtracting the offset from both coordinates makes the letters slide in
                    // diagonally from the top left.
                    C2DRenderer.DrawSprite(letters, letter.position.X - letter.offset + drawOffsetX, letter.position.Y - letter.offset + drawOffsetY, letter.frame, 96, 128, letterColours[letter.set, letter.colour]);
                }
            }
        }

        internal bool Update(float elapsedTime,int landSound,int vanishSound)
        {
            bool done = true;

            cycleTimer -= elapsedTime;
            if (cycleTimer <= 0)
            {
                cycleTimer += 0.45f;
                foreach (CLetter letter in letterList)
                {
                    letter.colour--;
                    if (letter.colour < 0)
                    {
                        letter.colour = 2;
                    }
                }
            }

            if (hiding)
            {
                foreach (CLetter letter in letterList)
                {
                    float original = letter.offset;
                    letter.offset -= elapsedTime;                        
                    if (letter.offset > 0.0f)
                    {
                        done = false;
                    }
                    // The vanish sound plays once, on the Update in which the countdown crosses
                    // zero.
                    if (letter.offset <= 0.0f && original > 0.0f)
                    {
                        CAudio.Instance.PlaySound(vanishSound);
                    }
                }
            }
            else
            {
                foreach (CLetter letter in letterList)
                {
                    // Gravity is scaled by time, but the offset moves by offsetV on each call, and
                    // the fall speed is capped at 18 per Update.
                    letter.offsetV -= 18 * elapsedTime;
                    if (letter.offsetV < -18)
                        letter.offsetV = -18;

                    // A letter still at or above the floor after this step keeps done false, so
                    // true means every letter reached the floor in this Update.
                    letter.offset += letter.offsetV;
                    if (letter.offset < 0.0f)
                    {
                        letter.offset = 0.0f;

                        // A bounce keeps 30% of the speed, reversed, and a rebound under 0.6 stops
                        // the letter. For example, landing at -10 bounces at 3, while landing at
                        // -1.5 would rebound at 0.45 and so stops.
                        letter.offsetV *= -0.3f;
                        if (letter.offsetV < 0.6f)
                            letter.offsetV = 0.0f;

                        // The sound plays only on the first touchdown, not on later bounces.
                        if (letter.firstLanding)
                        {
                            CAudio.Instance.PlaySound(landSound);
                            letter.firstLanding = false;
                        }
                    }
                    else
                        done = false;
                }
            }

            return done;
        }

        /// <summary>
        /// Places every letter at rest; firstLanding is left as it is, so a letter that had not yet
        /// landed still plays its landing sound on the next Update.
        /// </summary>
        internal void SkipToEnd()
        {
            foreach (CLetter letter in letterList)
            {
                letter.offset = 0.0f;
                letter.offsetV = 0.0f;
            }
        }

        internal void BeginHiding(float maxDelay)
        {
            hiding = true;
            Random rand = new Random();

            foreach (CLetter letter in letterList)
            {
                // Each letter gets its own delay between 0 and maxDelay, so the letters vanish in
                // random order.
                letter.offset = (float)rand.NextDouble() * maxDelay;
            }
        }

        /// <summary>
        /// Shifts the whole group when drawn, without changing the letter positions.
        /// </summary>
        internal void SetDrawOffset(int x, int y)
        {
            drawOffsetX = x;
            drawOffsetY = y;
        }
    }
}
