/*
 * Runs the real game window inside the test process: each test resets the static Model and View
 * state, shows a fresh _Main, and drives it through button clicks and its protected mouse
 * handlers. Work the form finishes later, such as scoring and clearing tiles, is awaited by
 * pumping the message loop until a label shows the expected text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Model and View keep the game in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KazuPittan.Tests {
    public class GameTests : IDisposable {
        private _Main form;

        /// <summary>
        /// xUnit builds a new instance per test, so this reset runs before every test and clears
        /// the board, any drag in progress and the cells waiting to vanish.
        /// </summary>
        public GameTests() {
            // A new form sets View up again on its first Paint, on an empty board.
            View.is_initialized = false;
            Model.initialize();
            Model.pos_dragged_panel = Model.Position.Empty();
            Model.to_be_vanished.Clear();
        }

        public void Dispose() {
            if (form != null) form.Dispose();
        }

        /// <summary>
        /// Processes window messages every 10 ms until the condition holds or 5 s pass, then
        /// asserts it, so a timeout fails the test instead of hanging it.
        /// </summary>
        private static void Pump(Func<bool> done) {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private void Open() {
            form = new _Main();
            form.Show();
            // Waits for the first Paint so View's layout exists before any cell coordinates are
            // used.
            Pump(() => View.is_initialized);
        }

        private string Text(string name) {
            return form.Controls[name].Text;
        }

        private static string Row(int y) {
            string buf = "";
            // Concatenates row y from left to right; an empty cell reads as a space.
            for (int x = 0; x < Model.PANEL_NUMBER_H; x++) buf += Model.getPanel(x, y);
            return buf;
        }

        // Raises the form's mouse event at the centre of cell (x, y), as the pointer would.
        private void Mouse(string raise, int x, int y) {
            Rectangle r = View.PanelRegion(x, y);
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            // OnMouseDown, OnMouseMove and OnMouseUp are protected on Control, so they are looked
            // up by name and invoked on the form through reflection.
            typeof(Control).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { e });
        }

        [Fact]
        public void StartShowsTitleIconAndScore() {
            Open();
            Assert.Equal("かずぴったん", form.Text);
            Assert.Equal(16, form.Icon.Width);
            Assert.Equal("現在の得点: 0点", Text("lbPoints"));
        }

        [Fact]
        public void PushRowRollsTargetAndCostsAPoint() {
            Open();
            Button push = (Button)form.Controls["button1"];
            push.PerformClick();
            int target = int.Parse(Text("lbTargetNumber").Replace("を作れ！", ""));
            Assert.InRange(target, 0, 19);
            Assert.Equal("現在の得点: -1点", Text("lbPoints"));
            string bottom = Row(7);
            Assert.Matches("^[０-９＋－×÷]{5}$", bottom);
            // A push fills only the bottom row; the row above stays empty until the next push
            // lifts it.
            Assert.Equal(Model.EMPTY_ROW, Row(6));
            push.PerformClick();
            Assert.Equal(bottom, Row(6));
            for (int i = 0; i < 6; i++) push.PerformClick();
            Assert.NotEqual(Model.EMPTY_ROW, Row(0));
            string top = Row(0);
            // Eight pushes fill all eight rows, so the ninth leaves the top row unchanged while
            // still costing a point, giving −9.
            push.PerformClick();
            Assert.Equal(top, Row(0));
            Assert.Equal("現在の得点: -9点", Text("lbPoints"));
        }

        [Fact]
        public void DragSwapsTilesAndLetsThemFall() {
            Open();
            Model.setPanel(0, 7, '１');
            Model.setPanel(1, 7, '２');
            Model.setPanel(0, 6, '３');
            Model.setPanel(0, 5, '４');
            Model.setPanel(0, 4, '５');
            // Pressing on the empty cell (3, 7) starts no drag.
            Mouse("OnMouseDown", 3, 7);
            Assert.True(Model.pos_dragged_panel.empty);

            Mouse("OnMouseDown", 0, 7);
            // Moving the pressed tile into the next cell swaps １ and ２, and the drag follows the
            // tile to (1, 7).
            Mouse("OnMouseMove", 1, 7);
            Assert.Equal("２１   ", Row(7));
            Assert.Equal(new Model.Position(1, 7), Model.pos_dragged_panel);
            Mouse("OnMouseUp", 1, 7);
            Assert.True(Model.pos_dragged_panel.empty);

            // ４ moves over the gap at (1, 6) and falls into it, which ends the drag; ５ falls in.
            Mouse("OnMouseDown", 0, 5);
            Mouse("OnMouseMove", 1, 5);
            Assert.True(Model.pos_dragged_panel.empty);
            Assert.Equal('４', Model.getPanel(1, 6));
            Assert.Equal('５', Model.getPanel(0, 5));
            Assert.Equal(' ', Model.getPanel(0, 4));
            Assert.Equal(' ', Model.getPanel(1, 5));
        }

        [Fact]
        public void MakingTheTargetScoresAndRemovesTheTiles() {
            Open();
            Model.SetTargetNumber();
            string digits = new Rational(Model.GetTargetNumber()).ToString();
            // The target's digits end at row 5 so × and ２ sit below them; for a target of 12, the
            // digits fill rows 4 and 5.
            int top = 6 - digits.Length;
            // Column 1 reads digits, ×, ２ downwards; moving １ under × makes "digits×１".
            for (int i = 0; i < digits.Length; i++) Model.setPanel(1, top + i, digits[i]);
            Model.setPanel(1, 6, '×');
            Model.setPanel(1, 7, '２');
            Model.setPanel(0, 7, '１');
            // Clearing the label lets the later wait notice when a new target is written.
            form.Controls["lbTargetNumber"].Text = "";

            Mouse("OnMouseDown", 0, 7);
            Mouse("OnMouseMove", 1, 7);
            // After the swap the column reads digits×１ from its top down to row 7, and its end
            // cells are marked 2, while the ２ now at (0, 7) stays 0.
            Assert.Equal(2, Model.getPanelStatus(1, top));
            Assert.Equal(2, Model.getPanelStatus(1, 7));
            Assert.Equal(0, Model.getPanelStatus(0, 7));
            string points = digits.Length.ToString();
            Pump(() => Text("lbPoints") == points + "点獲得(" + digits + "×１=" + digits + ")");
            Pump(() => Text("lbTargetNumber") != "");
            Assert.Equal("現在の得点: " + points + "点", Text("lbPoints"));
            Assert.Equal(0, Model.getPanelStatus(1, 7));
            // The whole column vanished with nothing above it to fall, while the ２ swapped into
            // column 0 stays.
            for (int y = 0; y < 8; y++) Assert.Equal(' ', Model.getPanel(1, y));
            Assert.Equal('２', Model.getPanel(0, 7));
            // Lets the worker's last Invoke, the redraw, reach the form before it closes.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 300) Application.DoEvents();
        }

        [Fact]
        public void SharedCellsVanishOnceAndTilesAboveFall() {
            Open();
            // target_number is private and static, so reflection sets it to 6 instead of rolling
            // one.
            typeof(Model).GetField("target_number", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 6);
            // Moving １ up makes １×６ in row 6, ０＋６ in row 7 and １６－１０ down column 0, which
            // both swapped cells find; ７ and ８ above it land at the bottom.
            string column = "７８１６－０１";
            for (int i = 0; i < 7; i++) Model.setPanel(0, 1 + i, column[i]);
            Model.setPanel(1, 6, '×');
            Model.setPanel(2, 6, '６');
            Model.setPanel(1, 7, '＋');
            Model.setPanel(2, 7, '６');

            Mouse("OnMouseDown", 0, 7);
            Mouse("OnMouseMove", 0, 6);
            // A push while the tiles wait to vanish is refused but still costs its point.
            ((Button)form.Controls["button1"]).PerformClick();
            // The three equations score 9, and the total then shows 8 because the refused push
            // took one point.
            Pump(() => Text("lbPoints") == "9点獲得(3本の式)");
            Pump(() => Text("lbPoints") == "現在の得点: 8点");
            Assert.Equal("７    ", Row(6));
            Assert.Equal("８    ", Row(7));
            for (int y = 0; y < 6; y++) Assert.Equal(Model.EMPTY_ROW, Row(y));
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 300) Application.DoEvents();
        }

        [Fact]
        public void QuitEndsApplicationRun() {
            // Clicks button2 on every open form whenever the message loop goes idle.
            EventHandler quit = (sender, e) => {
                foreach (Form f in Application.OpenForms) ((Button)f.Controls["button2"]).PerformClick();
            };
            Thread game = new Thread(() => {
                Application.Idle += quit;
                // The program's entry point runs on this thread; the test passes only when that
                // call returns.
                typeof(_Main).Assembly.EntryPoint.Invoke(null, null);
                Application.Idle -= quit;
            });
            // A background thread cannot keep the test process alive if the window never closes,
            // and Join fails the test after 10 s.
            game.IsBackground = true;
            game.Start();
            Assert.True(game.Join(10000));
        }

        [Fact]
        public void ParserSelfCheckMeetsItsExpectations() {
            List<string> lines = new List<string>();
            EquationParserTest.TestCalc(lines.Add);
            EquationParserTest.TestFind(lines.Add);
            // TestCalc and TestFind report each result through the callback, so the list holds
            // their lines in order: four values, two errors, then five ranges.
            Assert.Equal(new[] {
                "８ (Expects: ８)", "１２ (Expects: １２)", "５÷３ (Expects: ５÷３)", "－１÷３ (Expects: －１÷３)",
                "Error", "Error",
                "(1..4) (Expects: 1..4)", "(0..2) (Expects: 0..2)", "(INVALID RANGE) (Expects: invalid)",
                "(4..8) (Expects: 4..8)", "(INVALID RANGE) (Expects: invalid)",
            }, lines);
        }
    }
}
