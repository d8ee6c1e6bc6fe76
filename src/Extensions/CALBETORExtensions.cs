using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Windows.Media;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

namespace CALBETOR.UtilitiesLibrary.Extensions
{
    /// <summary>
    /// A class that holds useful extension methods that can be used on various objects.
    /// </summary>
    public static class CALBETORExtensions
    {
        /// <summary>
        /// Safely raises an event by creating a temporary, then invoking it.
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        [DebuggerStepThrough()]
        public static void SafeInvoke(this EventHandler evnt, object sender, EventArgs args)
        {
            // A null delegate means no subscribers, and nothing happens. The delegate was copied
            // into the parameter at the call, so handlers added or removed during this loop do not
            // change this round.
            if (evnt != null)
            {
                List<Exception> exceptions = new List<Exception>(evnt.GetInvocationList().Length);
                foreach (EventHandler handler in evnt.GetInvocationList())
                {
                    try
                    {
                        // Each handler is isolated: one throwing does not stop the handlers after
                        // it.
                        handler(sender, args);
                    }
                    catch (Exception e)
                    {
                        exceptions.Add(e);
                    }
                }

                // Failures are rethrown together only after every handler has run; with none, the
                // caller sees no exception.
                if (exceptions.Count > 0)
                    throw new AggregateException("One or more Exceptions threw errors", exceptions);
            }
        }

        /// <summary>
        /// Safely raises an event by creating a temporary, then invoking it.
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        [DebuggerStepThrough()]
        public static void SafeInvoke<T>(this EventHandler<T> evnt, object sender, T args) where T : EventArgs
        {
            // Same rules as the non-generic overload: every handler runs, and failures are
            // collected and thrown together as one AggregateException.
            if (evnt != null)
            {
                List<Exception> exceptions = new List<Exception>(evnt.GetInvocationList().Length);
                foreach (EventHandler<T> handler in evnt.GetInvocationList())
                {
                    try
                    {
                        handler(sender, args);
                    }
                    catch (Exception e)
                    {
                        exceptions.Add(e);
                    }
                }

                if (exceptions.Count > 0)
                    throw new AggregateException("One or more Exceptions threw errors", exceptions);
            }
        }

        /// <summary>
        /// Safely raises an event asyncronously by creating a temporary, then invoking it.
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        [DebuggerStepThrough()]
        public static void AsyncSafeInvoke(this EventHandler evnt, object sender, EventArgs args)
        {
            // Each handler runs on its own task, so their order is not kept, this method returns
            // before any handler finishes, and handler exceptions stay inside their tasks instead
            // of reaching the caller.
            if (evnt != null)
            {
                foreach (EventHandler handler in evnt.GetInvocationList())
                {
                    Task.Factory.StartNew(() => handler(sender, args));
                }
            }
        }

        /// <summary>
        /// Safely raises an event asyncronously by creating a temporary, then invoking it.
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        [DebuggerStepThrough()]
        public static void AsyncSafeInvoke<T>(this EventHandler<T> evnt, object sender, T args) where T : EventArgs
        {
            // Same behaviour as the non-generic overload above.
            if (evnt != null)
            {
                foreach (EventHandler<T> handler in evnt.GetInvocationList())
                {
                    Task.Factory.StartNew(() => handler(sender, args));
                }
            }
        }

