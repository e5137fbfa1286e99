/*
 * Provides shared WPF drawing resources: one blue brush and two small icon geometries. Each is
 * built on first read of its public property through Lazy<T> and frozen before it is cached.
 * Freezing makes the objects read-only and lets them be shared across elements and threads, so a
 * caller that needs a changed copy must clone it. The geometries use a grid of about 12 by 12
 * units (coordinates run from 0 to 12.1), so consumers scale them to the size they draw at.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Privobex.Installer.UI
{
    public static class OptimizedResources
    {
        public static Brush ButtonBlueBrush => buttonBlueBrush.Value;

        public static StreamGeometry SuccessGeometry => successGeometry.Value;

        public static StreamGeometry FailureGeometry => failureGeometry.Value;

        /// <summary>
        /// The colour is RGB (72, 114, 157). It is passed through Freeze inline so the Lazy factory
        /// stays a single expression.
        /// </summary>
        private static readonly Lazy<Brush> buttonBlueBrush = new Lazy<Brush>(() => Freeze(new SolidColorBrush(Color.FromRgb(72, 114, 157))));

        /// <summary>
        /// Lazy&lt;T&gt; created from a delegate alone uses ExecutionAndPublication mode, so each
        /// factory runs once even if several threads read the property at the same moment.
        /// </summary>
        private static readonly Lazy<StreamGeometry> successGeometry = new Lazy<StreamGeometry>(CreateSuccessGeometry);
        private static readonly Lazy<StreamGeometry> failureGeometry = new Lazy<StreamGeometry>(CreateFailureGeometry);

        private static StreamGeometry CreateSuccessGeometry()
        {
            var geometry = new StreamGeometry();
            var context = geometry.Open();
            // The check mark is one filled, unclosed figure: its outline runs from the top-right
            // (11.3, 2.4) down to the tip (3.8, 9.9), up the short left arm and back toward the
            // start. Each PolyLineTo segment is stroked without smooth joins.
            context.BeginFigure(new Point(11.3, 2.4), true, false);
            context.PolyLineTo(
                new[] {
                    new Point(3.8, 9.9),
                    new Point(0, 6.2),
                    new Point(1.1, 5.1),
                    new Point(3.8, 7.7),
                    new Point(10.1, 1.3),
                },
                true,
                false
            );
            // The context must be closed to commit the figures before the geometry is frozen and
            // returned. Freezing an open geometry would not capture the drawn content.
            context.Close();
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Builds a warning icon from four figures: a rounded outer triangle, a closed inner
        /// triangle inset from it, a vertical bar and a small dot.
        /// </summary>
        private static StreamGeometry CreateFailureGeometry()
        {
            var geometry = new StreamGeometry();
            var context = geometry.Open();

            // triangle
            context.BeginFigure(new Point(6, 0), true, false);
            context.PolyLineTo(
                new[] {
                    new Point(6.2, 0),
                    new Point(6.4, .1),
                    new Point(6.6, .3),
                    new Point(6.8, .5),
                    new Point(11.9, 10.7),
                    new Point(12.1, 11.2),
                    new Point(12, 11.6),
                    new Point(11.7, 11.9),
                    new Point(11.2, 12),
                    new Point(.9, 12),
                    new Point(.4, 11.9),
                    new Point(.1, 11.6),
                    new Point(0, 11.2),
                    new Point(.2, 10.7),
                    new Point(5.3, .5),
                    new Point(5.5, .3),
                    new Point(5.7, .1),
                    new Point(5.9, 0),
                    new Point(6, 0),
                },
                true,
                false
            );
            // StreamGeometry's default fill rule is EvenOdd. This inset triangle therefore cuts a
            // hole in the outer one and leaves a filled ring. The bar and dot lie inside both
            // triangles and their own figure, three figures deep, so they are filled again.
            context.BeginFigure(new Point(6, 1.1), true, true);
            context.PolyLineTo(
                new[] {
                    new Point(1, 11.1),
                    new Point(11, 11.1),
                    new Point(6, 1.1)
                },
                true,
                false
            );

            // vertical bar
            context.BeginFigure(new Point(6, 8.2), true, false);
            context.PolyLineTo(
                new[] {
                    new Point(6.3, 8.1),
                    new Point(6.5, 7.9),
                    new Point(6.7, 7.7),
                    new Point(6.8, 7.4),
                    new Point(6.8, 5.2),
                    new Point(6.7, 4.9),
                    new Point(6.5, 4.7),
                    new Point(6.3, 4.5),
                    new Point(6, 4.5),
                    new Point(5.7, 4.6),
                    new Point(5.5, 4.8),
                    new Point(5.3, 4.9),
                    new Point(5.2, 5.2),
                    new Point(5.2, 7.4),
                    new Point(5.3, 7.7),
                    new Point(5.5, 7.9),
                    new Point(5.7, 8.1),
                    new Point(6, 8.2),
                },
                true,
                false
            );

            // bottom circle
            context.BeginFigure(new Point(6.7, 9.7), true, false);
            context.PolyLineTo(
                new[] {
                    new Point(6.6, 9.4),
                    new Point(6.4, 9.2),
                    new Point(6.3, 9),
                    new Point(6, 9),
                    new Point(5.7, 9),
                    new Point(5.5, 9.2),
                    new Point(5.3, 9.4),
                    new Point(5.2, 9.7),
                    new Point(5.3, 10),
                    new Point(5.5, 10.2),
                    new Point(5.7, 10.4),
                    new Point(6, 10.5),
                    new Point(6.3, 10.4),
                    new Point(6.5, 10.2),
                    new Point(6.7, 10),
                    new Point(6.7, 9.7)
                },
                true,
                false
            );

            context.Close();
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Freezes the given object and returns that same instance, so it can be used inside an
        /// initializer expression. Freeze throws if the object cannot be frozen.
        /// </summary>
        private static T Freeze<T>(T instance) where T : Freezable
        {
            instance.Freeze();
            return instance;
        }
    }
}
