/*
 * Gives fixed integer IDs names through four nested enums, which menu code passes on in place of
 * bare numbers. Each member's value is the ID itself, so renumbering a member changes which string
 * or frame it refers to.
 */
namespace DALRIREN.Core
{
    /// <summary>
    /// Named IDs the menus pass on: string IDs into Content/Language/Language-PC.xml, except
    /// TT_Help_Menu, whose values are frames of the menu icons texture.
    /// </summary>
    static class CString
    {
        /// <summary>
        /// The values are not contiguous: QUIT is 17 and HOW_TO_PLAY is 110, so no member can be
        /// found by counting on from JOHNNY.
        /// </summary>
        public enum Main_Menu
        {
            JOHNNY = 1,
            JENNYTRAINING = 2,
            JOHNNYGAME = 3,
            OPTIONS = 4,
            JENNYFULL = 5,
            BACK = 6,
            QUIT = 17,
            HOW_TO_PLAY = 110
        }

        public enum Options_Menu
        {
            SCREEN_SIZE = 7,
            SOUND_VOLUME = 8,
            MUSIC_VOLUME = 9,
            SAVE = 10,
            STATS = 11,
            LANGUAGE_ENGLISH = 12,
            LANGUAGE_GERMAN = 13,
            VIBRATION_STRENGTH = 57,
            SPEECH_VOLUME = 151
        }

        public enum Level_Select_Menu
        {
            TIME_TRIAL_PLAY = 14,
            TIME_TRIAL_REPLAY = 24,
            SECTION_COMPLETE_SUFFIX = 26,
            GAME_COMPLETE = 27
        }

        /// <summary>
        /// The members run from 0 to 11 and then jump to 13, so no member has the value 12.
        /// </summary>
        public enum TT_Help_Menu
        {
            Johnny = 0,
            Jenny = 1,
            Versus = 2,
            Options = 3,
            Three_Goals = 4,
            Quit = 5,
            Sound_Volume = 6,
            Music_Volume = 7,
            ScreenSize = 8,
            Save = 9,
            Vibration_Strength = 10,
            Stats = 11,
            Speech_Volume = 13
        }
    }
}
