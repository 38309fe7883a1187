/*
 * Maps between grid cells and window pixels, and forwards model events to the main form.
 * initialize must run before any geometry call: it sizes square panels to fit the client area
 * below the labels and fixes the grid rectangle. PanelRegion turns a cell into pixels, and
 * Cursor2Position turns pixels back into a cell or an empty position. A redraw paints cells into
 * the form's back buffer, then invalidates that area so Paint copies it to the screen.
 */
using System.Drawing;

namespace KazuPittan {
	public class View {
		public static int WINDOW_MARGIN_LEFT = 2;
		public static int WINDOW_MARGIN_TOP = 60;
		public const int DEFAULT_MARGIN = 2;
		public static _Main window;
		public static Rectangle rect;
		public static int panel_size;
		public static float dpp;
		public static bool is_initialized = false;

		public static void initialize(Rectangle internalRect) {
			if(!Model.is_initialized) {
				Model.initialize();
			}
			WINDOW_MARGIN_TOP = window.top_label_height() + DEFAULT_MARGIN;
			is_initialized = true;
			// Panels are square, so the smaller of the per-row and per-column sizes wins: a
			// 240x268 client area with a top margin of 60 gives min(208/8 = 26, 238/5 = 47) = 26.
			panel_size = Util.min((internalRect.Height - WINDOW_MARGIN_TOP) / Model.PANEL_NUMBER_V, (internalRect.Width - WINDOW_MARGIN_LEFT) / Model.PANEL_NUMBER_H);
			rect = new Rectangle(WINDOW_MARGIN_LEFT, WINDOW_MARGIN_TOP, panel_size * Model.PANEL_NUMBER_H, panel_size * Model.PANEL_NUMBER_V);
		}

		public static Rectangle PanelRegion(Model.Position pos) {
			return PanelRegion(pos.x, pos.y);
		}
		public static Rectangle PanelRegion(int px, int py) {
			return PanelRegion(px, py, 0);
		}
		public static Rectangle PanelRegion(int px, int py, int margin) {
			return new Rectangle(px * panel_size + rect.X + margin, py * panel_size + rect.Y + margin, panel_size - margin * 2, panel_size - margin * 2);
		}

		public static Model.Position Cursor2Position(int cx, int cy) {
			return Cursor2Position(cx, cy, 0);
		}
		public static Model.Position Cursor2Position(int cx, int cy, int margin) {
			Model.Position pos = new Model.Position();
			// Floor division keeps points left of or above the grid negative, so the range checks
			// below reject them instead of mapping them to column or row 0.
			pos.x = Util.div(cx - rect.X, panel_size);
			int dif = cx - rect.X - pos.x * panel_size;
			if(dif < margin || panel_size - dif <= margin) {
				return Model.Position.Empty();
			}
			pos.y = Util.div(cy - rect.Y, panel_size);
			dif = cy - rect.Y - pos.y * panel_size;
			if(dif < margin || panel_size - dif <= margin) {
				return Model.Position.Empty();
			}
			// Confirm what I clicked was outline
			if(pos.x < 0 || pos.x >= Model.PANEL_NUMBER_H) {
				return Model.Position.Empty();
			}
			if(pos.y < 0 || pos.y >= Model.PANEL_NUMBER_V) {
				return Model.Position.Empty();
			}

			return pos;
		}

		// Methods for wrapper
		public static void onTargetNumberChanged() {
			// Want reflecting target number to window.
			window.onTargetNumberChangedWindows();
		}

		public static void onPointChanged() {
			// Want reflecting points to window.
			window.onPointChangedWindows();
		}

		public static void onPointChanged(string expression_info, int added_point) {
			window.onPointChangedWindows(expression_info, added_point);
		}

		public static void redraw_panels() {
			redraw_panels(window.ClientRectangle);
		}

		public static void redraw_panels(Rectangle rect) {
			window.CreateDisplayedBitmap(rect);
			window.Invalidate(rect);
		}
	}
}
