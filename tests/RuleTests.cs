/*
 * Checks game rules without a window by calling EquationParser, Model and View directly: the
 * parser's grammar, precedence and range search, a column's fall, and the mapping from a point to
 * a cell.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace KazuPittan.Tests {
    public class RuleTests {
        [Theory]
        [InlineData("")]
        [InlineData("１２")]
        [InlineData("０５＋１")]
        [InlineData("１＋－５")]
        [InlineData("１＋")]
        [InlineData("１＋2")]
        public void ParseCalcRefusesTextOutsideTheGrammar(string source) {
            // The cases are empty text, a number with no operator, a leading zero, two operators
            // in a row, a trailing operator and an ASCII digit.
            Assert.Throws<EquationParser.ParsingException>(() => EquationParser.parse_calc(source));
        }

        [Fact]
        public void ParseCalcTakesTimesAndDivideBeforePlusAndMinus() {
            // Read left to right these would give 9 and −3÷2.
            Assert.Equal("７", EquationParser.parse_calc("１＋２×３").ToString());
            Assert.Equal("－１", EquationParser.parse_calc("１－４÷２").ToString());
        }

        [Fact]
        public void FindCalcChoosesTheLongestWindow() {
            // １×３, ３×１ and the whole text all equal 3; the expected range spans all five
            // characters.
            Assert.Equal("(0..4)", EquationParser.find_calc("１×３×１", 2, 3).ToString());
        }

        [Fact]
        public void FindCalcSkipsDivisionByZero() {
            // The windows holding ÷０ would divide by zero; the expected range is ０＋２.
            Assert.Equal("(2..4)", EquationParser.find_calc("１÷０＋２", 4, 2).ToString());
        }

        [Fact]
        public void FallPanelDropsATileOrPullsTheColumnDown() {
            Model.initialize();
            Model.setPanel(2, 1, '３');
            Model.setPanel(2, 7, '１');
            // ３ falls from row 1 onto the １ at row 7, and the result lists the destination then
            // the origin; a tile already resting on another moves nowhere.
            Assert.Equal(new List<Model.Position> { new Model.Position(2, 6), new Model.Position(2, 1) }, Model.fallPanel(2, 1));
            Assert.Empty(Model.fallPanel(2, 6));

            Model.setPanel(2, 5, '４');
            Model.setPanel(2, 6, ' ');
            Assert.Equal(new List<Model.Position> { new Model.Position(2, 6), new Model.Position(2, 5) }, Model.fallPanel(2, 6));
            Assert.Equal('４', Model.getPanel(2, 6));
            Assert.Equal(' ', Model.getPanel(2, 5));
        }

        [Fact]
        public void Cursor2PositionRejectsPointsOffTheGrid() {
            // A 130 by 208 area with 26-pixel cells holds 5 columns and 8 rows; x 132 and y 268
            // lie just past its right and bottom edges.
            View.rect = new Rectangle(2, 60, 130, 208);
            View.panel_size = 26;
            Assert.Equal(new Model.Position(0, 0), View.Cursor2Position(2, 60));
            Assert.True(View.Cursor2Position(1, 70).empty);
            Assert.True(View.Cursor2Position(10, 59).empty);
            Assert.True(View.Cursor2Position(132, 70).empty);
            Assert.True(View.Cursor2Position(10, 268).empty);
        }
    }
}
