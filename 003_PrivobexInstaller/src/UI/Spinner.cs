/*
 * Draws a 12-spoke busy indicator on a 16×16 canvas that a Viewbox scales to the control's size. A
 * DispatcherTimer recolours the spokes every 100 ms. It stops while the control is unloaded and
 * restarts when the control is loaded again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Privobex.Installer.UI
{
    public sealed class Spinner : ContentControl
    {
        private const int Segments = 12;

        private Line[] lineSegments = new Line[Segments];
        private int highlightIndex;
        private DispatcherTimer timer;
        
        public Spinner()
        {
            var canvas = new Canvas() { Width = 16, Height = 16 };

            for (int i = 0; i < Segments; i++)
            {
                // Spoke i points at angle i·30° and spans radius 5 to 7 around the centre (8, 8).
                // For example, i = 3 gives x = 0, y = 1, so the line runs from (8, 13) to (8, 15).
                // Because WPF's y axis points down, that spoke is straight below the centre.
                var x = Math.Cos(i / (double)Segments * Math.PI * 2);
                var y = Math.Sin(i / (double)Segments * Math.PI * 2);

                lineSegments[i] = new Line()
                {
                    X1 = x * 5 + 8,
                    Y1 = y * 5 + 8,
                    X2 = x * 7 + 8,
                    Y2 = y * 7 + 8,
                    StrokeThickness = 1.5,
                    Stroke = Brushes.LightGray,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };

                canvas.Children.Add(lineSegments[i]);
            }

            this.Content = new Viewbox() { Child = canvas };

            // The timer starts in the constructor, stops when the control leaves the visual tree
            // and starts again when it comes back.
            this.timer = new DispatcherTimer(
                new TimeSpan(0, 0, 0, 0, 100),
                DispatcherPriority.Render,
                this.UpdateHighlight,
                this.Dispatcher
            );

            this.timer.Start();
            this.Unloaded += (s, e) => this.timer.Stop();
            this.Loaded += (s, e) => this.timer.Start();
        }

        /// <summary>
        /// Each tick moves a short trail one spoke forward. Starting at index 0, the tick sets
        /// spoke 10 light gray, spoke 11 gray and spoke 0 black, then advances to index 1 and sets
        /// it black. The result is two black spokes ahead of one gray spoke.
        /// </summary>
        private void UpdateHighlight(object source, EventArgs e)
        {
            this.lineSegments[WrapIndex(this.highlightIndex - 2)].Stroke = Brushes.LightGray;
            this.lineSegments[WrapIndex(this.highlightIndex - 1)].Stroke = Brushes.Gray;
            this.lineSegments[this.highlightIndex].Stroke = Brushes.Black;
            this.highlightIndex = WrapIndex(this.highlightIndex + 1);
            this.lineSegments[this.highlightIndex].Stroke = Brushes.Black;
        }

        /// <summary>
        /// The index is corrected by one lap only, which is enough because the callers pass offsets
        /// from −2 to +1. For example, −2 becomes 10 and 12 becomes 0.
        /// </summary>
        private static int WrapIndex(int index)
        {
            if (index < 0)
                return Segments + index;
            else if (index >= Segments)
                return index - Segments;
            else
                return index;
        }
    }
}