        /// <summary>
        /// Gets the color that should be displayed at the given location.
        /// </summary>
        /// <param name="gradient"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Color GetColor(this LinearGradientBrush gradient, double location)
        {
            //Verify a value that would set the locaiton between 0 and 1, where 0 is the start point and 1 is the end point of the gradient.
            double maxLocation = (from n in gradient.GradientStops
                                  select n.Offset).Max();

            // location is measured in gradient stop offsets, not along StartPoint to EndPoint;
            // values outside the stops are clamped, giving the first or last stop colour. An empty
            // GradientStops makes Max throw.
            if (location > maxLocation)
                location = maxLocation;

            double minLocation = (from n in gradient.GradientStops
                                  select n.Offset).Min();

            if (location < minLocation)
                location = minLocation;

            // Get the underlying brush of the gradient stops
            GradientStop stopLower = (from n in gradient.GradientStops
                                      where n.Offset <= location
                                      orderby n.Offset
                                      select n).Last();

            // After clamping at least one stop lies on each side, so Last and First cannot fail.
            // stopLower is the highest offset at or below location and stopHigher the lowest at or
            // above it.
            GradientStop stopHigher = (from n in gradient.GradientStops
                                       where n.Offset >= location
                                       orderby n.Offset
                                       select n).First();

            // Calculate the unit time, which is basically how far into the higher stop we are.
            float unitTime = 0; // Default to 0
            // Equal offsets would divide by zero, so unitTime stays 0 and the lower stop colour is
            // returned. Example: stops at 0.2 and 0.6 with location 0.3 give unitTime (0.3 - 0.2)
            // / 0.4 = 0.25.
            if (stopLower.Offset != stopHigher.Offset)
                unitTime = (float)((location - stopLower.Offset) / (stopHigher.Offset - stopLower.Offset));

            // Return colors
            Color color = new Color();

            // The brush's own ColorInterpolationMode decides whether the blend is done on ScRGB
            // floats or on sRGB bytes.
            if (gradient.ColorInterpolationMode == ColorInterpolationMode.ScRgbLinearInterpolation)
            {
                // In theory this should behave much nicer between colors at the cost of performance.
                float newA = (stopHigher.Color.ScA - stopLower.Color.ScA) * unitTime + stopLower.Color.ScA;
                float newR = (stopHigher.Color.ScR - stopLower.Color.ScR) * unitTime + stopLower.Color.ScR;
                float newG = (stopHigher.Color.ScG - stopLower.Color.ScG) * unitTime + stopLower.Color.ScG;
                float newB = (stopHigher.Color.ScB - stopLower.Color.ScB) * unitTime + stopLower.Color.ScB;

                color = Color.FromScRgb(newA, newR, newG, newB);
            }
            else // Most performant (ColorInterpolationMode.SRgbLinearInterpolation)
            {
                // The byte cast truncates: blending R from 0 to 255 at unitTime 0.3 gives 76.5,
                // stored as 76. Results stay within 0 to 255 because unitTime lies between 0 and
                // 1.
                byte newA = (byte)((stopHigher.Color.A - stopLower.Color.A) * unitTime + stopLower.Color.A);
                byte newR = (byte)((stopHigher.Color.R - stopLower.Color.R) * unitTime + stopLower.Color.R);
                byte newG = (byte)((stopHigher.Color.G - stopLower.Color.G) * unitTime + stopLower.Color.G);
                byte newB = (byte)((stopHigher.Color.B - stopLower.Color.B) * unitTime + stopLower.Color.B);

                color = Color.FromArgb(newA, newR, newG, newB);
            }

            return color;
        }

        /// <summary>
        /// Adds values to the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="item"></param>
        public static void WPFAdd<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, T item)
        {
            // When an Application exists the Add is only queued, so Count read straight after this
            // call may not include item yet; calls queued from one thread run in that order.
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher<T>(collection.Add, item);
        }

        /// <summary>
        /// Clear values from the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        public static void WPFClear<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection)
        {
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher(collection.Clear);
        }

        /// <summary>
        /// Inserts values into the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="item"></param>
        public static void WPFInsert<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, int index, T item)
        {
            // When dispatched, index is checked only as the Insert runs on the UI thread; an
            // out-of-range index throws there, not to this caller.
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher<int, T>(collection.Insert, index, item);
        }

        /// <summary>
        /// Moves values in the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        public static void WPFMove<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, int oldIndex, int newIndex)
        {
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher<int, int>(collection.Move, oldIndex, newIndex);
        }

        /// <summary>
        /// Removes values from the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="item"></param>
        public static void WPFRemove<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, T item)
        {
            // The bool from Remove, which says whether item was found, is discarded.
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher<T, bool>(collection.Remove, item);
        }

        /// <summary>
        /// Removes values at a given index from the observable collection using the WPF Dispatcher.
        /// This method is necessary when changes to the observable collection will be made in a non-UI thread.
        /// </summary>
        /// <param name="collection"></param>
        public static void WPFRemoveAt<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, int index)
        {
            UtilitiesLibrary.Windows.WPFHelperMethods.PerformMethodWithDispatcher<int>(collection.RemoveAt, index);
        }

        /// <summary>
        /// Converts a string to a Stream, which can then be used anywhere a Stream is appropriate.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Stream ToStream(this string str)
        {
            // StreamWriter(Stream) encodes as UTF-8 without a byte order mark. A null str writes
            // nothing, giving an empty stream.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            // The writer is flushed but not disposed, because disposing it would also close the
            // returned stream.
            writer.Flush();
            // Rewound so readers start at the first byte instead of the end.
            stream.Position = 0;
            return stream;
        }
    }
}
