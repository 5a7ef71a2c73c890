// Stand-in for Unity's UI module (UnityEngine.UI): the members the game's scripts call. Setting a
// Text's text or an Image's sprite prints one line, since standard output is the screen.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		string _text = "";
		public string text
		{
			get => _text;
			set { _text = value; Engine.Show("text " + name + ": " + value); }
		}
	}

	public class Image : Behaviour
	{
		Sprite _sprite;
		public Sprite sprite
		{
			get => _sprite;
			set { _sprite = value; Engine.Show("sprite " + name + ": " + value?.name); }
		}
	}

	public class RawImage : Behaviour
	{
		public Color color = Color.white;
	}

	public class Button : Behaviour { }
}
