// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UIAtlas.Sprite): they hold their values, drawing nothing.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;

	public float alpha { get { return color.a; } set { color.a = value; } }
}

public partial class UILabel : UIWidget
{
	public string text = "";

	// Printed size in font units: longest line (at about half a unit a character) by number of lines.
	public Vector2 relativeSize
	{
		get
		{
			if (string.IsNullOrEmpty(text)) return new Vector2(0f, 0f);
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			return new Vector2(longest * 0.5f, lines.Length);
		}
	}
}

public partial class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;

	public UIAtlas.Sprite GetAtlasSprite() { return new UIAtlas.Sprite { name = spriteName, inner = new Rect(0f, 0f, 1f, 1f) }; }
	public void MakePixelPerfect() { }
}

public partial class UIAtlas
{
	public partial class Sprite
	{
		public string name;
		public Rect inner;
	}
}
