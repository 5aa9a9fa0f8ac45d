// Stand-in for NGUI (Tasharen Entertainment): a sprite from an atlas. Nothing is drawn; the sprite keeps its name.
public class UISprite : UIWidget {
	public string spriteName;
}
