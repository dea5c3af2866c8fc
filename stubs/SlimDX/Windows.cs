// Stand-in for SlimDX.Windows: a real Windows Forms window and a frame loop that pumps its events.
using System.Windows.Forms;

namespace SlimDX.Windows
{
    public class RenderForm : Form
    {
        public RenderForm(string text)
        {
            Text = text;
        }
    }

    public delegate void MainLoop();

    public static class MessagePump
    {
        /// <summary>
        /// Shows the form and calls mainLoop again and again, pumping events between calls, until
        /// the form is closed (and so disposed), also by Application.Exit.
        /// </summary>
        public static void Run(Form form, MainLoop mainLoop)
        {
            form.Show();
            while (!form.IsDisposed)
            {
                Application.DoEvents();
                if (!form.IsDisposed)
                    mainLoop();
            }
        }
    }
}
