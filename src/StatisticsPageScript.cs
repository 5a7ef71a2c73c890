/*
 * Shows the saved local and multiplayer win, loss and draw counts and lets the player zero them.
 * Both Start and ResetStat go through UpdateTexts, which reads GameDataScript's statistics into
 * the six labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsPageScript : MonoBehaviour
{
    public Text wonLocal;
    public Text lostLocal;
    public Text drawLocal;
    public Text wonMult;
    public Text lostMult;
    public Text drawMult;

	void Start ()
    {
        UpdateTexts();
	}

    public void ResetStat()
    {
        // All six counters are set to zero through GameDataScript, then the labels are refreshed
        // so the page shows the cleared values at once.
        GameDataScript.Instance().UpdateStatistics(0, 0, 0, 0, 0, 0);

        UpdateTexts();
        MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
    }

    private void UpdateTexts()
    {
        // Reads fresh data on each call, so the labels show whatever GameDataScript holds at that
        // moment.
        StatisticsData data = GameDataScript.Instance().GetStatistics();

        wonLocal.text = data.wonLocalGames.ToString();
        lostLocal.text = data.lostLocalGames.ToString();
        drawLocal.text = data.drawLocalGames.ToString();
        wonMult.text = data.wonMultiplayerGames.ToString();
        lostMult.text = data.lostMultiplayerGames.ToString();
        drawMult.text = data.drawMultiplayerGames.ToString();
    }
}
