/*
 * Starts the game by running the main form's message loop.
 */
using System;
using System.Windows.Forms;

namespace KazuPittan {
	static class Program {
		[MTAThread]
		static void Main() {
			Application.Run(new _Main());
		}
	}
}
