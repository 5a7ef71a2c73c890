/*
 * Plays the game's sound effects through one AudioSource, reached by other scripts through the
 * static instance. Callers pass one of the SOUND_ ids to PlaySound, and SetSound starts or stops
 * the source's own clip to match Config.SOUND_ENABLED.
 */
using UnityEngine;

public class GameAudioPlayerScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins and callers must not use it before
    /// then.
    /// </summary>
    public static GameAudioPlayerScript instance;

    private AudioSource _source;

    public AudioClip selectPieceSound;
    public AudioClip popupWinSound;
    public AudioClip popupLoseSound;
    public AudioClip pieceWinSound;
    public AudioClip pieceLoseSound;
    public AudioClip pieceMoveSound;
    public AudioClip piecePlaceSound;

    public static int SOUND_SELECT_PIECE = 0;
    public static int SOUND_POPUP_WIN = 1;
    public static int SOUND_POPUP_LOSE = 2;
    public static int SOUND_PIECE_WIN = 3;
    public static int SOUND_PIECE_LOSE = 4;
    public static int SOUND_PIECE_MOVE = 5;
    public static int SOUND_PIECE_PLACE = 6;

    void Awake()
    {
        instance = this;
        _source = GetComponent<AudioSource>();
    }

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    /// <summary>
    /// Plays the clip matching sound_id as a one-shot, so it overlaps whatever the source is
    /// already playing; an id matching none of the constants plays nothing.
    /// </summary>
    public void PlaySound(int sound_id)
    {
        if (!Config.SOUND_ENABLED)
        {
            return;
        }

        if (sound_id == SOUND_SELECT_PIECE)
        {
            _source.PlayOneShot(selectPieceSound);
        }
        else if (sound_id == SOUND_POPUP_WIN)
        {
            _source.PlayOneShot(popupWinSound);
        }
        else if (sound_id == SOUND_POPUP_LOSE)
        {
            _source.PlayOneShot(popupLoseSound);
        }
        else if (sound_id == SOUND_PIECE_WIN)
        {
            _source.PlayOneShot(pieceWinSound);
        }
        else if (sound_id == SOUND_PIECE_LOSE)
        {
            _source.PlayOneShot(pieceLoseSound);
        }
        else if (sound_id == SOUND_PIECE_MOVE)
        {
            _source.PlayOneShot(pieceMoveSound);
        }
        else if (sound_id == SOUND_PIECE_PLACE)
        {
            _source.PlayOneShot(piecePlaceSound);
        }
    }

    /// <summary>
    /// Controls the clip assigned to the AudioSource itself; one-shots from PlaySound are gated by
    /// their own check instead.
    /// </summary>
    public void SetSound()
    {
        if (!Config.SOUND_ENABLED)
        {
            _source.Stop();
        }
        else
        {
            _source.Play();
        }
    }
}
