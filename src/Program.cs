/*
 * Runs the keycode pairing form as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace nRFreadyPairing
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new nRFreadyPairing.FormKeycodePairingApp());
        }
    }
}
