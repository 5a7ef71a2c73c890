/// <summary>
/// Holds game-wide settings and session flags as static fields that any script reads and writes
/// directly. ResetConfigData clears the per-session flags, and UPDATE_GAME_WITH_SAVED_DATA loads
/// the saved sound and color settings from PlayerPrefs.
/// </summary>
public class Config
{
    public static bool DEBUG = true;

    public static float MOVE_TIME_DELAY = 0.2f;

    public static bool SOUND_ENABLED = true;

    public static bool PLAYER_RANDOM_PLACING;

    public static bool IS_MULTIPLAYER;
    public static bool BLUETOOTH_GAME;

    public static bool ITEMS_PLACED;

    public static bool WAITING_OPPONENT_DIALOG_IS_VISIBLE;

    public static bool WAITING_OPPONENT_TO_PLACE_DIALOG_IS_VISIBLE;

    public static bool OPPONENT_IS_READY;

    public static bool GAME_STARTED;
    public static bool LOCAL_PLAYER_READY;

    public static bool IS_FIRST_BLUETOOTH_PLAYER;

    public static bool INTERACTION_IS_FORBIDDEN;

    public const int AI_LOW = 0;
    public const int AI_MEDIUM = 1;
    public const int AI_HIGH = 2;

    public static int AI_DIFFICULTY;

    public static bool LOAD_SAVED_GAME = false;

    public const int COLOR_SCHEME_REDBLUE = 0;
    public const int COLOR_SCHEME_BLACKWHITE = 1;
    public const int COLOR_SCHEME_GOLDSILVER = 2;
    public const int COLOR_SCHEME_WOOD = 3;
    public const int COLOR_SCHEME_GLOW = 4;

    /// <summary>
    /// Also used in sprite names: ChallengePopupScript adds one to it, so COLOR_SCHEME_REDBLUE
    /// selects "_1_" sprites.
    /// </summary>
    public static int COLOR_SCHEME;

    /// <summary>
    /// Clears only session flags; SOUND_ENABLED, COLOR_SCHEME, AI_DIFFICULTY, LOAD_SAVED_GAME,
    /// DEBUG and MOVE_TIME_DELAY keep their values.
    /// </summary>
    public static void ResetConfigData()
    {
        INTERACTION_IS_FORBIDDEN = false;
        PLAYER_RANDOM_PLACING = false;
        IS_FIRST_BLUETOOTH_PLAYER = false;
        LOCAL_PLAYER_READY = false;
        GAME_STARTED = false;
        OPPONENT_IS_READY = false;
        WAITING_OPPONENT_TO_PLACE_DIALOG_IS_VISIBLE = false;
        WAITING_OPPONENT_DIALOG_IS_VISIBLE = false;
        ITEMS_PLACED = false;
        BLUETOOTH_GAME = false;
        IS_MULTIPLAYER = false;
        PLAYER_RANDOM_PLACING = false;
    }

    /// <summary>
    /// Each value is overwritten only if its key exists, so without saved prefs the current values
    /// stay.
    /// </summary>
    public static void UPDATE_GAME_WITH_SAVED_DATA()
    {
        if (UnityEngine.PlayerPrefs.HasKey("sound_enabled"))
        {
            // Only a stored 1 means enabled; any other integer disables sound.
            SOUND_ENABLED = (UnityEngine.PlayerPrefs.GetInt("sound_enabled") == 1);
        }

        if (UnityEngine.PlayerPrefs.HasKey("color_scheme"))
        {
            COLOR_SCHEME = UnityEngine.PlayerPrefs.GetInt("color_scheme");
        }
    }
}
