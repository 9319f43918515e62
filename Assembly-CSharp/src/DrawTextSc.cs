using UnityEngine;

/// <summary>
/// Draws onto a texture at pixel positions counted from its top-left corner: another texture,
/// blended by alpha and clipped at the edges, or a text with the font's glyphs.
/// </summary>
public static class DrawTextSc
{
    public static void drawTextureOnTx(Texture2D target, Texture2D source, int x, int y)
    {
        for (int j = 0; j < source.height; j++)
        {
            for (int i = 0; i < source.width; i++)
            {
                int tx = x + i;
                int ty = target.height - 1 - (y + j);
                if (tx < 0 || ty < 0 || tx >= target.width || ty >= target.height)
                {
                    continue;
                }
                Color s = source.GetPixel(i, source.height - 1 - j);
                Color d = target.GetPixel(tx, ty);
                target.SetPixel(tx, ty, new Color(s.r * s.a + d.r * (1 - s.a), s.g * s.a + d.g * (1 - s.a), s.b * s.a + d.b * (1 - s.a), s.a + d.a * (1 - s.a)));
            }
        }
    }

    /// <summary>
    /// Each glyph is copied out of the font texture and the pen moves on by its advance.
    /// </summary>
    public static void DrawText(Texture2D target, string text, int x, int y, Font font, Texture2D fontTexture, int fontSize)
    {
        font.RequestCharactersInTexture(text);
        foreach (char c in text)
        {
            CharacterInfo ch;
            if (!font.GetCharacterInfo(c, out ch, fontSize))
            {
                continue;
            }
            int sx = (int)(ch.uvBottomLeft.x * fontTexture.width);
            int sy = (int)(ch.uvBottomLeft.y * fontTexture.height);
            Texture2D glyph = new Texture2D(ch.glyphWidth, ch.glyphHeight);
            glyph.SetPixels(fontTexture.GetPixels(sx, sy, ch.glyphWidth, ch.glyphHeight));
            drawTextureOnTx(target, glyph, x + ch.minX, y - ch.minY);
            x += ch.advance;
        }
    }
}
