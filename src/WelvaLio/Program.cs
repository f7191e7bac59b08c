/*
 * Starts the game form and then runs its own message loop: while the game plays it steps objects
 * by elapsed seconds about every 10 ms, otherwise it repaints every 200 ms.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace WelvaLio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
          System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
          // The form is shown and pumped once before InitForm, so it appears before setup starts.
          MainFrame frmMain = new MainFrame();
          frmMain.Show();
          Application.DoEvents();
          frmMain.InitForm();
          frmMain.bIsReady = true;
          int t0 = Environment.TickCount;
          int t1 = 0;
          while (frmMain.bIsReady)
          {
            if (frmMain.TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
            {
              t1 = t0;
              t0 = Environment.TickCount;
              // Elapsed ticks become seconds: ticks 5000 then 5016 pass 0.016. Unchecked int
              // subtraction keeps the difference right even when TickCount wraps.
              frmMain.TheGame.UpdateObjects((t0 - t1) / 1000f);
              Thread.Sleep(10);
            }
            else
            {
              frmMain.Invalidate();
              Thread.Sleep(200);
              // a pause or the start screen is no time for the objects to move in
              t0 = Environment.TickCount;
            };
            // With no Application.Run, this pump alone lets the form handle input and paint.
            Application.DoEvents();
          };
        }

        static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
          string strExMsg = e.ExceptionObject.ToString();
          MessageBox.Show(strExMsg);
        }
    }
}
