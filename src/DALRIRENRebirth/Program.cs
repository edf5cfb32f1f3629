using System;
using System.Collections.Generic;

namespace DALRIRENRebirth
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            int screenWidth = -1;
            int screenHeight = -1;
            bool isFullscreen = false;

            foreach (string arg in args)
            {
                if (arg.StartsWith("width-"))
                {
                    screenWidth = int.Parse(arg.Remove(0, 6));
                }
                else if (arg.StartsWith("height-"))
                {
                    screenHeight = int.Parse(arg.Remove(0, 7));
                }
                else if (arg.StartsWith("fullscreen-"))
                {
                    int isFullscreenInt = int.Parse(arg.Remove(0, 11));

                    if (isFullscreenInt > 0)
                    {
                        isFullscreen = true;
                    }
                }
            }

            using (DALRIREN.CJPSCGame game = new DALRIREN.CJPSCGame(screenWidth, screenHeight, isFullscreen))
            {
                game.Run();
            }
        }
    }
#endif
}
