// Stand-in for Android's API: Android.Graphics.Pdf.PdfDocument, recording each page and writing them as a PDF through SkiaSharp.
using SkiaSharp;

namespace Android.Graphics.Pdf;

public class PdfDocument
{
    readonly List<(PageInfo Info, SKPicture Picture)> pages = new();

    public class PageInfo
    {
        internal int Width, Height;

        public class Builder
        {
            readonly PageInfo info = new PageInfo();

            /// <summary>
            /// pageNumber is dropped, unlike Android, whose PageInfo keeps it for getPageNumber.
            /// </summary>
            public Builder(int pageWidth, int pageHeight, int pageNumber)
            {
                info.Width = pageWidth;
                info.Height = pageHeight;
            }

            public PageInfo Create() => info;
        }
    }

    public class Page
    {
        internal PageInfo Info;
        internal SKPictureRecorder Recorder = new SKPictureRecorder();
        public Canvas Canvas { get; internal set; }
    }

    /// <summary>
    /// Opens a page without checking for an unfinished one, unlike Android, which throws.
    /// </summary>
    public Page StartPage(PageInfo pageInfo)
    {
        var page = new Page { Info = pageInfo };
        page.Canvas = new Canvas(page.Recorder.BeginRecording(new SKRect(0, 0, pageInfo.Width, pageInfo.Height)));
        return page;
    }

    public void FinishPage(Page page)
    {
        pages.Add((page.Info, page.Recorder.EndRecording()));
        page.Recorder.Dispose();
    }

    public void WriteTo(Stream output)
    {
        using var document = SKDocument.CreatePdf(output);
        foreach (var (info, picture) in pages)
        {
            document.BeginPage(info.Width, info.Height).DrawPicture(picture);
            document.EndPage();
        }
        document.Close();
    }

    public void Close()
    {
        foreach (var page in pages)
            page.Picture.Dispose();
        pages.Clear();
    }
}
