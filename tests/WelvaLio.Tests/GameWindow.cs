using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WelvaLio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaLio.Tests
{
    /// <summary>
    /// The game's main window, started as Program.Main starts it, with the player's keys and
    /// mouse buttons passed to MainFrame's own handlers. Runs in the settings folder under the
    /// test run's HOME, which the README's test command makes new.
    /// </summary>
    public class GameWindow : MainFrame
    {
        public static readonly string SettingsFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WelvaLio V1 Files");

        /// <summary>A new start: no saved game or settings, unless keepSaved.</summary>
        public static GameWindow Start(bool keepSaved = false)
        {
            if (!keepSaved && Directory.Exists(SettingsFolder))
                Directory.Delete(SettingsFolder, true);
            GameWindow frm = new GameWindow();
            frm.Show();
            Application.DoEvents();
            frm.InitForm();
            frm.bIsReady = true;
            frm.Run(10);
            return frm;
        }

        public MenuItem MenuItem(string text)
        {
            foreach (MenuItem top in Menu.MenuItems)
            {
                if (top.Text == text)
                    return top;
                foreach (MenuItem sub in top.MenuItems)
                    if (sub.Text == text)
                        return sub;
            }
            return null;
        }

        public void Press(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
            OnKeyUp(new KeyEventArgs(key));
        }

        public void Click(Point p)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        /// <summary>
        /// Runs the game as Program.Main's loop does: steps a running game by 0.1 s a frame
        /// (so tiles reach their places), otherwise repaints, and pumps the window's events;
        /// for the given frames, then until ms have passed or until is true.
        /// </summary>
        public void Run(int frames, int ms = 0, Func<bool> until = null)
        {
            int end = Environment.TickCount + ms;
            for (int i = 0; i < frames || (Environment.TickCount - end < 0 && (until == null || !until())); i++)
            {
                if (TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
                    TheGame.UpdateObjects(0.1);
                else
                    Invalidate();
                Application.DoEvents();
                if (i >= frames)
                    Thread.Sleep(10);
            }
        }

        /// <summary>A pixel of the client area that the render engine picks as tile (x, y).</summary>
        public Point PixelOf(int x, int y)
        {
            for (int py = 2; py < ClientSize.Height; py += 2)
                for (int px = 2; px < ClientSize.Width; px += 2)
                {
                    int tx = px, ty = py;
                    if (TheGame.RenderEngine.GetStoneCoordsFromScreenPixels(ref tx, ref ty) && tx == x && ty == y)
                        return new Point(px, py);
                }
            throw new InvalidOperationException(string.Format("no pixel shows tile {0},{1}", x, y));
        }

        /// <summary>Lays tile nr at (x, y) of the shown layout, in the tiles and in the saved state.</summary>
        public static void Put(PJLevelData ld, int x, int y, int nr)
        {
            ld.GetTile(x, y).Create(nr, x + ld.sx1, y + ld.sy1, 0);
            ld.GameState.SetTileTo((y + ld.sy1) * ld.GameState.LayoutX + x + ld.sx1, (byte)nr);
        }

        /// <summary>
        /// A pair on the right edge of the 8 x 8 layout, so that a move is always left and a
        /// solitaire game does not end with its play-again question.
        /// </summary>
        public static void KeepAMoveLeft(PJLevelData ld)
        {
            Put(ld, 7, 6, 1);
            Put(ld, 7, 7, 1);
        }

        /// <summary>
        /// Answers the next modal dialog of type T when it opens: answer gets the open dialog,
        /// and the returned action is run inside the dialog's own message loop.
        /// </summary>
        public static DialogAnswer Answer<T>(Action<T> answer) where T : Form
        {
            return new DialogAnswer(typeof(T), f => answer((T)f));
        }

        /// <summary>Presses the Yes (first) menu button of the next dialog of type T.</summary>
        public static DialogAnswer Yes<T>() where T : Form
        {
            return Answer<T>(f => f.Menu.MenuItems[0].PerformClick());
        }

        /// <summary>Presses the No (second) menu button of the next dialog of type T.</summary>
        public static DialogAnswer No<T>() where T : Form
        {
            return Answer<T>(f => f.Menu.MenuItems[1].PerformClick());
        }
    }

    public class DialogAnswer : IDisposable
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        public int Answered;

        public DialogAnswer(Type type, Action<Form> answer)
        {
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType() == type && f.Visible && f.Modal && Answered == 0)
                    {
                        Answered++;
                        timer.Stop();
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
