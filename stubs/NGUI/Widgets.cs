// Stand-in for the NGUI toolkit (global namespace): the widgets (UIRect, UIWidget, UILabel, UIBasicSprite, UISprite, UITexture),
// UIPanel, UIAtlas and UISpriteAnimation. Nothing is drawn: each keeps what is set on it.
using UnityEngine;

/// <summary>Anything drawn on the UI that has an alpha.</summary>
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	/// <summary>The nearest rectangle above this one.</summary>
	public UIRect parent { get { return NGUITools.FindInParents<UIRect>(transform.parent); } }
}

/// <summary>A drawn rectangle: colour, depth, size and texture.</summary>
public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;
	public Texture mainTexture;

	/// <summary>The alpha is the colour's.</summary>
	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public int fontSize = 16;
	public Color effectColor = Color.black;
}

public class UIBasicSprite : UIWidget
{
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	/// <summary>Shows the texture at a Resources path; missing art leaves a blank placeholder.</summary>
	public void ReplaceTexture(string path)
	{
		mainTexture = Resources.Load(path) as Texture;
		if (mainTexture == null)
			mainTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = path };
	}
}

/// <summary>A group of widgets clipped to a region (x, y, width, height) moved by clipOffset.</summary>
public class UIPanel : UIRect
{
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;
	float mAlpha = 1f;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; }
	}

	public float height { get { return baseClipRegion.w; } }
}

/// <summary>A sprite sheet; only passed around.</summary>
public class UIAtlas : MonoBehaviour { }

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
}
