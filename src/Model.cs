using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace KazuPittan {
	public class Model {
		// Position structure
		public struct Position {
			public int x, y;
			public bool empty;

			public static Position Empty() {
				return new Position() { empty = true };
			}

			public Position(int init_x, int init_y) {
				x = init_x;
				y = init_y;
				empty = false;
			}

			// Overloads of operators
			public static bool operator ==(Position p1, Position p2) {
				// Any two empty positions compare equal whatever their x and y, and an empty one
				// never equals a filled one.
				if(p1.empty || p2.empty) {
					return p1.empty == p2.empty;
				}
				return (p1.x == p2.x) && (p1.y == p2.y);
			}
			public static bool operator !=(Position p1, Position p2) {
				return !(p1 == p2);
			}

			public override int GetHashCode() {
				// Packs x into the low 16 bits and y above them, so (1,2) gives 1 | 2<<16 =
				// 131073; empty positions all hash as x=0, y=0.
				return this.x | this.y << 16;
			}

			public override bool Equals(Object obj) {
				return (this.GetType() == obj.GetType() && this == (Position)obj);
			}
		}

		// Helper classes
		public class ExpressionResult {
			public int direction; //0:H, 1:V
			public EquationParser.PositionRange range;
			public int axis;
			public Rational value;

			public delegate void PositionAction(Position pos);

			/// <summary>
			/// Visits every cell from range.b to range.e inclusive along the axis; a horizontal
			/// result at axis 3 with b=1, e=3 visits (1,3), (2,3), (3,3).
			/// </summary>
			public void each_panel(PositionAction pa) {
				Position pos = new Position();
				if(this.direction == 0) { //H
					pos.y = this.axis; //Same height for all sub-panel
					pos.x = this.range.b;
					while(pos.x <= this.range.e) {
						pa(pos);
						pos.x++;
					}
				} else {
					pos.x = this.axis;
					pos.y = this.range.b;
					while(pos.y <= this.range.e) {
						pa(pos);
						pos.y++;
					}
				}
			}

			public string expression() {
				if(this.direction == 0) {
					return this.range.slice_string(panels[this.axis]);
				} else { // <=> this.range is intended for vertical axis
					string buf = "";
					each_panel(delegate(Position pos) {
						buf += Model.getPanel(pos);
					});
					return buf;
				}
			}

			public bool contain(int px, int py) {
				if(this.direction == 0) {
					return (py == this.axis) && (this.range.includes(px));
				} else {
					return (px == this.axis) && (this.range.includes(py));
				}
			}

			public override string ToString() {
				return String.Format("direction: {0}, axis: {1}, range: {2}, value: {3}", this.direction == 0 ? "Horizontal" : "Vertical", this.axis, this.range.ToString(), this.value.ToString());
			}
		}

		// Constants and replaceable variables
		public const char EMPTY_PANEL = ' ';
		public const int PANEL_NUMBER_H = 5;
		public const int PANEL_NUMBER_V = 8;

		// Fields
		private static string[] panels;
		private static Random randomNumberGenerator = new Random();
		public static string EMPTY_ROW; //Since ' ' * No.of.Column
		public static bool is_initialized = false;

		public static Position pos_dragged_panel = Position.Empty();
		private static int target_number = 0;
		private static int player_point = 0;

		public static volatile List<ExpressionResult> to_be_vanished = new List<ExpressionResult>();

		//Methods

		//Functions for checking
		private static List<ExpressionResult> checkExpression(Position pos) {
			List<ExpressionResult> list = new List<ExpressionResult>();
			if(pos.empty) { //Invalid position
				return list; //Empty set
			}

			EquationParser.PositionRange result;
			ExpressionResult er;
			string buf = "";
			result = EquationParser.find_calc(panels[pos.y], pos.x, target_number);
			if(result.is_valid()) {
				er = new ExpressionResult();
				er.direction = 0;
				er.axis = pos.y;
				er.range = result;
				er.value = new Rational(target_number);
				list.Add(er);
			}
			// Builds the column string top to bottom so that index pos.y in it is the dragged
			// cell.
			for(int j = 0; j < PANEL_NUMBER_V; j++) {
				buf += new String(panels[j][pos.x], 1);
			}
			result = EquationParser.find_calc(buf, pos.y, target_number);
			if(result.is_valid()) {
				er = new ExpressionResult();
				er.direction = 1;
				er.axis = pos.x;
				er.range = result;
				er.value = new Rational(target_number);
				list.Add(er);
			}
			return list;
		}

		//Methods used as standard model
		public delegate char PanelPushBehavior(int px);
		/// <summary>
		/// Each digit appears twice against three or two of each operator, which sets how often
		/// each tile is drawn.
		/// </summary>
		public static char RandomPanelPush(int px) {
			string buf = "００１１２２３３４４５５６６７７８８９９＋＋＋－－×××÷÷"; // Panels much 数字 is lined as ０から９. Similar for others
			return buf[randomNumberGenerator.Next(buf.Length)];
		}
		public static void SetTargetNumber() {
			// The target ranges from 0 to 19 inclusive.
			target_number = randomNumberGenerator.Next(20); //Generates random number smaller than 20
			View.onTargetNumberChanged();
		}

		public static int GetTargetNumber() {
			return target_number;
		}

		public static void SetPlayerPoint(int newpoint) {
			player_point = newpoint;
			View.onPointChanged();
		}

		public static void AddPlayerPoint(int diffpoint) {
			player_point += diffpoint;
			View.onPointChanged();
		}

		public static void AddPlayerPoint(int diffpoint, string added_reason) {
			player_point += diffpoint;
			View.onPointChanged(added_reason, diffpoint);
		}

		public static int GetPlayerPoint() {
			return player_point;
		}

		public static void initialize() {
			// Lays out PANEL_NUMBER_V rows of PANEL_NUMBER_H spaces, which keeps every row the
			// same length for the index arithmetic in getPanel and setPanel.
			is_initialized = true;
			EMPTY_ROW = new String(EMPTY_PANEL, PANEL_NUMBER_H);
			panels = new string[PANEL_NUMBER_V];
			for(int i = 0; i < PANEL_NUMBER_V; i++) {
				panels[i] = String.Copy(EMPTY_ROW);
			}
		}

		public static bool pushPanel() {
			return pushPanel(RandomPanelPush);
		}

		public static bool pushPanel(PanelPushBehavior behav) {
			// Refuses the push while the top row holds any tile, since shifting up would drop it
			// off the grid, and while an equation waits to vanish at the cells it was found in.
			if(panels[0] != EMPTY_ROW || to_be_vanished.Count() > 0) {
				return false;
			}
			// Shifts every row up by one, so the old top row, known to be empty, is discarded and
			// the bottom row is refilled.
			for(int i = 0; i < PANEL_NUMBER_V - 1; i++) {
				panels[i] = panels[i + 1];
			}
			panels[PANEL_NUMBER_V - 1] = ""; //Empty first
			for(int i = 0; i < PANEL_NUMBER_H; i++) {
				panels[PANEL_NUMBER_V - 1] += behav(i);
			}
			return true;
		}

		/// <summary>
		/// Returns 1 for the dragged cell, 2 for a cell in a pending equation, 0 otherwise; the
		/// dragged check wins when both hold.
		/// </summary>
		public static int getPanelStatus(int px, int py) {
			if(!pos_dragged_panel.empty && pos_dragged_panel.x == px && pos_dragged_panel.y == py) {
				return 1;
			}
			// The worker replaces the list rather than clearing it, so this one stays whole.
			List<ExpressionResult> vanishing = to_be_vanished;
			for(int i = 0; i < vanishing.Count(); i++) {
				if(vanishing[i].contain(px, py)) {
					return 2;
				}
			}
			return 0;
		}

		public static char getPanel(int px, int py) {
			return panels[py][px];
		}

		public static char getPanel(Position p) {
			return panels[p.y][p.x];
		}

		public static void setPanel(int px, int py, char newpanel) {
			panels[py] = Util.replace_char(panels[py], px, newpanel);
		}

		public static void setPanel(Position p, char newpanel) {
			panels[p.y] = Util.replace_char(panels[p.y], p.x, newpanel);
		}

		public struct SwapResult {
			public List<Position> Falled1, Falled2;
		}
		//Swap 2 different panels and make them fall
		public static SwapResult swapPanel(int px1, int py1, int px2, int py2) {
			SwapResult result;
			char panel;
			panel = getPanel(px1, py1);
			setPanel(px1, py1, getPanel(px2, py2));
			setPanel(px2, py2, panel);
			result.Falled1 = fallPanel(px1, py1);
			result.Falled2 = fallPanel(px2, py2);
			return result;
		}

		//Fall a panel. Returns fallen panel's positions
		public static List<Position> fallPanel(Position pos) {
			if(pos.empty) {
				return new List<Position>();
			}
			return fallPanel(pos.x, pos.y);
		}
		/// <summary>
		/// An empty cell pulls the column above it down by one until an empty cell is copied; a
		/// filled cell drops to rest on the nearest tile below or the bottom row.
		/// </summary>
		public static List<Position> fallPanel(int px, int py) {
			List<Position> falled = new List<Position>();
			if(panels[py][px] == EMPTY_PANEL) {
				for(int j = py; j >= 0; j--) {
					// The top row has nothing above it, so it becomes empty.
					if(j == 0) {
						panels[0] = Util.replace_char(panels[0], px, EMPTY_PANEL);
					} else {
						panels[j] = Util.replace_char(panels[j], px, panels[j - 1][px]);
					}
					falled.Add(new Position(px, j));
					if(panels[j][px] == EMPTY_PANEL) {
						break;
					}
				}
			} else {
				int new_y;
				for(new_y = py; new_y < PANEL_NUMBER_V - 1; new_y++) {
					if(panels[new_y + 1][px] != EMPTY_PANEL) {
						break;
					} // now: no_panel_under
				}
				// Returns the landing cell and the vacated cell, or an empty list when the tile
				// already rests on something.
				if(new_y > py) { //moving is needed
					setPanel(px, new_y, panels[py][px]);
					setPanel(px, py, EMPTY_PANEL);
					falled.Add(new Position(px, new_y));
					falled.Add(new Position(px, py));
				}
			}
			return falled;
		}


		public static bool startDraggingPanel(Position pos) {
			// Dragging is blocked while an earlier equation is still waiting to vanish.
			if(getPanel(pos) == EMPTY_PANEL || to_be_vanished.Count() > 0) {
				return false;
			}
			changeDraggedPanel(pos);
			return true;
		}
		public static void changeDraggedPanel(Position pos) {
			Position prev = pos_dragged_panel;
			pos_dragged_panel = pos;
			// Checks both the cell just left and the cell just entered, since the swap changed
			// both rows and columns.
			List<ExpressionResult> expr1 = checkExpression(prev);
			// A swap within one row or column can find the same equation from both cells; it counts once.
			expr1.AddRange(checkExpression(pos).Where(er => !expr1.Exists(e => e.ToString() == er.ToString())));
			// The drag is ended here so no further swaps happen while the matched tiles are shown.
			if(expr1.Count() > 0) { // This means equation was found and these panels are marked as vanishing
				to_be_vanished = expr1;
				pos_dragged_panel = Position.Empty();
				new Thread(delegate() {
					// Each equation beyond the first is worth 2, and each adds its length minus 2;
					// one equation of 5 tiles gives 0 + 3 = 3 points.
					int diffpoint = (to_be_vanished.Count() - 1) * 2;
					foreach(ExpressionResult r in to_be_vanished) {
						diffpoint += r.range.length() - 2; //Subtract 2 because (Number Sign Number) are necessary to compose i formula
					}

					string reason_str = "";
					if(to_be_vanished.Count() == 1) {
						reason_str = to_be_vanished[0].expression() + "=" + to_be_vanished[0].value;
					} else {
						reason_str = to_be_vanished.Count().ToString() + "本の式";
					}
					// Score and label changes go through Invoke because this runs off the UI
					// thread.
					View.window.Invoke(new IntString2VoidDelegate(AddPlayerPoint), new object[] { diffpoint, reason_str });
					// Keeps the matched tiles highlighted for a second before they are removed.
					Thread.Sleep(1000); //Watit a second
					List<Position> vanished = new List<Position>();
					foreach(ExpressionResult r in to_be_vanished) {
						// Every cell is cleared before any column falls, so no tile that falls into
						// a cell that two equations share is cleared with them.
						r.each_panel(delegate(Position p) {
							setPanel(p, EMPTY_PANEL);
							vanished.Add(p);
						});
					}
					// Each column falls from its top cleared cell down, so tiles above a run fall in.
					foreach(Position p in vanished.Distinct().OrderBy(v => v.y)) {
						fallPanel(p);
					}
					to_be_vanished = new List<ExpressionResult>();
					View.window.Invoke(new Void2VoidDelegate(View.onPointChanged));
					View.window.Invoke(new Void2VoidDelegate(Model.SetTargetNumber));
					View.window.Invoke(new Void2VoidDelegate(View.redraw_panels));
				}).Start();

				View.redraw_panels();
			}
		}
	}
}
