/*
 * Enables visual styles and GDI text rendering for new controls, then runs the message loop until
 * the created Form1 closes.
 */
using System;
using System.Windows.Forms;

namespace Timeman
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
