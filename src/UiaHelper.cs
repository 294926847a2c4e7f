using System;
using Point = System.Drawing.Point;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;

namespace TypingFireworks
{
    /// <summary>
    /// UI Automation on its own thread.
    ///
    /// UIA calls are never made on the caller's thread. One query is in flight at a time: while one
    /// is outstanding, lookups return null, so a slow application cannot queue a pile of COM round
    /// trips.
    /// </summary>
    sealed class UiaHelper
    {
        public sealed class Answer
        {
            public bool IsPassword;
            public bool Editable;
            public CaretInfo Caret;
            public CaretInfo Element;
        }

        readonly Thread thread;
        readonly object gate = new object();
        /// <summary>
        /// asked and answered are sequence numbers. A query is answered when answered reaches the
        /// number it took.
        /// </summary>
        int asked;
        int answered;
        bool busy;
        bool wantCaret;
        Answer answer;

        public UiaHelper()
        {
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "uia";
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        /// Runs one query up front so later ones are quicker.
        public void Warm()
        {
            Query(false, 3000);
        }

        public Answer Query(bool caret, int timeoutMs)
        {
            lock (gate)
            {
                // A timed-out query leaves busy set until the worker finishes it. Until then every
                // call returns null, and the late answer is never read.
                if (busy) return null;
                busy = true;
                wantCaret = caret;
                int n = ++asked;
                Monitor.PulseAll(gate);

                // Waiting against a fixed deadline keeps wakes from other pulses from extending
                // the total wait.
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (answered != n)
                {
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return null;
                    Monitor.Wait(gate, left);
                }
                return answer;
            }
        }

        void Run()
        {
            for (;;)
            {
                int n;
                bool wantCaret;
                lock (gate)
                {
                    while (asked == answered) Monitor.Wait(gate);
                    n = asked;
                    wantCaret = this.wantCaret;
                }

                Answer a = null;
                try { a = Ask(wantCaret); }
                catch (Exception) { a = null; } // a provider can throw mid-query; nothing is owed

                lock (gate)
                {
                    // A failed or empty lookup stores null, which the caller treats like a
                    // timeout.
                    answer = a;
                    answered = n;
                    busy = false;
                    Monitor.PulseAll(gate);
                }
            }
        }

        static Answer Ask(bool wantCaret)
        {
            AutomationElement el = AutomationElement.FocusedElement;
            if (el == null) return null;

            var a = new Answer { IsPassword = el.Current.IsPassword };
            // IsPassword is always filled in; Editable, Caret and Element are filled only when a
            // caret was asked for.
            if (!wantCaret) return a;

            a.Editable = IsEditable(el);

            object p;
            if (el.TryGetCurrentPattern(TextPattern.Pattern, out p))
            {
                TextPatternRange[] sel = ((TextPattern)p).GetSelection();
                // With several selections, the last one is used.
                if (sel != null && sel.Length > 0) a.Caret = CaretOf(sel[sel.Length - 1]);
            }

            Rect r = el.Current.BoundingRectangle;
            if (!r.IsEmpty && r.Width > 0 && r.Height > 0)
            {
                // The fallback point sits 24 px in from the left, or at the middle for narrower
                // elements, and is vertically centred; height is capped at 40. Example: 300x60 at
                // (100,200) gives point (124,230) and height 40.
                int h = (int)Math.Min(r.Height, 40);
                a.Element = new CaretInfo
                {
                    Point = new Point((int)(r.Left + Math.Min(24, r.Width / 2)), (int)(r.Top + r.Height / 2)),
                    Height = h,
                    Source = "element"
                };
            }
            return a;
        }

        static bool IsEditable(AutomationElement e)
        {
            ControlType t = e.Current.ControlType;
            if (t == ControlType.Edit) return true;
            // These container-like types count as editable only when a ValuePattern reports them
            // writable.
            if (t != ControlType.Document && t != ControlType.Pane && t != ControlType.Custom &&
                t != ControlType.Group && t != ControlType.ComboBox && t != ControlType.Spinner) return false;
            object o;
            if (e.TryGetCurrentPattern(ValuePattern.Pattern, out o)) return !((ValuePattern)o).Current.IsReadOnly;
            return false;
        }

        /// A caret is a zero-width selection, which may have no bounding rectangle.
        ///
        /// When the selection itself gives none, the character after it is tried, then the
        /// character before.
        static CaretInfo CaretOf(TextPatternRange range)
        {
            Rect[] rects = range.GetBoundingRectangles();
            if (rects != null && rects.Length > 0 && rects[rects.Length - 1].Height > 0)
            {
                Rect last = rects[rects.Length - 1];
                return Make(last.Right, last.Top, last.Height);
            }

            TextPatternRange probe = range.Clone();
            // A return of zero means no character follows, for example at the end of the text.
            if (probe.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Character, 1) != 0)
            {
                rects = probe.GetBoundingRectangles();
                // The caret is at the left edge of the following character.
                if (rects != null && rects.Length > 0 && rects[0].Height > 0)
                    return Make(rects[0].Left, rects[0].Top, rects[0].Height);
            }

            probe = range.Clone();
            if (probe.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -1) != 0)
            {
                rects = probe.GetBoundingRectangles();
                if (rects != null && rects.Length > 0 && rects[rects.Length - 1].Height > 0)
                {
                    Rect last = rects[rects.Length - 1];
                    return Make(last.Right, last.Top, last.Height);
                }
            }
            return null;
        }

        static CaretInfo Make(double x, double top, double height)
        {
            return new CaretInfo
            {
                Point = new Point((int)Math.Round(x), (int)Math.Round(top + height / 2)),
                Height = (int)Math.Round(height),
                Source = "uia"
            };
        }
    }
}
