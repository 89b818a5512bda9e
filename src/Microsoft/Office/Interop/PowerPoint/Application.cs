using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// The program's application object, with the members PowerPointController calls. There is no
    /// type library here: `new Application()` creates the class that stands in for the program
    /// (stubs/Com).
    /// </summary>
    [ComImport, Guid("5f8844dc-48a5-43a0-8ee1-3b16f5a94565"), CoClass(typeof(Stubs.Com.PowerPointStandIn))]
    public interface Application
    {
        Presentations Presentations { get; }
        SlideShowWindows SlideShowWindows { get; }
        Presentation ActivePresentation { get; }
    }

    /// <summary>
    /// What the collections have in common; each declares its own Count.
    /// </summary>
    public interface Collection
    {
    }

    public interface Presentation
    {
        Slides Slides { get; }
        SlideShowWindow SlideShowWindow { get; }
    }

    /// <summary>
    /// SlideIndex is the slide's position in the presentation, SlideNumber the number shown on it.
    /// </summary>
    public interface Slide
    {
        Shapes Shapes { get; }
        int SlideIndex { get; }
        int SlideNumber { get; }
        SlideRange NotesPage { get; }
    }

    /// <summary>
    /// The notes page of a slide: its shapes hold the notes placeholder.
    /// </summary>
    public interface SlideRange
    {
        Shapes Shapes { get; }
    }
}
