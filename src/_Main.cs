/*
 * Main window that turns mouse drags into tile swaps, paints the grid through an off-screen bitmap
 * and shows the target and the score. Load registers the form with View and resets the points. The
 * first Paint then sets up View geometry, brushes, font and the back buffer, and later drawing
 * relies on these. A press picks a tile, each move onto another cell swaps tiles and lets them
 * fall, and release ends the drag. Each of these steps repaints only the cells it touched.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace KazuPittan {
	public class _Main : Form {
		//Rendering variables
		private Bitmap sub_buffer;
		private Graphics sub_graphic;
		private SolidBrush br_color_panel1, br_color_panel2, br_background, br_chars, br_chosen, br_vanishing;
		private Font ft;

		public int top_label_height() {
			return this.lbTargetNumber.Bottom;
		}

		public _Main() {
			InitializeComponent();
		}

		//Simple handlers
		private void _Main_Load(object sender, EventArgs e) {
			View.window = this;
			if(!Model.is_initialized) {
				Model.initialize();
			}
			Model.SetPlayerPoint(0);
		}

		private void _Main_MouseDown(object sender, MouseEventArgs e) {
			Model.Position pos = View.Cursor2Position(e.X, e.Y);
			if(Model.startDraggingPanel(pos)) {
				View.redraw_panels(View.PanelRegion(Model.pos_dragged_panel));
			}
		}

		private void _Main_MouseMove(object sender, MouseEventArgs e) {
			if(!Model.pos_dragged_panel.empty) {
				Model.Position pos = View.Cursor2Position(e.X, e.Y);
				if(!pos.empty) {
					if(Model.pos_dragged_panel != pos) {
						Model.Position prev_pos = Model.pos_dragged_panel;
						// The swap also works into an empty cell, and both cells then fall, so
						// tiles above an emptied cell drop into it.
						Model.SwapResult fallens = Model.swapPanel(pos.x, pos.y, Model.pos_dragged_panel.x, Model.pos_dragged_panel.y);
						prev_pos = Model.pos_dragged_panel; //Remember panels to be repainted
						// Falled1 is for the cursor cell, which now holds the dragged tile. If
						// that tile fell, the drag ends; otherwise the drag follows it to the new
						// cell.
						if(fallens.Falled1.Count() > 0) { //If lower panels are empty, drop a panel
							Model.changeDraggedPanel(Model.Position.Empty());
						} else {
							Model.changeDraggedPanel(pos);
						}
						View.redraw_panels(View.PanelRegion(prev_pos));
						View.redraw_panels(View.PanelRegion(pos));
						foreach(Model.Position p in fallens.Falled1) {
							View.redraw_panels(View.PanelRegion(p));
						}
						foreach(Model.Position p in fallens.Falled2) {
							View.redraw_panels(View.PanelRegion(p));
						}
					}
				}
			}
		}

		private void _Main_MouseUp(object sender, MouseEventArgs e) {
			if(!Model.pos_dragged_panel.empty) { //Drop Down
				Model.Position pos = Model.pos_dragged_panel;
				Model.changeDraggedPanel(Model.Position.Empty());
				View.redraw_panels(View.PanelRegion(pos));
			}
		}

		//Methods
		public void CreateDisplayedBitmap(Rectangle drawn_region) {
			// Corner pixels become cells so only the covered panels are redrawn. Right and Bottom
			// lie one pixel past the region, so the next cell usually joins, and an off-grid
			// corner widens to the grid edge.
			Model.Position cursor = View.Cursor2Position(drawn_region.Left, drawn_region.Top);
			Model.Position cursor_max_bound = View.Cursor2Position(drawn_region.Right, drawn_region.Bottom);
			if(cursor.empty) { // When margin part is in drawn_region, use outline
				cursor = new Model.Position();
				cursor.x = 0;
				cursor.y = 0;
			}
			if(cursor_max_bound.empty) {
				cursor_max_bound = new Model.Position();
				cursor_max_bound.x = Model.PANEL_NUMBER_H - 1;
				cursor_max_bound.y = Model.PANEL_NUMBER_V - 1;
			}
			//Then, draw panels
			for(int i = cursor.x; i <= cursor_max_bound.x; i++) {
				for(int j = cursor.y; j <= cursor_max_bound.y; j++) {
					SolidBrush br;
					switch(Model.getPanelStatus(i, j)) {
						case 0:
							// Idle tiles form a checkerboard of two colours, chosen by the parity
							// of column plus row.
							br = ((i + j) % 2) == 0 ? br_color_panel1 : br_color_panel2;
							break;
						case 1:
							br = br_chosen;
							break;
						case 2:
							br = br_vanishing;
							break;
						default:
							throw new Exception("Invalid panel status");
					}

					Rectangle region = View.PanelRegion(i, j);
					sub_graphic.FillRectangle(br, region);
					sub_graphic.DrawString(new String(Model.getPanel(i, j), 1), ft, br_chars, region.X, region.Y);
				}
			}
		}

		private void _Main_Paint(object sender, PaintEventArgs e) {
			if(!View.is_initialized) {
				Graphics gr = e.Graphics;
				View.initialize(this.ClientRectangle);
				// GDI+ font sizes are in points, so pixels per point is dots per inch over 72; at
				// 96 dpi that is 1.333.
				View.dpp = Util.max(gr.DpiX, gr.DpiY) / 72; // Dot per Point in C#: dot per inch / point per inch
				br_color_panel1 = new SolidBrush(Color.FromArgb(255, 255, 192));
				br_color_panel2 = new SolidBrush(Color.FromArgb(192, 255, 192));
				br_background = new SolidBrush(Color.White);
				br_chars = new SolidBrush(Color.Black);
				br_chosen = new SolidBrush(Color.Yellow);
				br_vanishing = new SolidBrush(Color.Red);
				// Dividing by dpp makes each character about one panel tall: 26 pixels gives 19.5
				// points.
				ft = new Font("MS Gothic", View.panel_size / View.dpp, FontStyle.Regular);
				// The back buffer covers the whole client area and keeps what was drawn between
				// paints; Paint only copies it out.
				sub_buffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
				sub_graphic = Graphics.FromImage(sub_buffer);
				sub_graphic.FillRectangle(br_background, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
			}
			//Draw here
			e.Graphics.DrawImage(sub_buffer, 0, 0);
		}

		private void button1_Click(object sender, EventArgs e) {
			Model.SetTargetNumber();
			// The point is charged and the target changes even when the push is refused.
			Model.pushPanel();
			View.redraw_panels();
			Model.AddPlayerPoint(-1);
		}

		private void button2_Click(object sender, EventArgs e) {
			Application.Exit();
		}

		public void onTargetNumberChangedWindows() {
			this.lbTargetNumber.Text = Model.GetTargetNumber().ToString() + "を作れ！";
		}

		public void onPointChangedWindows() {
			this.lbPoints.Text = "現在の得点: " + Model.GetPlayerPoint().ToString() + "点";
		}

		public void onPointChangedWindows(string expression_info, int added_point) {
			this.lbPoints.Text = added_point.ToString() + "点獲得(" + expression_info + ")";
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private IContainer components;

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(_Main));
			this.mainMenu1 = new MainMenu();
			this.button1 = new Button();
			this.button2 = new Button();
			this.lbTargetNumber = new Label();
			this.lbPoints = new Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new Point(190, 116);
			this.button1.Name = "button1";
			this.button1.Size = new Size(50, 73);
			this.button1.TabIndex = 1;
			this.button1.Text = "1列増";
			this.button1.Click += new EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new Point(190, 195);
			this.button2.Name = "button2";
			this.button2.Size = new Size(50, 73);
			this.button2.TabIndex = 2;
			this.button2.Text = "終了";
			this.button2.Click += new EventHandler(this.button2_Click);
			// 
			// lbTargetNumber
			// 
			this.lbTargetNumber.BackColor = Color.Silver;
			this.lbTargetNumber.Font = new Font("Tahoma", 12F, FontStyle.Regular);
			this.lbTargetNumber.Location = new Point(0, 29);
			this.lbTargetNumber.Name = "lbTargetNumber";
			this.lbTargetNumber.Size = new Size(240, 29);
			// 
			// lbPoints
			// 
			this.lbPoints.BackColor = Color.Silver;
			this.lbPoints.Font = new Font("Tahoma", 12F, FontStyle.Regular);
			this.lbPoints.Location = new Point(0, 0);
			this.lbPoints.Name = "lbPoints";
			this.lbPoints.Size = new Size(240, 29);
			// 
			// _Main
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new Size(240, 268);
			this.Controls.Add(this.lbPoints);
			this.Controls.Add(this.lbTargetNumber);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "_Main";
			this.Text = "かずぴったん";
			this.Load += new EventHandler(this._Main_Load);
			this.MouseUp += new MouseEventHandler(this._Main_MouseUp);
			this.Paint += new PaintEventHandler(this._Main_Paint);
			this.MouseDown += new MouseEventHandler(this._Main_MouseDown);
			this.MouseMove += new MouseEventHandler(this._Main_MouseMove);
			this.ResumeLayout(false);

		}

		private MainMenu mainMenu1;
		private Button button1;
		private Button button2;
		private Label lbTargetNumber;
		private Label lbPoints;

		#endregion

	}
}
