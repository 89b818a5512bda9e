// Stand-in for PowerPoint's COM application object (Microsoft.Office.Interop.PowerPoint.Application):
// one presentation in memory, the slides of ComData.txt with their titles and notes, its slide show
// running from slide 1. The calls really move the show and switch it between running, black and white;
// each change is logged. Every object attaches to the one running program, which keeps its show for
// the life of the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Stubs.Com
{
    public class PowerPointStandIn : Application, Presentations, SlideShowWindows, Presentation, SlideShowWindow, SlideShowView
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static SlideList slides;
        private static int position = 1;
        private static PpSlideShowState state = PpSlideShowState.ppSlideShowRunning;
        private static Stopwatch shown = Stopwatch.StartNew(), slideShown = Stopwatch.StartNew();
        private static float slideOffset;

        public PowerPointStandIn()
        {
            if (slides != null)
                return;
            slides = new SlideList();
            foreach (var record in ComData.Records().Where(r => r[0] == "slide"))
                slides.Items.Add(new SlideItem(slides.Items.Count + 1, record[1], record[2]));
        }

        public Presentations Presentations
        {
            get { return this; }
        }

        public SlideShowWindows SlideShowWindows
        {
            get { return this; }
        }

        public Presentation ActivePresentation
        {
            get { return this; }
        }

        /// <summary>
        /// Fixed at 1 in this stub, whereas PowerPoint counts the presentations actually open.
        /// </summary>
        int Presentations.Count
        {
            get { return 1; }
        }

        /// <summary>
        /// Fixed at 1 in this stub, whereas PowerPoint counts the running slide show windows.
        /// </summary>
        int SlideShowWindows.Count
        {
            get { return 1; }
        }

        public IEnumerator GetEnumerator()
        {
            yield return this;
        }

        public Slides Slides
        {
            get { return slides; }
        }

        public SlideShowWindow SlideShowWindow
        {
            get { return this; }
        }

        public SlideShowView View
        {
            get { return this; }
        }

        public void First()
        {
            this.GotoSlide(1);
        }

        public void Last()
        {
            this.GotoSlide(slides.Count);
        }

        public void Next()
        {
            // At the last slide, Next stays put in this stub; in PowerPoint it moves on past the
            // last slide toward the end of the show.
            this.GotoSlide(Math.Min(position + 1, slides.Count));
        }

        public void Previous()
        {
            this.GotoSlide(Math.Max(position - 1, 1));
        }

        /// <summary>
        /// This stub ignores ResetSlide and always restarts the slide time at 0. An index out of
        /// range is only logged, where PowerPoint raises an error.
        /// </summary>
        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            if (Index >= 1 && Index <= slides.Count)
            {
                position = Index;
                this.SlideElapsedTime = 0;
            }
            this.Log();
        }

        public PpSlideShowState State
        {
            get { return state; }
            set
            {
                state = value;
                this.Log();
            }
        }

        public float PresentationElapsedTime
        {
            get { return (float)shown.Elapsed.TotalSeconds; }
        }

        public float SlideElapsedTime
        {
            get { return slideOffset + (float)slideShown.Elapsed.TotalSeconds; }
            set
            {
                slideOffset = value;
                slideShown.Restart();
            }
        }

        public int CurrentShowPosition
        {
            get { return position; }
        }

        private void Log()
        {
            logger.Info("slide {0} of {1}: {2}, {3}", position, slides.Count, slides.Items[position - 1].Title.Text, state);
        }

        private class SlideList : Slides
        {
            public List<SlideItem> Items = new List<SlideItem>();

            public int Count
            {
                get { return this.Items.Count; }
            }

            /// <summary>
            /// Counted from 1, as the program's collections are.
            /// </summary>
            public Slide this[object Index]
            {
                get { return this.Items[Convert.ToInt32(Index) - 1]; }
            }

            public IEnumerator GetEnumerator()
            {
                return this.Items.GetEnumerator();
            }
        }

        /// <summary>
        /// A slide with its title shape, and its notes page with the notes placeholder.
        /// </summary>
        private class SlideItem : Slide, SlideRange
        {
            public ShapeItem Title, Notes;

            public SlideItem(int index, string title, string notes)
            {
                this.SlideIndex = index;
                this.Title = new ShapeItem("Title 1", title);
                this.Notes = new ShapeItem("Notes Placeholder 2", notes);
            }

            public int SlideIndex { get; private set; }

            /// <summary>
            /// SlideNumber always equals SlideIndex in this stub; in PowerPoint it also depends on
            /// the presentation's first slide number.
            /// </summary>
            public int SlideNumber
            {
                get { return this.SlideIndex; }
            }

            public Shapes Shapes
            {
                get { return new ShapeList(this.Title, MsoTriState.msoTrue); }
            }

            public SlideRange NotesPage
            {
                get { return this; }
            }

            Shapes SlideRange.Shapes
            {
                get { return new ShapeList(this.Notes, MsoTriState.msoFalse); }
            }
        }

        private class ShapeList : Shapes
        {
            private ShapeItem shape;

            public ShapeList(ShapeItem shape, MsoTriState hasTitle)
            {
                this.shape = shape;
                this.HasTitle = hasTitle;
            }

            public MsoTriState HasTitle { get; private set; }

            public Shape Title
            {
                get { return this.HasTitle == MsoTriState.msoTrue ? this.shape : null; }
            }

            public IEnumerator GetEnumerator()
            {
                yield return this.shape;
            }
        }

        private class ShapeItem : Shape, TextFrame, TextRange
        {
            public ShapeItem(string name, string text)
            {
                this.Name = name;
                this.Text = text;
            }

            public string Name { get; set; }

            public string Text { get; set; }

            public MsoTriState HasTextFrame
            {
                get { return MsoTriState.msoTrue; }
            }

            public TextFrame TextFrame
            {
                get { return this; }
            }

            public MsoTriState HasText
            {
                get { return string.IsNullOrEmpty(this.Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue; }
            }

            public TextRange TextRange
            {
                get { return this; }
            }

            public IEnumerator GetEnumerator()
            {
                yield return this;
            }
        }
    }
}
