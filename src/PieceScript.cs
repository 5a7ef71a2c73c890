/*
 * A game piece of one of three types, owned by a player, that animates a move to a board cell and
 * plays flip and unflip animations. Wins encodes the rock-scissors-paper cycle. A move
 * interpolates from the current position to BoardScript's cell position on every second frame and
 * calls the stored move callback once on arrival. Flips report completion through a separate
 * callback.
 */
using UnityEngine;

public class PieceScript : MonoBehaviour {
	public const int TYPE_ROCK = 0;
	public const int TYPE_SCISSORS = 1;
	public const int TYPE_PAPER = 2;

	const float MOVE_STEP = 5f;
	const int PROCESS_EVERY_NTH_FRAME = 2;

	private int _type;
	private int _player;
	public Vector2 position;

	private Vector3 _originalPos;
	private Vector2 _targetCell;
	private bool _moving;
	private float _movePercent;
	private Vector3 _targetPos;

	public BoardScript.OnMoveAnimationEnd _onMoveAnimationEnd;
	public BoardScript.OnMoveAnimationEnd _onFlipAnimationEnd;

	private Animator _animator;

	/// <summary>
	/// Counts frames between move steps; with PROCESS_EVERY_NTH_FRAME at 2, only every second frame
	/// advances the move.
	/// </summary>
	private int _current_skip_frame = 1;


	public int Type{
		get{
			return _type;
		}
		set{
			_type = value;
		}
	}
	
	public int Player{
		get{
			return _player;
		}
		set{
			_player = value;
		}
	}

	public int SavedType { get; set; }

	public bool _isFliped { get; set; }

	public static string GetTypeName(int type) {
		if(type == TYPE_ROCK) {
			return "Rock";
		}else if(type == TYPE_SCISSORS) {
			return "Scissors";
		}else if(type == TYPE_PAPER) {
			return "Paper";
		}else {
			return "Kolbasa";
		}
	}

	void Awake () {
		_moving = false;
		_animator = GetComponent<Animator> ();
		_animator.SetInteger("style", Config.COLOR_SCHEME);
	}

	// Use this for initialization
	void Start () {
	}
	

	
	// Update is called once per frame
	void Update () {
		if (_moving) {
			if(_current_skip_frame < PROCESS_EVERY_NTH_FRAME){
				_current_skip_frame++;
			}else{
				_current_skip_frame	 = 1;
				if(_movePercent >= 1.0f) {
					//stop move
					_moving = false;
					// The callback must have been set with SetMoveCallback before arrival; it is
					// cleared afterwards so it fires once.
					_onMoveAnimationEnd();
					_onMoveAnimationEnd = null;
				}else {
					// Each step uses only the processed frame's deltaTime. At 0.02 s per frame
					// each step adds 0.2, so a move takes about five steps, or ten frames, and
					// Lerp clamps any overshoot to the target.
					_movePercent += 10f*Time.deltaTime;
					gameObject.transform.position = Vector3.Lerp(_originalPos, _targetPos, _movePercent);
				}
			}
		}
	}
	
	/// <summary>
	/// True only when this type beats the target: rock against scissors is true, while rock against
	/// rock or against paper is false.
	/// </summary>
	public bool Wins(int targetType) {
		if(_type == TYPE_ROCK && targetType == TYPE_SCISSORS) {
			return true;
		}else if(_type == TYPE_SCISSORS && targetType == TYPE_PAPER) {
			return true;
		}else if(_type == TYPE_PAPER && targetType == TYPE_ROCK) {
			return true;
		}
		
		return false;
	}
	
	public void MoveTo(Vector2 targetCell) {
		Debug.Log("PieceScript " + Type + " player:" + Player+ " position: " + position.x + ":" + position.y + " MoveTo");

		_originalPos = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
		_targetCell = targetCell;
		
		_targetPos = BoardScript.instance.GetCellPosition(_targetCell);
		
		_movePercent = 0.0f;
		
		_moving = true;
	}

	public void SetMoveCallback(BoardScript.OnMoveAnimationEnd callback) {
		_onMoveAnimationEnd = callback;
	}

	public void Flip(BoardScript.OnMoveAnimationEnd callback) {
		_isFliped = true;
		_onFlipAnimationEnd = callback;
		_animator.SetTrigger("isFlipped");
		_animator.SetInteger("type", this._type);
		_animator.SetInteger("player", this._player);
		
		// The sign and shadow stay hidden until OnBackUnfipAnimationEnd shows them again.
		GetSign().renderer.enabled = false;
		GetShadow().renderer.enabled = false;
	}
	
	public void OnFlipAnimationEnd() {
		Debug.Log("PieceScript::OnFlipAnimationEnd");
		_onFlipAnimationEnd();
	}
	
	public void Unflip() {
		_isFliped = false;
		_animator.SetTrigger("isUnflipped");
	}
	
	public void OnSignUnfipAnimationEnd() {
		
	}
	
	public void OnBackUnfipAnimationEnd() {
		GetSign().renderer.enabled = true;
		GetShadow().renderer.enabled = true;
	}
	
	public GameObject GetShadow() {
		// Relies on the shadow being child 0 and the sign being child 1 of the piece object.
		return gameObject.transform.GetChild(0).gameObject;
	}
	
	public GameObject GetSign() {
		return gameObject.transform.GetChild(1).gameObject;
	}
}
