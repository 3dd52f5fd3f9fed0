/*
 * Declares three blend mode values, Copy, AlphaBlend and AlphaComposite, numbered 0 to 2 by
 * default.
 */
namespace EmberPlusView.Drawing
{
    public enum RenderBitmapBlendMode
    {
        Copy, AlphaBlend, AlphaComposite
    }
}
