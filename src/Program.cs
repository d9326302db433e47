/*
 * Starts the effects player: PixelEditor.exe [EFFECT [SETTINGS [PALETTE]]] or
 * PixelEditor.exe EFFECT --import PROGRAM KEY=VALUE ...
 */
using System;
using System.Windows.Forms;

namespace ZenriVel.PixelEditor
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args));
        }
    }
}
