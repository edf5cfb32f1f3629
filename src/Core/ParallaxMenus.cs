namespace DALRIREN.Core
{
    /// <summary>
    /// The pause menu's IDs: Options, Tutorial and Exit are frames of the menu icons texture,
    /// ConfirmQuit and ConfirmQuitSpeedrun are string IDs of the quit prompt's title.
    /// </summary>
    enum ParallaxMenus
    {
        Options = 3,
        Tutorial = 4,
        Exit = 5,
        ConfirmQuit = 30,
        ConfirmQuitSpeedrun = 31
    }
}
