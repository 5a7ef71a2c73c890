using UnityEngine;

public class MainMenuAudioPlayerScript : MonoBehaviour
{
    public static MainMenuAudioPlayerScript instance;

    private AudioSource _source;

    public AudioClip buttonClickSound;
    public AudioClip popupCloseSound;

    public static int SOUND_BUTTON_CLICK = 0;
    public static int SOUND_POPUP_CLOSE = 1;

    void Awake()
    {
        instance = this;
        _source = GetComponent<AudioSource>();
    }

    public void PlaySound(int sound_id)
    {
        if (!Config.SOUND_ENABLED)
        {
            return;
        }

        if (sound_id == SOUND_BUTTON_CLICK)
        {
            _source.PlayOneShot(buttonClickSound);
        }
        else if (sound_id == SOUND_POPUP_CLOSE)
        {
            _source.PlayOneShot(popupCloseSound);
        }
    }

    // Starts or stops the menu music as Config.SOUND_ENABLED says.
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
