using System;
using System.Windows.Forms;

namespace TypingFireworks
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new App());
        }
    }
}
