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
                    string widthStr = arg.Remove(0, 6);

                    screenWidth = int.Parse(widthStr);
                }
                else if (arg.StartsWith("height-"))
                {
                    string heightStr = arg.Remove(0, 7);

                    screenHeight = int.Parse(heightStr);
                }
                else if (arg.StartsWith("fullscreen-"))
                {
                    string fullscreenStr = arg.Remove(0, 11);

                    int isFullscreenInt = int.Parse(fullscreenStr);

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
