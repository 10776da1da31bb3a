/*
 * Makes a borderless window resizable by dragging elements placed along its edges and corners.
 * Each public helper hands AddResizer an element and the edges it moves. While the element holds
 * mouse capture, every mouse move brings those edges to the pointer and raises OnSizeChange. Width
 * and height never drop below MinSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Client
{
    /// <summary>
    /// 无边框窗口的大小调整：拖动加在窗口边缘和四角的元素来改变窗口大小
    /// </summary>
    public class WindowResizer
    {
        /// <summary>
        /// Smallest width and height, in device-independent units, that dragging allows.
        /// </summary>
        private const double MinSize = 100;
        private Window _Wnd;

        /// <summary>
        /// 窗口大小改变后触发
        /// </summary>
        public event EventHandler OnSizeChange;

        public WindowResizer(Window wnd)
        {
            _Wnd = wnd;
        }

        public void addResizerUp(Rectangle rect) { AddResizer(rect, false, true, false, false); }
        public void addResizerDown(Rectangle rect) { AddResizer(rect, false, false, false, true); }
        public void addResizerLeft(Rectangle rect) { AddResizer(rect, true, false, false, false); }
        public void addResizerRight(Rectangle rect) { AddResizer(rect, false, false, true, false); }
        public void addResizerLeftUp(Border border) { AddResizer(border, true, true, false, false); }
        public void addResizerRightUp(Border border) { AddResizer(border, false, true, true, false); }
        public void addResizerLeftDown(Border border) { AddResizer(border, true, false, false, true); }
        public void addResizerRightDown(Border border) { AddResizer(border, false, false, true, true); }

        /// <summary>
        /// While the element holds the mouse, each move puts the dragged edges under the pointer.
        /// </summary>
        private void AddResizer(FrameworkElement fe, bool bLeft, bool bTop, bool bRight, bool bBottom)
        {
            // Capture keeps moves arriving after the pointer leaves the thin edge element; Handled
            // stops the press from bubbling to the element's ancestors.
            fe.MouseLeftButtonDown += (s, e) => { fe.CaptureMouse(); e.Handled = true; };
            fe.MouseLeftButtonUp += (s, e) => fe.ReleaseMouseCapture();
            fe.MouseMove += (s, e) =>
            {
                if (!fe.IsMouseCaptured)
                {
                    return;
                }
                // Measured relative to the window, so for the left and top edges the coordinate is
                // the pointer's distance from that edge, negative outside it.
                Point pt = e.GetPosition(_Wnd);
                if (bLeft)
                {
                    // With width 500 and the pointer at X -20, dx is -20, so the window moves 20
                    // left and grows to 520. With the pointer at 450, dx is capped at 400, so the
                    // width ends at 100.
                    double dx = Math.Min(pt.X, _Wnd.ActualWidth - MinSize);
                    _Wnd.Left += dx;
                    _Wnd.Width = _Wnd.ActualWidth - dx;
                }
                if (bTop)
                {
                    double dy = Math.Min(pt.Y, _Wnd.ActualHeight - MinSize);
                    _Wnd.Top += dy;
                    _Wnd.Height = _Wnd.ActualHeight - dy;
                }
                if (bRight)
                {
                    // The right and bottom edges simply follow the pointer: X 350 gives width 350,
                    // and X 60 gives 100.
                    _Wnd.Width = Math.Max(pt.X, MinSize);
                }
                if (bBottom)
                {
                    _Wnd.Height = Math.Max(pt.Y, MinSize);
                }
                // Raised on every captured move, even when nothing changed.
                if (OnSizeChange != null)
                {
                    OnSizeChange(_Wnd, EventArgs.Empty);
                }
            };
        }
    }
}
