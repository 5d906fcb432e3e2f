// Stand-in for Android's API: Android.Graphics (Paint, Color, Rect, Canvas), drawing through SkiaSharp.
using SkiaSharp;

namespace Android.Graphics;

public struct Color
{
    internal SKColor Value;
    Color(uint argb) { Value = new SKColor(argb); }

    public static Color Black => new Color(0xFF000000);
    public static Color Blue => new Color(0xFF0000FF);
    public static Color Gray => new Color(0xFF808080);
    public static Color Maroon => new Color(0xFF800000);
}

[Flags]
public enum PaintFlags
{
    UnderlineText = 8,
}

public class Paint
{
    public float TextSize { get; set; } = 12;
    public bool FakeBoldText { get; set; }
    public Color Color { get; set; } = Color.Black;
    public float StrokeWidth { get; set; }
    public PaintFlags Flags { get; set; }

    internal SKFont Font() => new SKFont(SKTypeface.Default, TextSize) { Embolden = FakeBoldText };

    internal SKPaint Skia() => new SKPaint { Color = Color.Value, StrokeWidth = StrokeWidth, IsAntialias = true };

    public float MeasureText(string text)
    {
        using var font = Font();
        return font.MeasureText(text);
    }
}

public class Rect
{
    public int Left;
    readonly int Right;

    /// <summary>
    /// Top and bottom are dropped and Right cannot be read, unlike Android's Rect, which keeps all
    /// four edges as public fields.
    /// </summary>
    public Rect(int left, int top, int right, int bottom)
    {
        Left = left;
        Right = right;
    }

    public int Width() => Right - Left;
}

public class Canvas
{
    readonly SKCanvas canvas;

    internal Canvas(SKCanvas canvas) { this.canvas = canvas; }

    public void DrawText(string text, float x, float y, Paint paint)
    {
        using var font = paint.Font();
        using var skia = paint.Skia();
        canvas.DrawText(text, x, y, font, skia);
        if (paint.Flags.HasFlag(PaintFlags.UnderlineText))
        {
            font.GetFontMetrics(out var metrics);
            skia.StrokeWidth = metrics.UnderlineThickness ?? 1;
            float under = y + (metrics.UnderlinePosition ?? 2);
            canvas.DrawLine(x, under, x + font.MeasureText(text), under, skia);
        }
    }

    public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
    {
        using var skia = paint.Skia();
        canvas.DrawLine(startX, startY, stopX, stopY, skia);
    }
}
