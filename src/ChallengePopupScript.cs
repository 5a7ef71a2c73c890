/*
 * Drives the popup that resolves a clash between two pieces. SetInfo fills the images, labels and
 * animator flags and starts the show animation; OnStartAnimationEnd, OnAttack and OnAttackEnd then
 * advance it step by step. They share the winner and types that SetInfo stores, so SetInfo must
 * run before the other three.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengePopupScript : MonoBehaviour
{
    public Image imageLeft;
    public Image imageRight;
    public Text textLeft;
    public Text textRight;
    public Text moveText;
    public Image LeftWinCircle;
    public Image RightWinCircle;
    public Button buttonOk;

    private Animator _animator;
    private int _leftType;
    private int _rightType;
    private bool _isMyMove;
    private bool _leftBeats;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    // Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void SetInfo(Sprite[][] sprites, int leftType, int rightType, bool isMyMove)
    {
        moveText.text = isMyMove ? "Your Move" : "Opponent's Move";
        LeftWinCircle.enabled = false;
        RightWinCircle.enabled = false;
        buttonOk.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -79);

        _leftType = leftType;
        _rightType = rightType;
        _isMyMove = isMyMove;
        // Sprite row 0 goes on the left when it is the local move and on the right otherwise, so
        // the mover's piece is always on the left.
        imageLeft.sprite = sprites[isMyMove ? 0 : 1][leftType];
        imageRight.sprite = sprites[isMyMove ? 1 : 0][rightType];
        textLeft.text = PieceScript.GetTypeName(leftType);
        textRight.text = PieceScript.GetTypeName(rightType);

        _leftBeats = LeftBeats(leftType, rightType);
        if (_leftBeats)
        {
            // Raising the winner's sibling index makes it draw after, and so over, the loser.
            imageLeft.transform.SetSiblingIndex(7);
        }
        else
        {
            imageRight.transform.SetSiblingIndex(7);
        }
        
        // The animator gets Equal separately because LeftBeats returns true on a tie.
        _animator.SetBool("LeftBeats", _leftBeats);
        _animator.SetBool("Equal", leftType == rightType);
        _animator.SetTrigger("StartShowAnimation");
    }

    /// <summary>
    /// Only the three losing pairings return false; any other pair, equal types included, counts as
    /// a left win.
    /// </summary>
    private bool LeftBeats(int left, int right)
    {
        if ((left == PieceScript.TYPE_ROCK) && (right == PieceScript.TYPE_PAPER))
        {
            return false;
        }
        else if ((left == PieceScript.TYPE_SCISSORS) && (right == PieceScript.TYPE_ROCK))
        {
            return false;
        }
        else if ((left == PieceScript.TYPE_PAPER) && (right == PieceScript.TYPE_SCISSORS))
        {
            return false;
        }

        return true;
    }

    public void OnStartAnimationEnd()
    {
        _animator.SetTrigger("StartBeatAnimation");
    }

    public void OnAttack()
    {
        // Swaps the losing piece's image for its broken sprite and plays a sound for the outcome.
        Image lostImage = _leftBeats ? imageRight : imageLeft;
        int lostType = _leftBeats ? _rightType : _leftType;

        string whoLost;
        if (_leftBeats)
        {
            // whoLost is the losing piece's sprite row plus one: if the left piece wins on the
            // local move, the loser is the right piece, from row 1, so "2".
            whoLost = _isMyMove ? "2" : "1";
        }
        else
        {
            whoLost = _isMyMove ? "1" : "2";
        }

        // Any type other than rock or scissors maps to "p".
        string typeSprite = lostType == PieceScript.TYPE_ROCK ? "r" : (lostType == PieceScript.TYPE_SCISSORS ? "s" : "p");
        // For example, a rock loser with COLOR_SCHEME 0 and whoLost "2" gives "r_1_2_broken".
        string spriteName = typeSprite + "_" + (Config.COLOR_SCHEME + 1) + "_" + whoLost + "_broken";
        Debug.Log("~~~ spriteName = " + spriteName + " ~~~");
        lostImage.sprite = Resources.Load<Sprite>("Sprites/" + PreloaderScript.EXTRA_FILE_PATH + "popups/challenge/" + spriteName);
        
        // True when the row-0 side's piece won: the left piece on the local move, the right piece
        // otherwise.
        if ((_isMyMove && _leftBeats) || (!_isMyMove && !_leftBeats))
        {
            GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_PIECE_WIN);
        }
        else
        {
            GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_PIECE_LOSE);
        }
    }

    public void OnAttackEnd()
    {
        LeftWinCircle.enabled = _leftBeats;
        RightWinCircle.enabled = !_leftBeats;
    }
}
