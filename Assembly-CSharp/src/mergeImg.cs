/*
 * Composes a shareable challenge image by copying a background texture and stamping two profile
 * sprites, a star badge, a centered message, two scores and a world-level label onto it at fixed
 * pixel positions. The message and level text go through renderTextTexture, which renders a hidden
 * UI Text through a dedicated camera and reads the result back. The scores are drawn with
 * DrawTextSc.DrawText from a font and font texture. Both text measuring and rendering read
 * m_TextGenText.fontSize, so the size must be set before each pair of calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class mergeImg : MonoBehaviour
{
    public Texture2D background;
    Texture2D watermark;
    Texture2D watermark2;
    public Sprite aBottom;
    public Sprite aTop;
    public OGScores ogscores;
    public VelnefenFunc andyfunc;
    public fbImagesGet fbimagesget;
    public Texture2D chall3stars;
    public GameObject challDebug;
    public bool debugChall;
    public DesignScores designscores;
    public FacebookSettingsEditor fbset;
    public Font myFont;
    Font fontedit;
    Texture2D tex;
    Texture2D tex3;
    public Texture2D fontTx;
    public Font myFont40;
    public Texture2D fontTx40;
    public GameObject m_TextGenCanvas;
    public Text m_TextGenText;
    public Camera m_TextGenCamera;
    public RenderTexture oldTexture;
    int fontSize = 64;



    void Start()
    {
    }

    /// <summary>
    /// Returns a new texture and only reads the background. friendsprite fills the right slot and
    /// usersprite the left, while t and i are indices passed to andyfunc.getTable.
    /// </summary>
    public Texture2D AddWatermark2(string messagepost, int t, int i, bool starsrigth, Sprite friendsprite, Sprite usersprite)
    {
        // Both sprites are copied out of their source textures, so those textures must be readable
        // or GetPixels throws.
        watermark = ConvertSpriteToTexture(friendsprite);
        watermark2 = ConvertSpriteToTexture(usersprite);

        Color[] background_pix = background.GetPixels();
        // Drawing goes onto this copy, so the shared background asset stays unchanged between
        // calls.
        Texture2D merge_img = new Texture2D(background.width, background.height, TextureFormat.ARGB32, false);
        merge_img.SetPixels(background_pix);

        Color[] watermark_pix = watermark.GetPixels();
        Texture2D merge_img2 = new Texture2D(watermark.width, watermark.height, TextureFormat.ARGB32, false);
        merge_img2.SetPixels(watermark_pix);

        Color[] watermark_pix2 = watermark2.GetPixels();
        Texture2D merge_img3 = new Texture2D(watermark2.width, watermark2.height, TextureFormat.ARGB32, false);
        merge_img3.SetPixels(watermark_pix2);


		int addTexture1posX = 0;
		int addTexture1posY = 0;
        int addTexture2posX = 0;
        int addTexture2posY = 0;

		int posY = 0;

		int addFont1posX = 0;
        int addFont1posY = 0;

        int addFont2posX = 0;
        int addFont2posY = 0;

		int addFont3posX = 0;
		int addFont3posY = 0;


		// All addTexture and addFont offsets are zero, so the fixed numbers are the final
		// positions: the friend picture is drawn at (615, 120).
		int text_addX = 615 + addTexture1posX;
		int text_addY = 120 + addTexture1posY;
		

		DrawTextSc.drawTextureOnTx(merge_img, merge_img2, text_addX, text_addY);

		text_addX = 132 + addTexture2posX;
		text_addY = 120 + addTexture2posY;


		DrawTextSc.drawTextureOnTx(merge_img, merge_img3, text_addX, text_addY);





		posY = 310;
		// The badge goes under the right picture at x 585 when starsrigth is true, otherwise under
		// the left one at x 98, both at y 310.
		if (starsrigth)
		{
			text_addX = 585 + addFont1posX;
		}
		else
		{
			text_addX = 98 + addFont1posX;
		}
	
		text_addY = posY;


		DrawTextSc.drawTextureOnTx(merge_img, chall3stars, text_addX, text_addY);

        // The size is set first because CalculateLengthOfMessage and renderTextTexture both read
        // m_TextGenText.fontSize. Centering subtracts half the measured width from 470, so a
        // 300-pixel message starts at x 320.
        m_TextGenText.fontSize = 42;
        DrawTextSc.drawTextureOnTx(merge_img, renderTextTexture(messagepost), 470 - CalculateLengthOfMessage(messagepost, m_TextGenText.font)/2, 350 + addFont1posY);

		// rowI comes from index i and is drawn on the left at x 175, and rowT comes from t and is
		// drawn on the right at x 655, both at y 455.
		int rowI = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 3));
		int rowT = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, t, 3));


		// The friend level is looked up with index i, read through getItem with key "level", and
		// converted by levelsToWorld into the label shown at the top.
		string friendLevel = andyfunc.getTable(ogscores.listOrderLevel, 8, i, 6).ToString();

		string levelF = andyfunc.getItem(friendLevel, "level", 1);

		levelF = fbset.levelsToWorld(levelF);


		text_addX = 175 + addFont2posX;
		text_addY = 455 + addFont2posY;
		DrawTextSc.DrawText(merge_img, rowI.ToString(), text_addX, text_addY, myFont, fontTx, fontSize);

		text_addX = 655 + addFont2posX;
		text_addY = 455 + addFont2posY;
		DrawTextSc.DrawText(merge_img, rowT.ToString(), text_addX, text_addY, myFont, fontTx, fontSize);


        // The size is set back to 64 before measuring the level label, which is centered on x 460
        // at y -8.
        m_TextGenText.fontSize = 64;
        DrawTextSc.drawTextureOnTx(merge_img, renderTextTexture(levelF), 460 - CalculateLengthOfMessage(levelF, m_TextGenText.font) / 2, -8 + addFont3posY);

		
		

		// Apply uploads every pixel change before the texture is shown or returned.
		merge_img.Apply();
		if (debugChall == true)
		{
            challDebug.SetActive(true);
			// The preview goes to the first RawImage found on this object or its children.
			GetComponentInChildren<RawImage>().texture = merge_img;
		}
		else
		{
			challDebug.SetActive(false);
		}
        return merge_img;
	}


	

    /// <summary>
    /// Sums each glyph's maxX rather than its advance. RequestCharactersInTexture runs first so
    /// GetCharacterInfo can find the glyphs, and any character it still lacks adds nothing.
    /// </summary>
    int GetSize(Font font, string text)
    {
        int width = 0;

        font.RequestCharactersInTexture(text);

        foreach (char i in text)
        {
            CharacterInfo characterInfo;
            if (font.GetCharacterInfo(i, out characterInfo))
            {
                width += characterInfo.maxX;
            }
        }

        return width;
    }

    /// <summary>
    /// Sums each glyph's advance at m_TextGenText.fontSize, so the result depends on the size the
    /// caller set beforehand.
    /// </summary>
    private int CalculateLengthOfMessage(string message, Font textfont)
    {
        // Total length of message in pixels.
        int totalLength = 0;
        // Let's create CharacterInfo instance.
        CharacterInfo characterInfo = new CharacterInfo();

        // for every character in our message.
        char[] charArr = message.ToCharArray();
        foreach (char c in charArr)
        {
            // Getting CharacterInfo for font, character c
            // of font size equal Text font size 
            // and writing it to characterInfo variable.
            textfont.GetCharacterInfo(c, out characterInfo, m_TextGenText.fontSize);
            // Adding Character with into totalLegth
            totalLength += characterInfo.advance;
        }

        return totalLength;
    }





    /// <summary>
    /// The size comes from sprite.rect and the pixels from sprite.textureRect, so only the sprite's
    /// own region is copied out of a possibly shared atlas texture.
    /// </summary>
    private Texture2D ConvertSpriteToTexture(Sprite sprite)
    {
        Texture2D texture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
        Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                (int)sprite.textureRect.y,
                                                (int)sprite.textureRect.width,
                                                (int)sprite.textureRect.height);
        texture.SetPixels(pixels);
        texture.Apply();

        return texture;
    }

    /// <summary>
    /// Each call allocates a new texture the size of the camera's target texture, holding whatever
    /// the camera drew with the current text.
    /// </summary>
    Texture2D renderTextTexture(string message)
    {
        // Setting text of Text component.
        m_TextGenText.text = message;

        // Saving active texture to oldTexture.
        oldTexture = RenderTexture.active;

        // Activating Text Gen Canvas, and enabled Text Gen Camera to render our new text texture.
        m_TextGenCanvas.gameObject.SetActive(true);
        m_TextGenCamera.enabled = true;

        // Rendering texture.
        m_TextGenCamera.Render();

        // Deactivating Text Gen Canvas, and disabled Text Gen Camera after texture is rendered.
        m_TextGenCanvas.gameObject.SetActive(false);
        m_TextGenCamera.enabled = false;

        // Making our new texture active. 
        RenderTexture.active = m_TextGenCamera.targetTexture;

        // Convertion and saving texture to Texture2D format.
        Texture2D renderedTexture = new Texture2D(m_TextGenCamera.targetTexture.width, m_TextGenCamera.targetTexture.height);
        // ReadPixels copies from RenderTexture.active, which is why the target texture is made
        // active just before. Active is restored afterwards so later rendering is unaffected.
        renderedTexture.ReadPixels(new Rect(0, 0, m_TextGenCamera.targetTexture.width, m_TextGenCamera.targetTexture.height), 0, 0);
        renderedTexture.Apply();

        // Recovering old (saved) texture to RenderTexture.active.
        RenderTexture.active = oldTexture;
        return renderedTexture;
    }
}
