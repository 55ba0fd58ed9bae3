using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// A form that only gives a worker thread its own window handle and message loop (the online
    /// clients, the route finder, the taxi guide's gauge server). Asked to show, it makes its
    /// handle and is loaded, since Mono's loop runs a thread's timers only once its form is
    /// loaded, but its window is never mapped: Mono's X11 driver breaks when a second thread maps,
    /// focuses or paints a window while the main window paints.
    /// </summary>
    public class UnmappedForm : Form
    {
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                OnCreateControl();
            }
            base.SetVisibleCore(false);
        }
    }
}
