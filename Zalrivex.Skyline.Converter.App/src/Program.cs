/*
 * Starts the Windows Forms app with visual styles and runs FormConverter until its window closes
 * or Application.Exit is called.
 */
using System;
using System.Windows.Forms;

namespace Zalrivex.Skyline.Converter.App
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormConverter());
        }
    }
}
