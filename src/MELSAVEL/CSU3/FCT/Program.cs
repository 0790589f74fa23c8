/*
 * Enables visual styles and runs the main form on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

using MELSAVEL.CSU3.FCT.View;

namespace MELSAVEL.CSU3.FCT
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
